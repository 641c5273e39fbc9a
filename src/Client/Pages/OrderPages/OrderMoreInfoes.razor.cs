/*
 * Shows an order's work tasks as rows, each with a toggle button and a description, inside a
 * collapsible panel, and keeps them current through a SignalR hub. On start it connects to
 * /OrderHub, registers a ReceiveMessage handler that re-fetches the tasks, and then loads them
 * once. In dashboard mode, clicking a task's button flips its Done flag and saves it. It may then
 * update the car's dates and a calendar event, and it recomputes and saves the order's completion.
 * Finally it sends a hub message and navigates to the dashboard.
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

namespace AutoservisSystem.Client.Pages.OrderPages
{
    public class OrderMoreInfoes : ComponentBase, IDisposable
    {
        [Parameter]
        public Order Order { get; set; }

        [Parameter]
        public bool Collapsed { get; set; } = true;

        /// <summary>
        /// Gates editing: when false, ChangeDone returns at once, so the buttons still render but
        /// clicks change nothing.
        /// </summary>
        [Parameter]
        public bool Dashboard { get; set; }

        /// <summary>
        /// Must be set when Dashboard is true and a task mentions STK or PREHLIADKA, because its
        /// dates are written back to the server.
        /// </summary>
        [Parameter]
        public Car Car { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// Created in OnInitializedAsync and disposed in Dispose; IsConnected and SendMessage read
        /// it, so they rely on initialization having run.
        /// </summary>
        private HubConnection hubConnection;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Collapsed true yields the class "panel collapse " and false yields "panel  "; the
            // panel div is emitted even when there are no tasks.
            builder.AddAttribute(1, "class", "panel " + (Collapsed ? "collapse" : "") + " ");

            // Until tasks exist only the empty panel div renders; LoadData fills Order.Tasks and
            // renders again.
            if (Order.Tasks != null)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "panel-body");
                builder.AddAttribute(4, "style", "padding-top: 15px;");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "container-fluid");

                // Each row's click lambda captures that row's own task, so a click toggles exactly
                // the task shown in that row.
                foreach (WorkTask task in Order.Tasks)
                {
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "row");

                    // The two branches use distinct sequence numbers (9–15 and 16–22), so the
                    // renderer's diff treats the done button and the undone button as different
                    // content when a task flips.
                    if (task.Done)
                    {
                        builder.OpenElement(9, "div");
                        builder.AddAttribute(10, "class", "fs-3 mb-3");
                        builder.OpenElement(11, "button");
                        builder.AddAttribute(12, "class", "btn");
                        builder.AddAttribute(13, "type", "button");
                        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeDone(task)));
                        builder.AddMarkupContent(15, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"25\" height=\"25\" fill=\"currentColor\" class=\"bi bi-check-circle-fill\" viewBox=\"0 0 16 16\" style=\"color:#498205\"><path d=\"M16 8A8 8 0 1 1 0 8a8 8 0 0 1 16 0zm-3.97-3.03a.75.75 0 0 0-1.08.022L7.477 9.417 5.384 7.323a.75.75 0 0 0-1.06 1.06L6.97 11.03a.75.75 0 0 0 1.079-.02l3.992-4.99a.75.75 0 0 0-.01-1.05z\"></path></svg>");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(16, "div");
                        builder.AddAttribute(17, "class", "fs-3 mb-3");
                        builder.OpenElement(18, "button");
                        builder.AddAttribute(19, "class", "btn");
                        builder.AddAttribute(20, "type", "button");
                        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeDone(task)));
                        builder.AddMarkupContent(22, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"25\" height=\"25\" fill=\"currentColor\" class=\"bi bi-x-circle-fill\" viewBox=\"0 0 16 16\" style=\"color:#a4262c;\"><path d=\"M16 8A8 8 0 1 1 0 8a8 8 0 0 1 16 0zM5.354 4.646a.5.5 0 1 0-.708.708L7.293 8l-2.647 2.646a.5.5 0 0 0 .708.708L8 8.707l2.646 2.647a.5.5 0 0 0 .708-.708L8.707 8l2.647-2.646a.5.5 0 0 0-.708-.708L8 7.293 5.354 4.646z\"></path></svg>");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "col-sm-4 font-weight-bold");
                    builder.AddContent(25, task.Description);
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(26, "\n        <br>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The handler is registered before StartAsync, so a message arriving right after
        /// connecting is not lost. The first load runs only once the connection is up, so if
        /// StartAsync throws, no tasks load.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            hubConnection = new HubConnectionBuilder()
                .WithUrl(NavigationManager.ToAbsoluteUri("/OrderHub"))
                .Build();

            hubConnection.On("ReceiveMessage", () =>
            {
                // CallLoadData starts the fetch without waiting for it, so this StateHasChanged
                // renders the old tasks; LoadData renders again once the new list arrives.
                CallLoadData();
                StateHasChanged();
            });

            await hubConnection.StartAsync();

            await LoadData();
        }

        /// <summary>
        /// Runs LoadData on the thread pool without awaiting it, so the hub callback returns at
        /// once and any exception from the load is not observed here.
        /// </summary>
        private void CallLoadData()
        {
            Task.Run(async () =>
            {
                await LoadData();
            });
        }

        /// <summary>
        /// Replaces the task list on the Order object received as a parameter, so the caller's
        /// Order instance holds the new list too; the component then re-renders.
        /// </summary>
        protected async Task LoadData()
        {
            Order.Tasks = await Http.GetJsonAsync<List<WorkTask>>("api/Tasks/Orders/" + Order.OrderId);
            
            StateHasChanged();
        }

        public void Dispose()
        {
            hubConnection.DisposeAsync();
        }

        /// <summary>
        /// True only while the hub connection is established; ChangeDone checks it before sending
        /// because SendAsync needs an active connection.
        /// </summary>
        public bool IsConnected => hubConnection.State == HubConnectionState.Connected;

        /// <summary>
        /// Invokes the hub method SendMessage with no arguments; the shown components listen for
        /// ReceiveMessage and reload when it arrives.
        /// </summary>
        private Task SendMessage()
        {
            return hubConnection.SendAsync("SendMessage");
        }

        /// <summary>
        /// Outside dashboard mode this changes nothing. Otherwise it toggles and saves the task
        /// first, then reads the customer, whose surname and mobile number go into the event
        /// descriptions.
        /// </summary>
        private async Task ChangeDone(WorkTask task)
        {
            if (Dashboard)
            {
                //zmena stavu ukonu
                task.Done = !task.Done;
                await Http.PutJsonAsync("api/Tasks/" + task.TaskId, task);

                //vlozenie noveho eventu/zmena  
                Customer customer = await Http.GetFromJsonAsync<Customer>("api/Customers/" + Order.CustomerId);

                // The match ignores case through ToUpper, so "kontrola stk" counts. Only a switch
                // to done acts here, so unmarking a task leaves the car dates and events as they
                // are.
                if (task.Description.ToUpper().Contains("STK") && task.Done)
                {
                    //zmena zaznamu v aute
                    Car.LastSTK = DateTime.Today;

                    // The fetched event decides between create and update below: an id of 0 is
                    // posted as a new event, and any other id is put to its own URL.
                    CalendarEvent calendarEvent = await Http.GetFromJsonAsync<CalendarEvent>("api/CalendarEvents/" + Car.CarId + "/" + Order.CustomerId + "/STK/" + 2);

                    // The reminder falls two years after today; the PREHLIADKA block below uses
                    // one year.
                    calendarEvent.DateFrom = DateTime.Today.AddYears(2);
                    calendarEvent.Description = "STK " + Car.CarEvidenceNumber + " " + customer.Surname + " " + customer.MobileNumber;

                    if (calendarEvent.CalendarEventId == 0)
                    {
                        await Http.PostJsonAsync("api/CalendarEvents", calendarEvent);
                    }
                    else
                    {
                        await Http.PutJsonAsync("api/CalendarEvents/" + calendarEvent.CalendarEventId, calendarEvent);
                    }
                    
                    // The car is saved after the event so its new LastSTK reaches the server. A
                    // description containing both words runs both blocks and saves the car twice.
                    await Http.PutJsonAsync("api/Cars/" + Car.CarId, Car);
                }

                if (task.Description.ToUpper().Contains("PREHLIADKA") && task.Done)
                {
                    //zmena zaznamu v aute
                    Car.LastOilChange = DateTime.Today;

                    CalendarEvent calendarEvent = await Http.GetFromJsonAsync<CalendarEvent>("api/CalendarEvents/" + Car.CarId + "/" + Order.CustomerId + "/Prehliadka/"
                        + 1);

                    calendarEvent.DateFrom = DateTime.Today.AddYears(1);
                    calendarEvent.Description = "Prehliadka " + Car.CarEvidenceNumber + " " + customer.Surname + " " + customer.MobileNumber;

                    if (calendarEvent.CalendarEventId == 0)
                    {
                        await Http.PostJsonAsync("api/CalendarEvents", calendarEvent);
                    }
                    else
                    {
                        await Http.PutJsonAsync("api/CalendarEvents/" + calendarEvent.CalendarEventId, calendarEvent);
                    }

                    await Http.PutJsonAsync("api/Cars/" + Car.CarId, Car);
                }

                //ak su vsetky ukony hotove oznac objednavku za hotovu
                if (Order.Tasks.Where(t => t.Done == false).FirstOrDefault() == null)
                {
                    Order.Done = true;
                    Order.DoneDate = DateTime.Today;

                    await Http.PutJsonAsync("api/Orders/" + Order.OrderId, Order);

                    if (IsConnected)
                    {
                        await SendMessage();
                    }

                    // Passing true forces a full page reload of the dashboard, while the
                    // open-order branch below navigates within the app.
                    NavigationManager.NavigateTo("DashBoard", true);
                }
                else
                {
                    Order.Done = false;
                    // A reopened order gets DateTime.MinValue as its completion date.
                    Order.DoneDate = DateTime.MinValue;
                    await Http.PutJsonAsync("api/Orders/" + Order.OrderId, Order);

                    if (IsConnected)
                    {
                        await SendMessage();
                    }

                    NavigationManager.NavigateTo("DashBoard", false);
                }
            }
        }
    }
}
