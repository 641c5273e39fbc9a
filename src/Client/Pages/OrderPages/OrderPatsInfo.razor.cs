/*
 * Shows the parts used on an order as a table of name, pieces, unit price, line total, brand and
 * supplier, inside a collapsible panel. It connects to /OrderHub, re-fetches on each
 * ReceiveMessage, and then loads once. A load reads the order's lines keyed by part id and fetches
 * each part separately. Only after that does it swap both collections in, so rendering finds the
 * part for every line.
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
    public class OrderPatsInfo : ComponentBase, IDisposable
    {
        [Parameter]
        public int OrderId { get; set; }

        [Parameter]
        public bool Collapsed { get; set; } = true;

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private HttpClient Http { get; set; }
        
        /// <summary>
        /// Keyed by part id, which LoadData uses to fetch the part and the renderer uses to match
        /// it. It stays null until the first load finishes.
        /// </summary>
        private Dictionary<int, OrdersPart> ordersParts;
        private List<Part> parts = new List<Part>();

        private HubConnection hubConnection;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "panel " + (Collapsed ? "collapse" : "") + " ");

            // Before the first load only the empty panel renders; an order with no lines renders
            // the header above an empty body.
            if (ordersParts != null && parts != null)
            {
                builder.OpenElement(2, "table");
                builder.AddAttribute(3, "class", "table");
                builder.AddMarkupContent(4, "<thead><tr><th>Názov</th>\n                    <th>Počet ks</th>\n                    <th>Cena za ks</th>\n                    <th>Celková cena</th>\n                    <th>Značka</th>\n                    <th>Dodávateľ</th></tr></thead>\n                ");
                builder.OpenElement(5, "tbody");

                foreach (int id in ordersParts.Keys)
                {
                    // LoadData hands over the lines only together with their parts, so each id has
                    // its part.
                    Part part = parts.Where(p => p.PartId == id).FirstOrDefault();

                    builder.OpenElement(6, "tr");

                    builder.OpenElement(7, "td");
                    builder.AddContent(8, part.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(9, "\n                        ");

                    builder.OpenElement(10, "td");
                    builder.AddContent(11, ordersParts[id].Pieces);
                    builder.AddMarkupContent(12, " ks\n                        ");
                    builder.CloseElement();
                    builder.AddMarkupContent(13, "\n                        ");

                    builder.OpenElement(14, "td");
                    builder.AddContent(15, part.Price);
                    builder.AddMarkupContent(16, " €\n                        ");
                    builder.CloseElement();
                    builder.AddMarkupContent(17, "\n                        ");

                    builder.OpenElement(18, "td");
                    // The line total is unit price times pieces; for example, 12.5 at 4 pieces
                    // shows 50 €.
                    builder.AddContent(19, part.Price * ordersParts[id].Pieces);
                    builder.AddMarkupContent(20, " €\n                        ");
                    builder.CloseElement();
                    builder.AddMarkupContent(21, "\n                        ");

                    builder.OpenElement(22, "td");
                    builder.AddContent(23, part.Brand);
                    builder.CloseElement();
                    builder.AddMarkupContent(24, "\n                        ");

                    builder.OpenElement(25, "td");
                    builder.AddContent(26, part.Supplier);
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            hubConnection = new HubConnectionBuilder()
                .WithUrl(NavigationManager.ToAbsoluteUri("/OrderHub"))
                .Build();

            // The handler is registered before connecting. The immediate StateHasChanged shows the
            // current data while the background reload runs, and LoadData renders again when it
            // finishes.
            hubConnection.On("ReceiveMessage", () =>
            {
                CallLoadData();
                StateHasChanged();
            });

            await hubConnection.StartAsync();

            await LoadData();
        }

        /// <summary>
        /// Starts LoadData on the thread pool without awaiting it, so the hub callback returns at
        /// once.
        /// </summary>
        private void CallLoadData()
        {
            Task.Run(async () =>
            {
                await LoadData();
            });
        }

        protected async Task LoadData()
        {
            // Makes one request for the lines plus one per part, one after another; three lines
            // cost four requests.
            var loadedOrdersParts = await Http.GetFromJsonAsync<Dictionary<int, OrdersPart>>("api/OrdersParts/orderId/" + OrderId);
            var loadedParts = new List<Part>();

            foreach(int id in loadedOrdersParts.Keys)
            {
                // Each load fetches the parts afresh, so a reload shows their current fields.
                loadedParts.Add(await Http.GetJsonAsync<Part>("api/Parts/" + id));
            }
            // A render during the requests still shows the previous lines with their parts.
            parts = loadedParts;
            ordersParts = loadedOrdersParts;
            
            StateHasChanged();
        }

        public void Dispose()
        {
            // Releases the hub connection created in OnInitializedAsync; the call is not awaited.
            hubConnection.DisposeAsync();
        }
    }
}
