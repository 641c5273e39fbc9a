/*
 * A Blazor page that shows one month as a Monday-first grid of days, with the year and month
 * chosen from two drop-downs. Day data for the shown month comes from the api/CalendarDays
 * endpoint into loadedDays, and RefreshCalendar merges it with generated days and blank padding
 * cells into days. BuildRenderTree calls RefreshCalendar for the selected month on every render,
 * so each render rebuilds the grid from whatever loadedDays holds at that moment. A SignalR
 * connection to /CalendarHub reloads the data when a ReceiveMessage arrives. After a selection
 * change, UpdateCalendar posts the days that have no id and then sends SendMessage to the hub.
 */
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace AutoservisSystem.Client.Pages.CalendarPages
{
    [Route("/calendarPage")]
    public class CalendarPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Calendar with events
        /// </summary>
        #region Injections

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private HttpClient Http { get; set; }
        #endregion Injections

        #region Variables
        /// <summary>
        /// The shown year and month start at the current ones; both drop-downs write into these
        /// fields through UpdateCalendar.
        /// </summary>
        private int year = DateTime.Now.Year;
        private int month = DateTime.Now.Month;
        /// <summary>
        /// Raw days returned by the API for the shown month; null until the first load, in which
        /// case RefreshCalendar generates every day itself.
        /// </summary>
        private CalendarDay[] loadedDays;
        /// <summary>
        /// Starts as today with no events, so the event section has a day to show before any cell
        /// is clicked.
        /// </summary>
        private CalendarDay selectedDay = new CalendarDay() { Date = DateTime.Now.Date };
        /// <summary>
        /// Cells of the grid in display order: leading blank cells, then one entry per day of the
        /// month.
        /// </summary>
        private List<CalendarDay> days = new List<CalendarDay>();
        /// <summary>
        /// Number of week rows rendered; stays 6 until RefreshCalendar computes it from days.
        /// </summary>
        private int rowsCount = 6;

        private static readonly string[] MonthNames =
        {
            "Január", "Február", "Marec", "Apríl", "Máj", "Jún",
            "Júl", "August", "September", "Október", "November", "December"
        };
        #endregion Variables

        #region SignalR

        private HubConnection hubConnection;
        /// <summary>
        /// Reports whether the hub connection is currently in the Connected state; UpdateCalendar
        /// checks it before sending.
        /// </summary>
        public bool IsConnected => hubConnection.State ==HubConnectionState.Connected;
       
        /// <summary>
        /// Invokes the hub method named SendMessage with no arguments.
        /// </summary>
        private async Task SendMessage() => await hubConnection.SendAsync("SendMessage");
        #endregion SignalR

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-sm-12 col-md-12 col-lg-9");
            builder.AddAttribute(4, "style", "float:left");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "calendar");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-sm-12 col-lg-2");
            builder.AddMarkupContent(11, "<label class=\"date-names\" for=\"year\">Rok</label>");
            builder.OpenElement(12, "select");
            builder.AddAttribute(13, "class", "fluent-input");
            builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, UpdateCalendar));
            // c runs from 0 up to the current year plus two minus 2021, so the options cover 2021
            // through two years after the current year.
            for (int c = 0; c <= DateTime.Now.AddYears(2).Year - 2021; c++)
            {
                builder.OpenElement(15, "option");
                builder.AddAttribute(16, "value", 2021 + c);
                // The option equal to the shown year is marked selected.
                if (year == 2021 + c)
                    builder.AddAttribute(58, "selected");
                builder.AddContent(17, 2021 + c);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "col-sm-12 col-lg-2");
            builder.AddMarkupContent(20, "<label class=\"date-names\" for=\"month\">Mesiac</label>");
            builder.OpenElement(21, "select");
            builder.AddAttribute(22, "name", "");
            builder.AddAttribute(23, "id", "");
            builder.AddAttribute(24, "class", "fluent-input");
            // The month select uses the same handler as the year select; UpdateCalendar tells the
            // two apart by the size of the value.
            builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, UpdateCalendar));
            for (int m = 1; m <= 12; m++)
            {
                builder.OpenElement(26, "option");
                builder.AddAttribute(27, "value", m.ToString());
                // Reaching the selected month rebuilds days before the table below is rendered, so
                // the grid always matches the current year, month and loadedDays.
                if (month == m)
                {
                    RefreshCalendar();
                    builder.AddAttribute(28, "selected");
                }
                builder.AddContent(29, MonthNames[m - 1]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "table");
            builder.AddAttribute(31, "class", "calendar-table");
            builder.AddMarkupContent(32, "<thead><tr><td>Po</td><td>Ut</td><td>St</td><td>Št</td><td>Pi</td><td>So</td><td>Ne</td></tr></thead>");
            builder.OpenElement(33, "tbody");
            for (int i = 0; i < rowsCount; i++)
            {
                builder.OpenElement(34, "tr");
                // Each row takes the next seven cells; a last row with fewer than seven cells
                // renders only the cells that remain.
                foreach (var day in days.Skip(i * 7).Take(7))
                {
                    builder.OpenElement(35, "td");
                    string currentDay = day.Date == DateTime.Now.Date ? "current-day" : "";
                    string selected = day.Date == selectedDay.Date ? "selected-day" : "";
                    // The holiday style applies when at least one event on the day is marked
                    // Holiday.
                    string holiday = day.Events != null && day.Events.Any(e => e.Holiday) ? "holiday-day" : "";

                    // Padding cells keep an empty td so the weekday columns stay aligned.
                    if (!day.IsEmpty)
                    {
                        builder.OpenElement(36, "div");
                        builder.AddAttribute(37, "class", holiday + " day shadow-effect " + currentDay + " " + selected);
                        // Clicking a day makes it the selected day shown in the event section.
                        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateDay(day)));
                        builder.OpenElement(39, "h3");
                        builder.AddAttribute(40, "class", "day-font");
                        builder.AddContent(41, day.DayNumber);
                        builder.CloseElement();

                        if (day.Events != null)
                        {
                            int stkCount = 0;
                            int checkCount = 0;
                            int taskCount = 0;
                            // Each event is counted once, checked in order: a description
                            // containing STK in any case first, then PREHLIADKA, then any other
                            // event that is not a holiday. A holiday whose description contains
                            // STK is therefore still counted as STK.
                            foreach (var calendarEvent in day.Events)
                            {
                                if (calendarEvent.Description.ToUpper().Contains("STK"))
                                {
                                    stkCount++;
                                }
                                else if (calendarEvent.Description.ToUpper().Contains("PREHLIADKA"))
                                {
                                    checkCount++;
                                }
                                else if (!calendarEvent.Holiday)
                                {
                                    taskCount++;
                                }
                            }

                            // A badge appears only for a category with at least one event.
                            if (stkCount != 0)
                            {
                                builder.OpenElement(42, "div");
                                builder.AddAttribute(43, "class", "day-alert Stk");
                                builder.AddContent(44, stkCount);
                                builder.AddContent(45, " x STK");
                                builder.CloseElement();
                            }
                            if (checkCount != 0)
                            {
                                builder.OpenElement(46, "div");
                                builder.AddAttribute(47, "class", "day-alert Oil");
                                builder.AddContent(48, checkCount);
                                builder.AddContent(49, " x kontrola");
                                builder.CloseElement();
                            }
                            if (taskCount != 0)
                            {
                                builder.OpenElement(50, "div");
                                builder.AddAttribute(51, "class", "day-alert Basic-event");
                                builder.AddContent(52, taskCount);
                                builder.AddContent(53, " x úloha");
                                builder.CloseElement();
                            }
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "col-sm-12 col-md-12 col-lg-3 event-dashboard");
            // The event section receives the currently selected day as its SelectedDay parameter.
            builder.OpenComponent<CalenderEventSection>(56);
            builder.AddAttribute(57, "SelectedDay", selectedDay);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // The hub URL is resolved against the app's base address.
            hubConnection = new HubConnectionBuilder().WithUrl(NavigationManager.ToAbsoluteUri("/CalendarHub")).Build();
            // A hub message reloads the month in the background and requests a render.
            hubConnection.On("ReceiveMessage", () =>
            {
                CallLoadData();
                StateHasChanged();

            });
            // The connection is started before the first data load.
            await hubConnection.StartAsync();

            await LoadData();
        }

        private void CallLoadData()
        {
            // The handler is synchronous, so the load runs as a separate task. LoadData calls
            // StateHasChanged itself once the data arrives.
            Task.Run(async () =>
            {
                await LoadData();
            });
        }
        protected async Task LoadData()
        {
            // The route carries the shown year and month, so the request has to run after those
            // fields are updated.
            loadedDays = await Http.GetFromJsonAsync<CalendarDay[]>($"api/CalendarDays/{year}/{month}");
            // Rendering again calls RefreshCalendar, which puts the new data into the grid.
            StateHasChanged();
        }
        public void Dispose()
        {
            hubConnection.DisposeAsync();
        }


        /// <summary>
        /// The value is parsed as an integer, so a non-numeric value throws here.
        /// </summary>
        private void SelectYear(ChangeEventArgs e)
        {
            year = Convert.ToInt32(e.Value.ToString());
            RefreshCalendar();

        }
        private void SelectMonth(ChangeEventArgs e)
        {
            month = Convert.ToInt32(e.Value.ToString());
            RefreshCalendar();
        }
        public async Task UpdateCalendar(ChangeEventArgs e)
        {
            // Month values are 1 to 12 and year values start at 2021, so 1000 cleanly separates
            // them. For example, 2023 selects the year and 7 selects the month.
            if (Convert.ToInt32(e.Value.ToString()) > 1000 )
            {
                SelectYear(e);
            }
            else
            {
                SelectMonth(e);
            }
            // The grid is built again from the days stored for the new year and month.
            await LoadData();
            // Days that are generated because they were missing from the response have
            // CalendarDayId 0.
            RefreshCalendar();

            foreach (var day in days)
            {
                // Only real days without a stored id are posted; padding cells have DayNumber 0
                // and are skipped.
                if (day.DayNumber != 0 && day.CalendarDayId == 0)
                {
                    await Http.PostJsonAsync("api/CalendarDays", day);
                }
            }

            if (IsConnected)
            {
                await SendMessage();
            }

            // Navigating to the current page triggers a render with the updated state.
            NavigationManager.NavigateTo("calendarPage", false);
        }

        private void UpdateDay(CalendarDay day)
        {
            selectedDay = day;
            // Navigating to the same page renders it again, so the new selection is highlighted
            // and passed to the event section.
            NavigationManager.NavigateTo("calendarPage", false);
        }
        private void RefreshCalendar()
        {
            days = new List<CalendarDay>();
            DateTime firstDay = new DateTime(year, month, 1);
            // DayOfWeek counts Sunday as 0, while the grid starts on Monday.
            int firstDayOfMonthIndex = (int)firstDay.DayOfWeek;
            int firstDayInCalendar;
            // Sunday needs six blanks (Monday through Saturday). Any other day needs index minus
            // one, so a Wednesday (3) gets two blanks.
            if (firstDayOfMonthIndex == 0)
            {
                firstDayInCalendar = 6;
            }
            else
            {
                firstDayInCalendar = firstDayOfMonthIndex - 1;
            }

            for (int i = 0; i < firstDayInCalendar; i++)
            {
                days.Add(new CalendarDay() { DayNumber = 0, IsEmpty = true });
            }
            int monthDaysCount = DateTime.DaysInMonth(year, month);
            for (int i = 0; i < monthDaysCount; i++)
            {
                if (loadedDays != null)
                {
                    // Loaded days are matched to the month only by day-of-month number, and the
                    // first match is used.
                    CalendarDay exists = loadedDays.Where(d => d.Date.Day == (i + 1))
                        .FirstOrDefault();
                    if (exists == null)
                    {
                        days.Add(new CalendarDay() { DayNumber = i + 1, IsEmpty = false, Date = new DateTime(year, month, i + 1) });
                    }
                    else
                    {
                        // The loaded object itself is placed in the grid and marked as a real day.
                        exists.IsEmpty = false;
                        days.Add(exists);
                    }

                }
                else
                {
                    days.Add(new CalendarDay() { DayNumber = i + 1, IsEmpty = false, Date = new DateTime(year, month, i + 1) });
                }

            }

            // The row count is rounded up to whole weeks. For example, 6 blanks plus 31 days gives
            // 37 cells, 37 / 7 = 5 with a remainder, so 6 rows.
            if (days.Count % 7 == 0)
            {
                rowsCount = days.Count / 7;
            }
            else
            {
                rowsCount = days.Count / 7 + 1;
            }

        }
    }
}
