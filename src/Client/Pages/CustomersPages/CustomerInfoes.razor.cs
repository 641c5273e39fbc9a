/*
 * Shows the customer list, reloads it whenever the CustomerHub sends ReceiveMessage, and lets the
 * user filter by name, expand each customer's car and order details, and delete a customer. The
 * list is fetched once after the hub connection starts and again on every hub notification. After
 * a delete it sends SendMessage on the same hub, as the edit page does after a save. Two
 * dictionaries keyed by CustomerId hold whether each customer's car and order sections are
 * expanded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;

namespace AutoservisSystem.Client.Pages.CustomersPages
{
    [Route("/customerInfoes")]
    public partial class CustomerInfoes : IDisposable
    {
        [Inject] private IJSRuntime IJS { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private HttpClient Http{ get; set; }
        
        private bool CollapsedCar = true;
        private bool CollapsedOrder = true;
        private Dictionary<int, bool> customerMoreInfoCars = new Dictionary<int, bool>();
        private Dictionary<int, bool> customerMoreInfoOrders = new Dictionary<int, bool>();
        /// <summary>
        /// Null until the first LoadData completes.
        /// </summary>
        private Customer[] customers;
        private HubConnection hubConnection;
        private string findCustomer;

        public bool IsConnected => hubConnection.State == HubConnectionState.Connected;

        private Task SendMessage() => hubConnection.SendAsync("SendMessage");

        protected override async Task OnInitializedAsync()
        {
            hubConnection = new HubConnectionBuilder().WithUrl(NavigationManager.ToAbsoluteUri("/CustomerHub"))
                .Build();

            // The handler starts a reload without awaiting it, so the StateHasChanged here renders
            // the old data, and LoadData renders again once the new array arrives.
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
            // Runs LoadData in the background so the hub callback returns at once; exceptions from
            // the fetch are not observed here.
            Task.Run(async () =>
            {
                await LoadData();
            });
        }

        protected async Task LoadData()
        {
            customers = await Http.GetFromJsonAsync<Customer[]>("api/Customers");
            StateHasChanged();
        }

        public void Dispose()
        {
            hubConnection.DisposeAsync();
        }

        /// <summary>
        /// Toggles by CustomerId: the first call for a customer adds false, the second sets true,
        /// and the third sets false again.
        /// </summary>
        private void ViewMoreInfoCars(Customer customer)
        {
            foreach (int key in customerMoreInfoCars.Keys)
            {
                if (key == customer.CustomerId)
                {
                    if (customerMoreInfoCars[key])
                    {
                        customerMoreInfoCars[key] = false;
                        return;
                    }

                    customerMoreInfoCars[key] = true;
                    return;
                }
            }
            customerMoreInfoCars.Add(customer.CustomerId, false);
        }
        
        private void ViewMoreInfoOrders(Customer customer)
        {
            foreach (int key in customerMoreInfoOrders.Keys)
            {
                if (key == customer.CustomerId)
                {
                    if (customerMoreInfoOrders[key])
                    {
                        customerMoreInfoOrders[key] = false;
                        return;
                    }

                    customerMoreInfoOrders[key] = true;
                    return;
                }
            }
            customerMoreInfoOrders.Add(customer.CustomerId, false);
        }

        /// <summary>
        /// Vyhlada hladaneho zakaznika.
        /// </summary>
        /// <param name="customer">Konkretny zakaznik na skontrolovanie</param>
        /// <returns>True ak je dany zakaznik hladany. False inak.</returns>
        private bool SearchCustomer(Customer customer)
        {
            // An unset or empty filter matches every customer.
            if (findCustomer == null) return true;
            if (findCustomer == String.Empty) return true;

            // Errors from Name, such as a null Name, are swallowed so the Surname check can still
            // run.
            try
            {
                if (RemoveAccents(customer.Name.ToLower())
                    .Contains(RemoveAccents(findCustomer.ToLower()))) return true;
            }
            catch
            {
                // ignored
            }
            if (RemoveAccents(customer.Surname.ToLower())
                .Contains(RemoveAccents(findCustomer.ToLower()))) return true;

            return false;
        }
        
        /// <summary>
        /// Odstranenie diakritiky z textu.
        /// </summary>
        /// <param name="text">Text v akom chceme odstranit diakritiku</param>
        /// <returns>Text bez diakritiky</returns>
        private string RemoveAccents(string text)
        {
            var stringBuilder = new StringBuilder();
            // FormD splits a letter like "č" into "c" plus a combining caron, which is a
            // NonSpacingMark and is dropped, so "Čáp" becomes "Cap" and the search ignores
            // diacritics.
            foreach (var c in text.Normalize(NormalizationForm.FormD).ToCharArray())
                    
                if (CharUnicodeInfo.GetUnicodeCategory(c) !=
                    UnicodeCategory.NonSpacingMark) stringBuilder.Append(c);
            return stringBuilder.ToString();
        }

        protected async Task DeleteCustomer(int id)
        {
            // Both confirm dialogs must return true; cancelling either one leaves the customer in
            // place.
            if (await IJS.InvokeAsync<bool>("confirm", "Naozaj chcete odstrániť zákazníka spolu so všetkými jeho autami a zákazkami ?"))
            {
                if (await IJS.InvokeAsync<bool>("confirm", "Ste si naozaj istý ?"))
                {
                    await Http.DeleteAsync("api/Customers/" + id);
                    if (IsConnected) await SendMessage();
                    NavigationManager.NavigateTo("customerInfoes");
                }
            }
        }

    }
}
