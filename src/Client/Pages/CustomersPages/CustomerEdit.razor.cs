/*
 * Loads one customer by the route id, lets the page edit it, and writes it back with a PUT after
 * checking the e-mail, phone number and surname. On load, the stored phone number sets the foreign
 * flag: a number that fails the domestic check is treated as foreign, and SetForeignNumber toggles
 * it. A save first regroups domestic numbers and fixes the casing of the name. After every
 * outcome, when connected, it sends SendMessage over the CustomerHub connection, then navigates
 * either to the customer list or back to this edit route.
 */
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace AutoservisSystem.Client.Pages.CustomersPages
{
     [Route("/customerEdit/{id}")]
    public partial class CustomerEdit : IDisposable
    { 
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private HttpClient Http{ get; set; }

        /// <summary>
        /// Route segment appended to api/Customers/ for both the GET and the PUT, and to the edit
        /// route when validation fails.
        /// </summary>
        [Parameter] public string id { get; set; }
        
        private bool isValidEmail = true;
        private bool isValidPhoneNumber = true;
        private bool foreign;
        
        private Customer customer = new Customer();
        private HubConnection hubConnection;
        
        protected override async Task OnInitializedAsync()
        {
            customer = await Http.GetJsonAsync<Customer>("api/Customers/" + id);
            CheckForeign();
            hubConnection = new HubConnectionBuilder().WithUrl(NavigationManager.ToAbsoluteUri("/CustomerHub"))
                .Build();
            await hubConnection.StartAsync();
        }

        /// <summary>
        /// Reads hubConnection, so it needs OnInitializedAsync to have built the connection first.
        /// </summary>
        public bool IsConnected => hubConnection.State == HubConnectionState.Connected;

        private Task SendMessage() => hubConnection.SendAsync("SendMessage");


        public void Dispose()
        {
            // The connection is built only once the customer has loaded.
            hubConnection?.DisposeAsync();
        }

        public async Task UpdateCustomer()
        {
            isValidEmail = IsEmailValid(customer.Email);
            // Foreign numbers need only digits with an optional leading plus, while domestic ones
            // must pass the stricter prefix and length check in isPhoneNumber.
            isValidPhoneNumber = foreign ? isDigit(customer.MobileNumber) : isPhoneNumber(customer.MobileNumber);

            // A null or empty e-mail is accepted even though IsEmailValid returns false for it, so
            // the e-mail stays optional.
            if (isValidEmail || string.IsNullOrEmpty(customer.Email))
            {
                if (isValidPhoneNumber && !string.IsNullOrEmpty(customer.Surname))
                {
                    // Only domestic numbers are regrouped, because ChangePhoneNumberFormat assumes
                    // the 10- or 13-character shapes that isPhoneNumber accepted.
                    if (!foreign) customer.MobileNumber = ChangePhoneNumberFormat(customer.MobileNumber);

                    ModifyName(customer);
                    
                    await Http.PutJsonAsync("api/Customers/" + id, customer);
                    if (IsConnected) await SendMessage();
                    NavigationManager.NavigateTo("customerInfoes");
                }
                else
                {
                    // A missing surname or a rejected number returns to this same edit route
                    // without saving, and the two validity flags keep the result of this check.
                    if (IsConnected) await SendMessage();
                    NavigationManager.NavigateTo("customerEdit/" + id);
                }
            }
            else
            {
                if (IsConnected) await SendMessage();
                NavigationManager.NavigateTo("customerEdit/" + id);
            }
        }

        private void Cancel()
        {
            NavigationManager.NavigateTo("customerInfoes");
        }

        public bool IsEmailValid(string email)
        {
            try
            {
                return new System.Net.Mail.MailAddress(email).Address == email;
            }
            catch
            {
                return false;
            }
        }

        public bool isDigit(string input)
        {
            // A null or empty input throws on input[0] and lands in the catch, so it counts as not
            // numeric; a lone "+" passes because the loop starts past its end.
            try
            {
                //preskocenie + na prvej pozicii
                for (int i = ((input[0] == '+') ? 1 : 0); i < input.Length; i++)
                {
                    //0 == 48 && 9 == 57 (ASCII)
                        if (input[i] < '0' || input[i] > '9') return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Whitespace is stripped first, so "0912 345 678" becomes "0912345678", which has the
        /// prefix 09, is all digits and has length 10, so it is accepted; input too short for the
        /// indexed positions throws and returns false.
        /// </summary>
        public bool isPhoneNumber(string number)
        {
            try
            {
                //odstranenie medzier zo zadaneho cisla
                number = String.Concat(number.Where(c => !Char.IsWhiteSpace(c)));

                //telefonne cislo zacina +421
                if (number[0] == '+')
                {
                    // "+421 912 345 678" strips to 13 characters starting with +4219 and is
                    // accepted; a plus with any other prefix falls through to false.
                    if (number[1] == '4' && number[2] == '2' && number[3] == '1' && number[4] == '9')
                        if(isDigit(number)) return number.Length == 13;
                }

                //telefonne cislo zacina 09
                if (number[0] == '0' && number[1] == '9')
                    if (isDigit(number)) return number.Length == 10;
            }
            catch
            {
                return false;
            }
            return false;
        }

       
        /// <summary>
        /// Inserts spaces at fixed positions: "0912345678" becomes "0912 345 678", and
        /// "+421912345678" becomes "+421 912 345 678" through the extra insert at 12.
        /// </summary>
        public string ChangePhoneNumberFormat(string number)
        {
            //odstranenie medzier zo zadaneho cisla
            number = String.Concat(number.Where(c => !Char.IsWhiteSpace(c)));
            int index = (number[0] == '+' ? 1 : 0);
            number = number.Insert(4, " ");
            number = number.Insert(8, " ");
            if (index == 1) number = number.Insert(12, " ");

            return number;
        }

        private void SetForeignNumber()
        {
            foreign = !foreign;
        }

        /// <summary>
        /// Capitalizes the first letter and lowercases the rest, so "nOVAK" becomes "Novak"; null
        /// or empty names are left unchanged.
        /// </summary>
        private void ModifyName(Customer customer)
        {
            if (customer.Name != null && customer.Name != String.Empty)
                customer.Name = Char.ToUpper(customer.Name[0]) +
                                      customer.Name.Substring(1).ToLower();
            if (customer.Surname != null && customer.Surname != String.Empty)
                customer.Surname = Char.ToUpper(customer.Surname[0]) +
                                 customer.Surname.Substring(1).ToLower();
        }
        
        private bool CheckForeign()
        {
            // Assigns as well as returns, so on load foreign becomes true whenever the stored
            // number is not domestic, including a null number, whose check throws and returns
            // false.
            return foreign = !isPhoneNumber(customer.MobileNumber);
        }
    }
}
