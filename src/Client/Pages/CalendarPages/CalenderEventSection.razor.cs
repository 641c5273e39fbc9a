/*
 * Renders one calendar day as a Blazor component that has a form for adding a task or holiday and
 * a list of that day's events, and saves the new event through the web API. The render tree is
 * built by hand, and a single EditForm wraps both the form and the list. Submitting the form calls
 * UpdateDay. UpdateDay first runs AddEvent, which completes the shared `model` and appends it to
 * `SelectedDay.Events`. It then POSTs or PUTs that model, sends a SignalR message when connected,
 * and navigates to the calendar page. The hub connection is opened in OnInitializedAsync and
 * disposed in Dispose.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.Http;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using Microsoft.JSInterop;
using AutoservisSystem.Shared.Models;
using System.Net.Http.Headers;
using AutoservisSystem.Shared;

namespace AutoservisSystem.Client.Pages.CalendarPages
{
    public class CalenderEventSection : ComponentBase, IDisposable
    {
        [Inject]
        private IJSRuntime IJS { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// This one model instance is bound to every input, added to the day's list and sent to the
        /// API. DateTo starts at today's date with no time part.
        /// </summary>
        private CalendarEvent model = new CalendarEvent { DateTo = DateTime.Now.Date };
        private string[] parseDescription;

        //signalr
        private HubConnection hubConnection;
        [Parameter]
        public CalendarDay SelectedDay { get; set; }

        /// <summary>
        /// Reads `hubConnection`, which is only assigned once OnInitializedAsync runs.
        /// </summary>
        public bool IsConnected => hubConnection.State == HubConnectionState.Connected;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The EditContext argument is unused. The form and the list are both placed inside the
            // EditForm, so the toolbar's submit button triggers OnValidSubmit.
            RenderFragment<EditContext> childContent = context => content =>
            {
                BuildEventForm(content);
                BuildEventList(content);
            };

            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "model", "");
            // Valid submission runs UpdateDay, which saves the event and then navigates away.
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, UpdateDay));
            builder.AddAttribute(3, "ChildContent", childContent);
            builder.CloseComponent();
        }

        private void BuildEventForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "ms-depth-16 card");
            // This is the only submit button. The mode toggle buttons below use type "button", so
            // clicking them does not submit the form.
            builder.AddMarkupContent(6, "<div class=\"calendar-toolbar\"><button class=\"toolbar-button\" type=\"submit\"><i class=\"oi oi-calendar\"></i></button></div>\n        ");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "card-content");

            builder.OpenElement(9, "h3");
            builder.AddAttribute(10, "class", "day-font");
            // "D" is the long date pattern of the current culture.
            builder.AddContent(11, SelectedDay.Date.ToString("D"));
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n            ");

            builder.OpenElement(13, "input");
            builder.AddAttribute(14, "type", "text");
            builder.AddAttribute(15, "class", "fluent-input");
            builder.AddAttribute(16, "placeholder", "Pridajte úlohu");
            // These lines do by hand what @bind does. The value is formatted into the attribute,
            // onchange writes the string back to `model.Description`, and SetUpdatesAttributeName
            // tells the renderer that the browser changes "value" itself.
            builder.AddAttribute(17, "value", BindConverter.FormatValue(model.Description, null));
            builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => model.Description = value, model.Description, null));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            // Holiday mode shows an end-date picker, while task mode shows a start-time picker.
            // Each mode's button flips the mode through ChangeHolidayState and re-renders.
            if (model.Holiday)
            {
                builder.AddMarkupContent(19, "<label for=\"DateTo\" class=\"control-label\">Dátum do</label>\n                ");

                builder.OpenElement(20, "input");
                builder.AddAttribute(21, "type", "date");
                builder.AddAttribute(22, "class", "fluent-input");
                // The ISO "yyyy-MM-dd" format with invariant culture is the form a date input
                // expects, so the binder can parse it back into DateTime.
                builder.AddAttribute(23, "value", BindConverter.FormatValue(model.DateTo, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => model.DateTo = value, model.DateTo, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(25, "\n                ");

                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "class", "btn btn-primary");
                builder.AddAttribute(28, "type", "button");
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeHolidayState));
                builder.AddMarkupContent(30, "Úloha");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(31, "input");
                builder.AddAttribute(32, "type", "time");
                builder.AddAttribute(33, "min", "06:00");
                builder.AddAttribute(34, "max", "24:00");
                builder.AddAttribute(35, "class", "fluent-input");
                // Only the hour and minute of this value survive, because AddEvent rebuilds
                // DateFrom on the selected day's date.
                builder.AddAttribute(36, "value", BindConverter.FormatValue(model.DateFrom, "HH:mm:ss", CultureInfo.InvariantCulture));
                builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => model.DateFrom = value, model.DateFrom, "HH:mm:ss", CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(38, "\n                ");

                builder.OpenElement(39, "button");
                builder.AddAttribute(40, "class", "btn btn-primary");
                builder.AddAttribute(41, "type", "button");
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeHolidayState));
                builder.AddContent(43, "Dovolenka");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildEventList(RenderTreeBuilder builder)
        {
            // With no event list, no list card is rendered at all.
            if (SelectedDay.Events == null)
            {
                return;
            }

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "ms-depth-16 card");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "card-content");

            // Sequence numbers stay constant inside the loop. Blazor diffs by source position, so
            // repeated iterations reuse the same numbers.
            foreach (CalendarEvent e in SelectedDay.Events)
            {
                // Each iteration overwrites the shared `parseDescription` field, so the branches
                // below always read the current event's words.
                Parse(e.Description);
                if (!e.Autogenerated)
                {
                    if (!e.Holiday)
                    {
                        builder.OpenElement(48, "div");
                        builder.AddAttribute(49, "class", "event shadow-effect Basic-event");
                        builder.AddContent(50, e.Description);
                        builder.AddMarkupContent(51, "\n                                <br>\n                                ");
                        builder.AddContent(52, e.DateFrom.ToString("HH:mm"));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(53, "div");
                        builder.AddAttribute(54, "class", "event shadow-effect Holiday-event");
                        builder.AddContent(55, e.Description);
                        builder.AddMarkupContent(56, "\n                                <br>\n                                od: ");
                        builder.AddContent(57, e.DateFrom.ToString("dd.MM.yyyy"));
                        builder.AddMarkupContent(58, "\n                                <br>\n                                do: ");
                        builder.AddContent(59, e.DateTo.ToString("dd.MM.yyyy"));
                        builder.CloseElement();
                    }
                }
                else if (e.Description.ToUpper().Contains("STK"))
                {
                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "event shadow-effect Stk");
                    // Words 0, 1 and 2 become the heading, EČV and Meno. For "STK AB123 X 0901 234
                    // 567", the heading is "STK", EČV is "AB123" and Meno is "X".
                    builder.AddContent(62, parseDescription[0]);
                    builder.AddMarkupContent(63, "\n                                <br>\n                                EČV: ");
                    builder.AddContent(64, parseDescription[1]);
                    builder.AddMarkupContent(65, "\n                                <br>\n                                Meno: ");
                    builder.AddContent(66, parseDescription[2]);
                    builder.AddMarkupContent(67, "\n                                <br>\n                                Číslo:\n");
                    // The remaining words are appended with no separator. In the example above,
                    // the number shows as "0901234567".
                    for (int i = 3; i < parseDescription.Length; i++)
                    {
                        builder.AddContent(68, parseDescription[i]);
                    }
                    builder.CloseElement();
                }
                else if (e.Description.ToUpper().Contains("PREHLIADKA"))
                {
                    builder.OpenElement(69, "div");
                    builder.AddAttribute(70, "class", "event shadow-effect Oil");
                    builder.AddContent(71, parseDescription[0]);
                    builder.AddMarkupContent(72, "\n                                <br>\n                                EČV: ");
                    builder.AddContent(73, parseDescription[1]);
                    builder.AddMarkupContent(74, "\n                                <br>\n                                Meno: ");
                    builder.AddContent(75, parseDescription[2]);
                    builder.AddMarkupContent(76, "\n                                <br>\n                                Číslo:\n");
                    for (int i = 3; i < parseDescription.Length; i++)
                    {
                        builder.AddContent(77, parseDescription[i]);
                    }
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private Task SendMessage()
        {
            // Invokes the hub method "SendMessage" with no arguments.
            return hubConnection.SendAsync("SendMessage");
        }

        protected override async Task OnInitializedAsync()
        {
            // The hub URL is made absolute against the app's base address. Awaiting StartAsync
            // means the connection is started before the first interactive use.
            hubConnection = new HubConnectionBuilder()
                .WithUrl(NavigationManager.ToAbsoluteUri("/CalendarHub"))
                .Build();
            await hubConnection.StartAsync();
        }

        public void Dispose()
        {
            // The returned task is not awaited, so disposal can still be running after this method
            // returns.
            hubConnection.DisposeAsync();
        }

        private void AddEvent()
        {
            // Builds the start time from the selected day's date and the picker's hour and minute,
            // with seconds set to zero. For example, a picker value of 14:30 gives the selected
            // day at 14:30:00.
            model.DateFrom = new DateTime(SelectedDay.Date.Year, SelectedDay.Date.Month, SelectedDay.Date.Day, model.DateFrom.Hour, model.DateFrom.Minute, 0);
            if (SelectedDay.Events == null)
            {
                // Creates the list on first use so that the new event can be appended.
                SelectedDay.Events = new System.Collections.Generic.List<CalendarEvent>();
            }

            model.CalendarDayId = SelectedDay.CalendarDayId;
            model.Autogenerated = false;
            model.CustomerId = 1;
            model.CarId = 1;

            // A task is always accepted. A holiday is accepted only if its start date is on or
            // before its end date, so picking an end date before the selected day is rejected.
            // UpdateDay repeats this same check to decide whether to save.
            if (!model.Holiday || (model.Holiday && model.DateFrom.Date <= model.DateTo.Date))
            { 
                // Adds the `model` object itself to the list, so later edits to `model` show in
                // the list.
                SelectedDay.Events.Add(model);
            }

        }

        private void Parse(string description)
        {
            // Splits on single spaces, so consecutive spaces produce empty entries that still take
            // an index.
            parseDescription = description.Split(' ');
        }

        public async Task UpdateDay()
        {
            // AddEvent must run first, because it sets DateFrom, CalendarDayId and the other
            // fields that the check and the request use.
            AddEvent();
            if (!model.Holiday || (model.Holiday && model.DateFrom.Date <= model.DateTo.Date))
            {
                // An id of 0 means the event has not been stored yet, so it is created with POST.
                // Any other id updates that event with PUT.
                if (model.CalendarEventId == 0)
                {
                    await Http.PostJsonAsync("api/CalendarEvents", model);
                }
                else
                {
                    await Http.PutJsonAsync($"api/CalendarEvents/{model.CalendarEventId}", model);
                }
            }
            else
            {
                // Shows a browser alert when the holiday dates are reversed. Nothing is sent to
                // the API in that case.
                await IJS.InvokeAsync<string>("alert",
                  "Zle zadaný dátum");
            }

            // The hub message and the navigation below run whether the save happened or the alert
            // was shown.
            if (IsConnected)
            {
                await SendMessage();
            }
            // With forceLoad set to false, this is a client-side navigation to "calendarPage",
            // resolved against the base URI.
            NavigationManager.NavigateTo("calendarPage", false);
        }

        private void ChangeHolidayState()
        {
            // Toggles between task mode and holiday mode. The next render swaps the time input for
            // the end-date input, or the reverse.
            model.Holiday = !model.Holiday;
        }
    }
}
