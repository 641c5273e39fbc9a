/*
 * Code-behind for a Blazor page that lists orders with their customers, reading both from the
 * api/Customers and api/Orders endpoints and reloading them whenever the /OrderHub SignalR hub
 * sends "ReceiveMessage". After deleting an order, the page calls the hub's "SendMessage" when
 * connected, which is the trigger for reloads. Two dictionaries keyed by order id hold per-order
 * on/off flags for the info and parts views. SearchingOrders filters orders by accent-insensitive
 * text, and further methods print an order in a new tab or save an Excel report for a date range.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using AutoservisSystem.Shared.Models;
using System.Text;
using System.Globalization;
using System;

namespace AutoservisSystem.Client.Pages.OrderPages
{
    [Route("/orderInfoes")]
    public partial class OrderInfoes : IDisposable
    {
        [Inject] private IJSRuntime IJS { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private HttpClient Http { get; set; }

        private bool Collapsed = true;
        private bool CollapsedParts = true;

        Order currentOrder = new Order();
        /// <summary>
        /// The report range runs from one month before today to tomorrow. For example, if today is
        /// the 10th of a month, the range runs from the 10th of the previous month to the 11th of
        /// this one.
        /// </summary>
        private DateTime dateTo = DateTime.Today.AddDays(1.0);
        private DateTime dateFrom = DateTime.Today.AddMonths(-1);

        /// <summary>
        /// Keyed by OrderId. An order that is missing from the dictionary has not been toggled yet.
        /// </summary>
        Dictionary<int, bool> orderMoreInfoes = new Dictionary<int, bool>();
        Dictionary<int, bool> ordersParts = new Dictionary<int, bool>();

        private string findOrder;

        /// <summary>
        /// Both arrays stay null until the first LoadData finishes. SelectCustomer and
        /// SearchingOrders read customers without a null check.
        /// </summary>
        private Customer[] customers;
        private Order[] orders;

        private HubConnection hubConnection;

        protected override async Task OnInitializedAsync()
        {
            hubConnection = new HubConnectionBuilder()
            .WithUrl(NavigationManager.ToAbsoluteUri("/OrderHub"))
            .Build();

            // The handler is registered before StartAsync, so it is in place as soon as the
            // connection is up.
            hubConnection.On("ReceiveMessage", () =>
            {
                // The reload is not awaited, so this StateHasChanged renders the old data.
                // LoadData renders again once its requests finish.
                CallLoadData();
                StateHasChanged();
            });

            await hubConnection.StartAsync();
            
            // The first load runs only after the hub connection has started.
            await LoadData();
        }

        private void CallLoadData()
        {
            // Starts LoadData on the thread pool and returns at once. The caller neither waits for
            // it nor sees its exceptions.
            Task.Run(async () => { await LoadData(); });
        }

        protected async Task LoadData()
        {
            // The requests run one after the other, and each call replaces the whole array.
            customers = await Http.GetFromJsonAsync<Customer[]>("api/Customers");
            orders = await Http.GetFromJsonAsync<Order[]>("api/Orders");
            
            StateHasChanged();
        }

        public void Dispose()
        {
            hubConnection.DisposeAsync();
        }

        private Customer SelectCustomer(Order order)
        {
            // Returns null when no customer has the order's CustomerId.
            return customers.Where(c => c.CustomerId == order.CustomerId).FirstOrDefault();
        }


        /// <summary>
        /// True only in the Connected state. DeleteOrder uses it to skip the broadcast when the hub
        /// is down.
        /// </summary>
        public bool IsConnected =>
         hubConnection.State == HubConnectionState.Connected;

        private Task SendMessage()
            => hubConnection.SendAsync("SendMessage");

        public async Task PrintOrder(Order order)
        {
            // Calls window.open with both ids in the path. The "_blank" target opens the print
            // view in a new tab.
            await IJS.InvokeVoidAsync("open", $"/OrderPrint/{order.OrderId}/{order.CustomerId}", "_blank");
        }

        /// <summary>
        /// Flips the order's flag if it exists, otherwise adds it as false. For order 5, the first
        /// call stores false, the second true and the third false.
        /// </summary>
        private void ViewMoreInfoOrder(Order order)
        {
            foreach (var item in orderMoreInfoes.Keys)
            {
                if (item == order.OrderId)
                {
                    if (orderMoreInfoes[item] == true)
                    {
                        orderMoreInfoes[item] = false;
                    }

                    else
                    {
                        orderMoreInfoes[item] = true;
                    }
                    return;
                }
            }

            orderMoreInfoes.Add(order.OrderId, false);
        }
        /// <summary>
        /// Uses the same toggle pattern as ViewMoreInfoOrder, but on the parts dictionary.
        /// </summary>
        private void ViewOrdersParts(Order order)
        {
            foreach (var item in ordersParts.Keys)
            {
                if (item == order.OrderId)
                {
                    if (ordersParts[item] == true)
                    {
                        ordersParts[item] = false;
                    }

                    else
                    {
                        ordersParts[item] = true;
                    }

                    return;
                }
            }
            ordersParts.Add(order.OrderId, false);
        }

        private bool SearchingOrders(Order order)
        {
            if (findOrder == null)
            {
                return true;
            }

            if (findOrder == string.Empty)
            {
                return true;

            }

            // Only the search text is uppercased here. The evidence number has just its accents
            // removed before the comparison.
            if (RemoveAccents(order.CarEvidenceNumber).Contains(RemoveAccents(findOrder.ToUpper())))
            {
                return true;
            }
            // FirstOrDefault may give null; the name and task checks swallow the resulting
            // exceptions, and the surname check skips a missing customer or surname.
            Customer currentCustomer = customers.Where(c => c.CustomerId == order.CustomerId).FirstOrDefault();

            try
            {
                if (RemoveAccents(currentCustomer.Name.ToUpper()).Contains(RemoveAccents(findOrder.ToUpper())))
                {
                    return true;
                }
            }
            catch { }

            try
            {
            // Only the first task's description is searched. An order with no tasks makes First
            // throw, which falls through to the surname check.
            if (RemoveAccents(order.Tasks.First().Description.ToUpper()).Contains(RemoveAccents(findOrder.ToUpper())))
            {
                return true;
            }
            }
            catch { }

            if (currentCustomer?.Surname != null && RemoveAccents(currentCustomer.Surname.ToUpper()).Contains(RemoveAccents(findOrder.ToUpper())))
            {
                return true;
            }
            return false;
        }

        private string RemoveAccents(string text)
        {
            // FormD splits letters such as "č" into a base letter plus a combining mark. Dropping
            // NonSpacingMark characters then turns "Šťastný" into "Stastny".
            var normalizedString = text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();
            foreach (var c in normalizedString)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }

        protected async Task DownloadFile()
        {
            // Nothing is requested or saved unless the browser confirm dialog returns true.
            bool confirmed = await IJS.InvokeAsync<bool>("confirm", "Chcete sťiahnuť dáta ?");
            if (confirmed == true)
            {
            StateHasChanged();
            // Both dates go into the route as day-month-year separated by dashes, with the time
            // part removed.
            HttpResponseMessage response = await Http.GetAsync($"/api/files/DownloadExcel/{dateFrom.Date.ToString("dd-MM-yyyy")}/{dateTo.Date.ToString("dd-MM-yyyy")}");
            // Throws on a non-success status, so no file is saved in that case.
            response.EnsureSuccessStatusCode();

            var file = await response.Content.ReadAsByteArrayAsync();
            // The file name formats the dates with dots and the invariant culture, independent of
            // the route format.
            var filename = "Objednávky-report(" + 
                                            dateFrom.ToString("dd.MM.yyyy", 
                                            CultureInfo.InvariantCulture) + "-" + 
                                            dateTo.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) + ").xlsx";
            // Passes the name and the Base64-encoded workbook to the page's saveAsFile JavaScript
            // function.
            await IJS.InvokeAsync<object>("saveAsFile", filename, Convert.ToBase64String(file));
            }
        }

        protected async Task DeleteOrder(int id)
        {
            bool confirmed = await IJS.InvokeAsync<bool>("confirm", "Naozaj chcete odstrániť zákazku ?");
            if (confirmed == true)
            {
                await Http.DeleteAsync($"api/Orders/{id}");
                // The broadcast makes every client's ReceiveMessage handler reload its lists.
                if (IsConnected)
                        await SendMessage();
                // Stays on the same route without forceLoad, so the Blazor app is not reloaded
                // from the server.
                NavigationManager.NavigateTo("orderInfoes", forceLoad: false);
            }
        }
    }
}
