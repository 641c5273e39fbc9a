/*
 * Renders a printable order sheet for the order and customer named in the route: a header with
 * order number, invoice number and received date, the customer name, the task list, a table of
 * ordered parts with a labour row and totals including 20 % VAT, then the completion date and
 * signature lines. OnInitializedAsync connects to the order hub and loads the customer, the order
 * and each referenced part over HTTP, and any ReceiveMessage from the hub reloads them. While
 * rendering, SortParts pairs each order line with its loaded part and HourlyRate prices the labour
 * from the customer's cars. The page uses a blank layout and has a button that calls the browser's
 * print.
 */
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;


namespace AutoservisSystem.Client.Pages.OrderPages
{
    [Layout(typeof(Shared.BlankLayout))]
    [Route("/OrderPrint/{OrderId}/{CustomerId}")]
    public class OrderPrint : ComponentBase, IDisposable
    {
        /// <summary>
        /// Route values are kept as strings and appended unchanged to the API paths in LoadData.
        /// </summary>
        [Parameter]
        public string OrderId { get; set; }

        [Parameter]
        public string CustomerId { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        private HubConnection hubConnection;
        /// <summary>
        /// True only in the Connected state; a connecting, reconnecting or disconnected hub counts
        /// as not connected.
        /// </summary>
        public bool IsConnected => hubConnection.State == HubConnectionState.Connected;

        private Customer customer = new();
        private Order order = new();
        /// <summary>
        /// Filled by LoadData with one entry per order line, so a part used on two lines is fetched
        /// and stored twice; SortParts takes the first entry with a matching id.
        /// </summary>
        private List<Part> parts = new();
        /// <summary>
        /// Keyed by OrdersPartId, so one part ordered on two lines still gives two table rows.
        /// SortParts builds it again from the loaded order on each render.
        /// </summary>
        private Dictionary<int, Part> sortedParts = new();

        /// <summary>
        /// Invokes the hub method SendMessage with no arguments and returns its task.
        /// </summary>
        private Task SendMessage() => hubConnection.SendAsync("SendMessage");

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both fields start as empty objects, so the loading text shows only when a load
            // stored null.
            if (customer == null || order == null)
            {
                builder.AddMarkupContent(0, "<p>Loading...</p>");
                return;
            }

            builder.AddMarkupContent(1, "<div><input type=\"button\" class=\"btn btn-primary\" id=\"printPageButton\" onclick=\"window.print()\" value=\"Tlačiť\"></div>\n    ");
            builder.OpenElement(2, "div");
            builder.AddMarkupContent(3, "<div><img src=\"/Images/logo.jpg\" asp-append-version=\"true\" class=\"center\"></div>\n        <hr>\n        ");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "header");
            builder.AddMarkupContent(6, "<div class=\"header-left\" style=\"margin: 35px;\"><h1><b>Zákazkový list</b></h1></div>\n            ");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "header-right");

            builder.OpenElement(9, "div");
            builder.AddMarkupContent(10, "<b>Číslo zákazky:</b> ");
            builder.AddContent(11, order.OrderId);
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n                ");

            builder.OpenElement(13, "div");
            // Zero means the order has no invoice yet, and a dash is printed instead of 0.
            if (order.InvoiceNumber == 0)
            {
                builder.AddMarkupContent(14, "<b>Číslo faktúry: -</b>");
            }
            else
            {
                builder.AddMarkupContent(15, "<b>Číslo faktúry: </b>");
                builder.AddContent(16, order.InvoiceNumber);
            }
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n                ");

