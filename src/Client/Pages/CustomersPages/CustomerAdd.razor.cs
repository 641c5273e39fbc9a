/*
 * A Blazor page builds a customer entry form in code and binds each input straight onto one
 * Customer object. On save, CreateCustomer checks the e-mail, phone and surname, reformats a
 * domestic phone number and the name casing, posts the customer to api/Customers, signals a
 * SignalR hub and navigates away. NewCustomer switches between the full page (heading, type
 * toggle, e-mail, buttons) and a reduced form that shows only one surname field and the phone
 * field. The hub connection is started in OnInitializedAsync and disposed in Dispose, and
 * IsConnected guards each send.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Mail;
using System.Threading.Tasks;
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;

namespace AutoservisSystem.Client.Pages.CustomersPages
{
    [Route("/customerAdd")]
    public class CustomerAdd : ComponentBase, IDisposable
    {
        /// <summary>
        /// Assigned and started in OnInitializedAsync; SendMessage and IsConnected both read it.
        /// </summary>
        private HubConnection hubConnection;

        /// <summary>
        /// When true, the heading, customer type toggle, e-mail field and buttons are not rendered,
        /// and a successful save navigates to orderAdd instead of customerInfoes.
        /// </summary>
        [Parameter]
        public bool NewCustomer { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// The one object that every input's change binder writes into; CreateCustomer normalises
        /// it in place and then posts it.
        /// </summary>
        private Customer customer = new Customer();

        /// <summary>
        /// Starts true so no e-mail error shows before the first save attempt; only CreateCustomer
        /// changes it.
        /// </summary>
        private bool isValidEmail = true;

        /// <summary>
        /// Also starts true and is reset only by CreateCustomer, so a phone error stays visible
        /// until the next save attempt.
        /// </summary>
        private bool isValidPhoneNumber = true;

        /// <summary>
        /// Flipped by the checkbox click: when true, the phone only has to be digits (optional
        /// leading '+') and is saved without reformatting.
        /// </summary>
        private bool foreign = false; 

        /// <summary>
        /// Flipped by the type button; it changes only which name fields render, and a company name
        /// is kept in Surname.
        /// </summary>
        private bool Company = false;

        /// <summary>
        /// Sequence numbers are fixed per call site so the renderer can match nodes between
        /// renders; branches that exclude each other still use distinct numbers, and helpers open
        /// regions so their inner numbering restarts at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!NewCustomer)
                builder.AddMarkupContent(0, "<h2>Nový zákazník</h2>\n<hr>");

            // The form, row and column opened here are closed by the three CloseElement calls at
            // the end, so any new element must be closed before them.
            builder.OpenElement(1, "form");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md-8");

            if (!NewCustomer)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "row");
                builder.AddAttribute(8, "style", "margin: 1px;");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "form-group");
                // The label names the type the click switches to, e.g. while Company is true it
                // reads "Fyzická osoba".
                AddButton(builder, 11, "btn btn-primary", Company ? "Fyzická osoba" : "Firma",
                    EventCallback.Factory.Create<MouseEventArgs>(this, TypeOfCustomer));
                builder.CloseElement();
                builder.CloseElement();

                if (!Company)
                {
                    AddTextField(builder, 12, "Name", "Meno", customer.Name, value => customer.Name = value);
                    AddTextField(builder, 13, "Surname", "Priezvisko", customer.Surname, value => customer.Surname = value);
                }
                else
                {
                    AddTextField(builder, 14, "Surname", "Názov firmy", customer.Surname, value => customer.Surname = value);
                }
            }
            else
            {
                // The reduced form has one combined field for a company name or a surname.
                AddTextField(builder, 15, "Surname", "Názov firmy/Priezvisko", customer.Surname, value => customer.Surname = value);
            }

            // tel. číslo
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "form-group");
            builder.AddMarkupContent(18, "<label for=\"MobileNumber\" class=\"control-label\">tel. číslo</label>\n");
            AddBoundInput(builder, 19, "MobileNumber", "tel", customer.MobileNumber, value => customer.MobileNumber = value);
            builder.AddMarkupContent(20, "\n");
            // The checkbox has no bound value; its checked state and the foreign flag stay in step
            // only because each click flips both.
            builder.OpenElement(21, "input");
            builder.AddAttribute(22, "type", "checkbox");
            builder.AddAttribute(23, "id", "foreignNumber");
            builder.AddAttribute(24, "name", "foreignNumber");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetForeignNumber));
            builder.CloseElement();
            builder.AddMarkupContent(26, "\n");
            builder.AddMarkupContent(27, isValidPhoneNumber
                ? "<label for=\"foreignNumber\" style=\"padding-left:6px;\">Zahraničné číslo</label>"
                : "<label for=\"foreignNumber\" style=\"padding-left:6px;\"> Zahraničné číslo</label>\n");
            if (!isValidPhoneNumber)
                builder.AddMarkupContent(28, "<div data-bn-type=\"text\" class=\"validation-message\">*Zadajte správne tel. číslo</div>");
            builder.CloseElement();

            if (!NewCustomer)
            {
                // email
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "form-group");
                builder.AddMarkupContent(31, "<label for=\"Email\" class=\"control-label\">Email</label>\n");
                AddBoundInput(builder, 32, "Email", null, customer.Email, value => customer.Email = value);
                // The message needs a failed check and a non-empty field at render time, so
                // clearing the e-mail hides it without a new save attempt.
                if (!(isValidEmail || customer.Email == null || customer.Email == string.Empty))
                {
                    builder.AddMarkupContent(33, "\n");
                    builder.AddMarkupContent(34, "<div data-bn-type=\"text\" class=\"validation-message\">*Zadajte správnu emailovú adresu</div>");
                }
                builder.CloseElement();

                // tlačidlá
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "form-group");
                // The event callback awaits CreateCustomer; its bool result is not used there.
                AddButton(builder, 37, "btn btn-success", "Uložiť",
                    EventCallback.Factory.Create<MouseEventArgs>(this, CreateCustomer));
                builder.AddMarkupContent(38, "\n");
                AddButton(builder, 39, "btn btn-danger", "Zrušiť",
                    EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps a label and a bound input in a form-group div under one region, so callers spend a
        /// single sequence number per field.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string field, string label, string value, Action<string> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.AddMarkupContent(2, $"<label for=\"{field}\" class=\"control-label\">{label}</label>\n");
            AddBoundInput(builder, 3, field, null, value, setter);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void AddBoundInput(RenderTreeBuilder builder, int sequence, string form, string type, string value, Action<string> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "form", form);
            builder.AddAttribute(2, "class", "form-control");
            // With no type attribute the browser uses a text input.
            if (type != null)
                builder.AddAttribute(3, "type", type);
            builder.AddAttribute(4, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The input is of type "button", so a click runs onClick without submitting the
        /// surrounding form.
        /// </summary>
        private void AddButton(RenderTreeBuilder builder, int sequence, string cssClass, string text, EventCallback<MouseEventArgs> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", cssClass);
            builder.AddAttribute(3, "onclick", onClick);
            builder.AddAttribute(4, "value", text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // The hub address is resolved against the app's base URI, so it follows the host the
            // page was loaded from.
            hubConnection = new HubConnectionBuilder()
            .WithUrl(NavigationManager.ToAbsoluteUri("/CustomerHub"))
            .Build();

            await hubConnection.StartAsync();
        }

        public bool IsConnected => hubConnection.State == HubConnectionState.Connected;

        // NOTIFIKÁCIA
        private Task SendMessage() => hubConnection.SendAsync("SendMessage");
        // NOTIFIKÁCIA
        public void Dispose()
        {
            // Closes the connection opened in OnInitializedAsync when the component is removed.
            hubConnection.DisposeAsync();
        }

        // Returns whether the customer was stored; order entry goes on only then.
        public async Task<bool> CreateCustomer()
        {
            // Results are stored in fields so that the re-render after this handler shows or hides
            // the validation messages.
            isValidEmail = IsEmailValid(customer.Email);
            isValidPhoneNumber = foreign ? isDigit(customer.MobileNumber) : isPhoneNumber(customer.MobileNumber);
            // && binds tighter than ||. The check passes when e-mail, phone and surname are all
            // valid, or when no e-mail was entered (null, or a field cleared to empty) and phone
            // and surname are valid. A surname must not be empty.
            if (isValidEmail && isValidPhoneNumber && !string.IsNullOrEmpty(customer.Surname) || string.IsNullOrEmpty(customer.Email) && isValidPhoneNumber && !string.IsNullOrEmpty(customer.Surname))
            {
                // ChangePhoneNumberFormat relies on the shape that isPhoneNumber has just
                // accepted, so it runs only for domestic numbers.
                if(foreign == false)
                    customer.MobileNumber = ChangePhoneNumberFormat(customer.MobileNumber);

                // zmena veľkého začiatočného písmena
                ModifyName(customer);
                // The response is not inspected; navigation and notification follow whatever the
                // server answers.
                await Http.PostJsonAsync("api/Customers", customer);

                if (IsConnected)
                    await SendMessage();

                if (NewCustomer == false)
                    NavigationManager.NavigateTo("customerInfoes");

                if (NewCustomer == true)
                    NavigationManager.NavigateTo("orderAdd");

                return true;
            }
            else
            {

                if (IsConnected)
                    await SendMessage();

                // The hub is signalled on failure as well; in full mode the page navigates to its
                // own route and keeps the same component.
                if (NewCustomer == false)
                    NavigationManager.NavigateTo("customerAdd");
                else
                    NavigationManager.NavigateTo("orderAdd");

                // Embedded, the form is not re-rendered by order entry, so it draws its message
                // itself.
                StateHasChanged();
                return false;
            }
        }

        private void Cancel()
        {
            NavigationManager.NavigateTo("customerInfoes");
        }

        // Kontrola zadania správneho mailu
        public bool IsEmailValid(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        //Kontrola ci sú v stringu vypisane len cisla
        private bool isDigit(string input)
        {
            try
            {
                // A leading '+' is skipped, and every later character must lie between '0' and
                // '9'; null or empty input throws on input[0] and returns false, while a lone "+"
                // returns true.
                var loc = input[0] == '+' ? 1 : 0;
                for (var i = loc; i < input.Length; i++)
                {
                    if (input[i] < '0' || '9' < input[i])
                        return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }


        private bool isPhoneNumber(string number)
        {
            try
            {
                // odstraneni whitespace
                number = new string(number.Where(c => !Char.IsWhiteSpace(c)).ToArray());

                // given inputs are +4219XXXXXXXX or 09XXXXXXXX
                if (number[0] == '+')
                    return number[1] == '4' && number[2] == '2' && number[3] == '1' && number[4] == '9' && isDigit(number) && number.Length == 13;
                else
                    return number[0] == '0' && number[1] == '9' && isDigit(number) && number.Length == 10;
            }
            catch
            {
                return false;
            }
        }

        public string ChangePhoneNumberFormat(string number)
        {
            // Expects a whitespace-free domestic number: "0905123456" becomes "0905 123 456", and
            // "+421905123456" gets a third space at 12 and becomes "+421 905 123 456".
            number = new string(number.Where(c => !Char.IsWhiteSpace(c)).ToArray());
            var loc = number[0] == '+' ? 1 : 0;

            number = number.Insert(4, " ");
            number = number.Insert(8, " ");
            if (loc == 1)
                number = number.Insert(12, " ");

            return number;
        }

        /// <summary>
        /// Capitalises the first letter and lowercases the rest, so "mcDONALD" becomes "Mcdonald";
        /// company names in Surname are changed the same way, and null or empty names are left
        /// alone.
        /// </summary>
        private void ModifyName(Customer customer)
        {
            if (customer.Name !=  null  && customer.Name != string.Empty)
            {
                customer.Name = char.ToUpper(customer.Name[0]) + customer.Name.Substring(1).ToLower();

            }
            if (customer.Surname != null && customer.Surname != string.Empty)
            {
                customer.Surname = char.ToUpper(customer.Surname[0]) + customer.Surname.Substring(1).ToLower();
            }
        }

        private void SetForeignNumber()
        {
            foreign = !foreign;
        }

        private void TypeOfCustomer()
        {
            Company = !Company;
        }
    }
}
