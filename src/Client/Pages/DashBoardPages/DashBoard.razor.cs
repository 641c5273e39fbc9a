/*
 * Shows a live table of unfinished orders, one row per order with its car's brand, model and
 * registration, the received date and the first task, plus a button that opens or folds a detail
 * row. OnInitializedAsync connects to the dashboard hub and then loads orders and cars over HTTP,
 * and each ReceiveMessage from the hub reloads both lists in the background. During rendering each
 * order's car is looked up by evidence number into the shared actualCar field. The open or folded
 * state of each order's detail row is kept in orderMoreInfoes, which ViewMoreInfoOrder updates on
 * each button click.
 */
using AutoservisSystem.Client.Pages.OrderPages;
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace AutoservisSystem.Client.Pages.DashBoardPages
{
    [Route("/DashBoard")]
    public class DashBoard : ComponentBase, IDisposable
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Connection to /DashboardHub, built and started once in OnInitializedAsync and disposed
        /// in Dispose.
        /// </summary>
        private HubConnection hubConnection;
        private List<Order> orders = new();
        private List<Car> cars = new();
        private List<Customer> customers = new();
        /// <summary>
        /// Scratch value that SelectCar overwrites for each order while rendering, so it only holds
        /// the car of the row being built; FirstOrDefault leaves it null when no car has the
        /// order's evidence number.
        /// </summary>
        private Car actualCar = new();
        /// <summary>
        /// Maps an order id to its collapsed flag; an id is present only after its button was
        /// clicked once, its presence makes the render add a detail row, and its value becomes that
        /// row's Collapsed parameter.
        /// </summary>
        Dictionary<int, bool> orderMoreInfoes = new Dictionary<int, bool>();
        /// <summary>
        /// Copied from orderMoreInfoes just before each detail row is built, so it only carries the
        /// value for the row being rendered.
        /// </summary>
        private bool Collapsed = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (orders != null && cars != null)
            {
                builder.OpenElement(0, "table");
                builder.AddAttribute(1, "class", "table");
                builder.AddMarkupContent(2, "<thead class=\"dashboad\"><tr><th>Značka</th>\n            <th>Model</th>\n            <th>EČV</th>\n            <th>Dátum prijatia</th>\n            <th>Hlavná úloha</th>\n            <th></th></tr></thead>\n    ");
                builder.OpenElement(3, "tbody");
                builder.AddAttribute(4, "class", "dashboad");

                // Sequence numbers repeat on every pass of the loop, because Blazor's diffing
                // expects one fixed number per call site, not one per row.
                foreach (Order order in orders)
                {
                    // Must run before the cells below, which all read actualCar for this order.
                    SelectCar(order);

                    builder.OpenElement(5, "tr");

                    builder.OpenElement(6, "td");
                    builder.AddContent(7, actualCar.Brand);
                    builder.CloseElement();
                    builder.AddMarkupContent(8, "\n                ");

                    builder.OpenElement(9, "td");
                    builder.AddContent(10, actualCar.ModelType);
                    builder.CloseElement();
                    builder.AddMarkupContent(11, "\n                ");

                    builder.OpenElement(12, "td");
                    builder.AddContent(13, actualCar.CarEvidenceNumber);
                    builder.CloseElement();
                    builder.AddMarkupContent(14, "\n                ");

                    builder.OpenElement(15, "td");
                    // Day and month are padded to two digits and separated by dots, followed by
                    // the four-digit year.
                    builder.AddContent(16, order.ReceivedDate.ToString("dd.MM.yyyy"));
                    builder.CloseElement();
                    builder.AddMarkupContent(17, "\n                ");

                    builder.OpenElement(18, "td");
                    // An order with no tasks shows an empty cell; a null Tasks list throws.
                    builder.AddContent(19, order.Tasks.FirstOrDefault()?.Description);
                    builder.CloseElement();
                    builder.AddMarkupContent(20, "\n                ");

                    builder.OpenElement(21, "td");
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "col-sm-4");
                    builder.OpenElement(24, "button");
                    builder.AddAttribute(25, "class", "btn btn-primary");
                    // The lambda captures the loop variable; each foreach pass has its own
                    // variable in C#, so each button toggles its own order.
                    builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewMoreInfoOrder(order)));
                    builder.AddMarkupContent(27, "\n                            Viac\n                        ");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();

                    // Dictionary keys are unique, so at most one key matches and an order gets no
                    // more than one detail row, placed directly after its main row.
                    foreach (int orderId in orderMoreInfoes.Keys)
                    {
                        if (orderId == order.OrderId)
                        {
                            Collapsed = orderMoreInfoes[orderId];

                            builder.OpenElement(28, "tr");
                            builder.OpenElement(29, "td");
                            builder.AddAttribute(30, "colspan", "7");
                            builder.OpenComponent<OrderMoreInfoes>(31);
                            builder.AddAttribute(32, "Car", actualCar);
                            builder.AddAttribute(33, "Dashboard", true);
                            builder.AddAttribute(34, "Collapsed", Collapsed);
                            builder.AddAttribute(35, "Order", order);
                            builder.CloseComponent();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                }

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            hubConnection = new HubConnectionBuilder()
            .WithUrl(NavigationManager.ToAbsoluteUri("/DashboardHub"))
            .Build();

            // The hub sends no payload; the handler starts a reload without waiting and rerenders
            // at once with the current lists, and LoadData rerenders again once the new data
            // arrives.
            hubConnection.On("ReceiveMessage", () =>
            {
                CallLoadData();
                StateHasChanged();
            });

            await hubConnection.StartAsync();
            await LoadData();
        }

        private void CallLoadData()
        {
            // Discarding the task lets the hub callback return at once; an exception from LoadData
            // is not observed here.
            _ = Task.Run(async () =>
            {
                await LoadData();
            });
        }

        [Inject]
        private HttpClient Http { get; set; }
        protected async Task LoadData()
        {
            // Orders are fetched before cars; both lists are replaced whole and shown together by
            // StateHasChanged after both requests finish.
            orders = await Http.GetJsonAsync<List<Order>>("api/Orders/notDone");
            cars = await Http.GetJsonAsync<List<Car>>("api/Cars/notDone");

            StateHasChanged();
        }

        private void SelectCar(Order actualOrder)
        {
            // Matches on the evidence number; if several cars share it, the first one in the list
            // wins.
            actualCar = cars.Where(c => c.CarEvidenceNumber == actualOrder.CarEvidenceNumber).FirstOrDefault();
        }

        public void Dispose()
        {
            hubConnection.DisposeAsync();
        }

        /// <summary>
        /// For one order, the first click adds the id with false, so the detail row appears
        /// expanded; the second click flips it to true and collapses it; the third sets it back to
        /// false. Ids are never removed.
        /// </summary>
        private void ViewMoreInfoOrder(Order order)
        {
            foreach (int key in orderMoreInfoes.Keys)
            {
                if (key == order.OrderId)
                {
                    if (orderMoreInfoes[key])
                    {
                        orderMoreInfoes[key] = false;
                    }
                    else
                    {
                        orderMoreInfoes[key] = true;
                    }

                    // Stops after the matching key, so the Add below runs only for ids not seen
                    // yet; Add would throw on a key that is already present.
                    return;
                }
            }
            orderMoreInfoes.Add(order.OrderId, false);
        }
    }
}