            builder.OpenElement(18, "div");
            builder.AddMarkupContent(19, "<b>Prijatá dňa:</b> ");
            builder.AddContent(20, order.ReceivedDate.Date.ToString("dd.MM.yyyy"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n        <hr>\n        ");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "body-info");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "body-left");
            builder.AddMarkupContent(26, "<div class=\"div-name\"><b>Zákazník:</b></div>\n                ");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "body-info-customer");
            builder.AddContent(29, customer.Surname);
            builder.AddContent(30, " ");
            builder.AddContent(31, customer.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\n        <hr>\n        ");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "body-info");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "body-left");
            builder.AddMarkupContent(37, "<div class=\"div-name\"><b>Úlohy: </b></div>\n                ");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "row col-sm-10 body-info-tasks");
            // Descriptions are joined with a comma and a space, and the item equal to the last one
            // gets no separator, so tasks A, B and C print as A, B, C.
            if (order.Tasks != null)
            {
                foreach (WorkTask task in order.Tasks)
                {
                    if (task == order.Tasks.Last())
                    {
                        builder.AddContent(40, task.Description);
                    }
                    else
                    {
                        builder.AddContent(41, task.Description + ", ");
                    }
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(42, "\n        <br>\n        ");

            builder.OpenElement(43, "div");
            builder.OpenElement(44, "table");
            builder.AddAttribute(45, "class", "table");
            builder.AddAttribute(46, "style", "font-size:22px;");
            builder.AddMarkupContent(47, "<thead><tr><th>Názov</th>\n                        <th>Počet kusov</th>\n                        <th>cena za jednotku v €</th>\n                        <th>Spolu v €</th></tr></thead>\n                ");
            builder.OpenElement(48, "tbody");

            // The parts rows need both lists; without them only the labour and total rows are
            // shown.
            if (parts != null && order.OrdersParts != null)
            {
                // Rebuilt on each render so the rows follow the latest order and parts from
                // LoadData.
                SortParts();

                if (sortedParts != null)
                {
                    foreach (int ordersPartId in sortedParts.Keys)
                    {
                        // Every key comes from a line of the loaded order, so the line is found.
                        OrdersPart ordersPart = order.OrdersParts.Where(o => o.OrdersPartId == ordersPartId).FirstOrDefault();
                        Part part = sortedParts[ordersPartId];

                        builder.OpenElement(49, "tr");

                        builder.OpenElement(50, "td");
                        builder.AddContent(51, part.Name);
                        builder.CloseElement();
                        builder.AddMarkupContent(52, "\n                                    ");

                        builder.OpenElement(53, "td");
                        builder.AddContent(54, ordersPart.Pieces);
                        builder.CloseElement();
                        builder.AddMarkupContent(55, "\n                                    ");

                        builder.OpenElement(56, "td");
                        builder.AddContent(57, part.Price);
                        builder.AddMarkupContent(58, " €");
                        builder.CloseElement();
                        builder.AddMarkupContent(59, "\n                                    ");

                        builder.OpenElement(60, "td");
                        // The line total is pieces times unit price, for example 3 pieces at 12.5
                        // give 37.5, and it is not rounded here.
                        builder.AddContent(61, ordersPart.Pieces * part.Price);
                        builder.AddMarkupContent(62, " €");
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                }
            }

            // The labour row shows the hours, the rate and their product, for example 3 hours on a
            // van give 3 * 22 = 66.
            builder.OpenElement(63, "tr");
            builder.AddMarkupContent(64, "<td>Práca</td>\n                        ");
            builder.OpenElement(65, "td");
            builder.AddContent(66, order.Hours);
            builder.CloseElement();
            builder.AddMarkupContent(67, "\n                        ");
            builder.OpenElement(68, "td");
            // The hourly labour rate: 22 for a van, 20 for any other car, 0 when the customer has
            // no car list.
            builder.AddContent(69, HourlyRate());
            builder.AddMarkupContent(70, " €");
            builder.CloseElement();
            builder.AddMarkupContent(71, "\n                        ");
            builder.OpenElement(72, "td");
            builder.AddContent(73, HourlyRate() * order.Hours);
            builder.AddMarkupContent(74, " €");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(75, "\n                    ");

            builder.OpenElement(76, "tr");
            builder.AddMarkupContent(77, "<td></td>\n                        <td></td>\n                        <td></td>\n                        ");
            builder.OpenElement(78, "td");
            builder.AddMarkupContent(79, "<b>Súčet:</b> ");
            // The totals use the stored order.Price, not the sum of the rows above. VAT is a fixed
            // 20 %, so a price of 100 shows 100, 20 and 120. Math.Round rounds to two decimals
            // with its default banker's rounding.
            builder.AddContent(80, Math.Round(order.Price, 2));
            builder.AddMarkupContent(81, " €\n                            <br>\n                            ");
            builder.AddMarkupContent(82, "<b>DPH: </b> ");
            builder.AddContent(83, Math.Round(order.Price * 0.2, 2));
            builder.AddMarkupContent(84, " €\n                            <br>\n                            ");
            builder.AddMarkupContent(85, "<b>Súčet s DPH: </b>");
            builder.AddContent(86, Math.Round(order.Price + order.Price * 0.2, 2));
            builder.AddMarkupContent(87, " €\n                        ");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(88, "\n        <br>\n        <br>\n        <br>\n        ");

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "style", "overflow:auto");
            // A DoneDate equal to the default DateTime, year 1, means the order is not finished,
            // and a dash is printed instead.
            if (!order.DoneDate.Date.ToString("dd.MM.yyyy").Equals("01.01.0001"))
            {
                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "style", "float: left; font-size:22px;");
                builder.AddMarkupContent(93, "<b>Dátum dokončenia:</b> ");
                builder.AddContent(94, order.DoneDate.Date.ToString("dd.MM.yyyy"));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(95, "<div style=\"float:left; font-size:22px;\"><b>Dátum dokončenia:</b> -\n                </div>");
            }
            builder.AddMarkupContent(96, "<div style=\"float:right; margin-right: 150px; font-size:22px;\"><b>Odovzdal:</b> ................\n            </div>");
            builder.CloseElement();
            builder.AddMarkupContent(97, "\n        ");
            builder.AddMarkupContent(98, "<div style=\"overflow:auto\"><div style=\"float:left; font-size:22px;\"><b>Prebral:</b> ................\n            </div></div>");

            builder.CloseElement();
            builder.AddMarkupContent(99, "\n    <br>");
        }

        protected override async Task OnInitializedAsync()
        {
            // Connection to /OrderHub; the handler is registered before StartAsync so that
            // messages arriving right after connecting reach it.
            hubConnection = new HubConnectionBuilder()
            .WithUrl(NavigationManager.ToAbsoluteUri("/OrderHub"))
            .Build();

            // Starts a background reload and rerenders at once with the current data; LoadData
            // rerenders again when it finishes.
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
            // Discarding the task lets the hub callback return without waiting; errors from
            // LoadData are not observed here.
            _ = Task.Run(async () =>
            {
                await LoadData();
            });

        }

        [Inject]
        private HttpClient Http { get; set; }

        protected async Task LoadData()
        {
            // The customer, the order and then each part are fetched one after another; the part
            // URLs come from the order's lines, so the order must arrive first.
            customer = await Http.GetFromJsonAsync<Customer>("api/Customers/" + CustomerId);

            order = await Http.GetFromJsonAsync<Order>("api/Orders/" + OrderId);

            // Parts go into a local list that is assigned only when complete, so a render during
            // loading sees the previous parts rather than a partial list.
            var loadedParts = new List<Part>();
            if (order.OrdersParts != null)
            {
                foreach (var p in order.OrdersParts)
                {
                    // Each load fetches the parts afresh, so the sheet prints their current fields.
                    loadedParts.Add(await Http.GetFromJsonAsync<Part>("api/Parts/" + p.PartId));
                }
            }
            parts = loadedParts;

            StateHasChanged();

        }

        /// <summary>
        /// Pairs each order line with the first loaded part that shares its PartId. A repeated
        /// OrdersPartId keeps its first pairing, and a line whose part is missing from parts gets a
        /// null value.
        /// </summary>
        private void SortParts()
        {
            // Clearing first drops lines that were removed from the order since the previous
            // render.
            sortedParts.Clear();
            foreach (OrdersPart ordersPart in order.OrdersParts)
            {
                Part part = parts.Where(p => p.PartId == ordersPart.PartId).FirstOrDefault();

                if (!sortedParts.ContainsKey(ordersPart.OrdersPartId))
                {
                    sortedParts.Add(ordersPart.OrdersPartId, part);
                }
            }

        }

        public void Dispose()
        {
            hubConnection.DisposeAsync();
        }

        /// <summary>
        /// Finds the order's car among the customer's cars by evidence number; a car that is not in
        /// that list is priced like a regular car, because only a van that is found gets the higher
        /// rate.
        /// </summary>
        private double HourlyRate()
        {
            if (customer.Cars != null)
            {
                Car orderCar = customer.Cars.Where(c => c.CarEvidenceNumber == order.CarEvidenceNumber).FirstOrDefault();

                if (orderCar != null && orderCar.Van)
                {
                    return 22;
                }
                else
                {
                    return 20;
                }
            }
            return 0;
        }
    }
}
