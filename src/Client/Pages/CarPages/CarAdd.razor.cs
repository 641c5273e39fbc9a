/*
 * Renders a form for entering a car and saves it through the HTTP API, while a SignalR hub keeps
 * the owner list current. OnInitializedAsync opens the hub connection and subscribes to its
 * broadcast, then loads the customers, and each broadcast reloads them. The render tree binds its
 * inputs to the shared car field and to customerID. The flags that CreateCar sets decide which
 * validation messages appear on the next render. CreateCar attaches the car to its owner, sends
 * the owner and then the car, broadcasts through the hub and navigates. When NewCar is true, the
 * VIN, engine, button and owner parts are left out, and the owner must come from CreateCar's
 * argument.
 */
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace AutoservisSystem.Client.Pages.CarPages
{
    /// <summary>
    /// The route template has no NewCar segment, so on this route NewCar keeps its default false
    /// and the full form renders, with its header, save and cancel buttons and owner picker.
    /// </summary>
    [Route("/carAdd")]
    public class CarAdd : ComponentBase, IDisposable
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private HttpClient Http { get; set; }
        [Parameter]
        public bool NewCar { get; set; }

        /// <summary>
        /// Brand and ModelType start as empty strings, and the render compares them with
        /// string.Empty, so their required messages show from the first render. They do not wait
        /// for a save attempt.
        /// </summary>
        private Car car = new Car { Brand = string.Empty, ModelType = string.Empty };
        /// <summary>
        /// int.MaxValue is the "no owner chosen" value. The render shows the owner message while it
        /// holds, and CreateCar's lookup finds no customer for it.
        /// </summary>
        private int customerID = int.MaxValue;
        /// <summary>
        /// Assigned in OnInitializedAsync. IsConnected, SendMessage and Dispose all dereference it,
        /// so they depend on initialization having run.
        /// </summary>
        private HubConnection hubConnection;
        /// <summary>
        /// Stays null until the first LoadData completes. The render then lists no owner options,
        /// and CreateCar's null-conditional lookup yields no owner.
        /// </summary>
        private Customer[] customers;
        /// <summary>
        /// Starts true so no VIN message shows before a save. Only VINCheck changes it, and only
        /// when car.VIN is not null.
        /// </summary>
        private bool vinLength = true;
        /// <summary>
        /// Starts true so no plate message shows on first render. Each CreateCar call overwrites it
        /// before any other check.
        /// </summary>
        private bool isValidEvidenceNumber = true;

        /// <summary>
        /// Each sequence number belongs to one fixed position in this method, so the renderer can
        /// match elements between renders. A new element needs its own unused number. Every
        /// OpenElement has a matching CloseElement, including inside the NewCar branches, and the
        /// form opened first is closed last.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!NewCar)
            {
                // The page heading and rule are only part of the stand-alone form, when NewCar is
                // false.
                builder.AddMarkupContent(0, "<h2>Nové auto</h2>\n<hr>");
            }
            builder.OpenElement(1, "form");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.AddAttribute(4, "style", "max-width:500px; min-width:500px; float:left; margin:10px;");
            // This column holds the plate, VIN, engine, brand, model, the two toggle buttons and
            // the save and cancel buttons. It is closed just before the optional second column.
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col-md-8");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "form-group");
            builder.AddMarkupContent(9, "<label for=\"CarEvidenceNumber\" class=\"control-label\">*Evidenčné číslo vozidla</label>\n                ");
            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "form", "CarEvidenceNumber");
            builder.AddAttribute(12, "class", "form-control");
            builder.AddAttribute(13, "value", BindConverter.FormatValue(car.CarEvidenceNumber));
            // The binder writes car.CarEvidenceNumber on the change event, so the model only
            // updates once the field's value is committed, not on every keystroke.
            builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => car.CarEvidenceNumber = value, car.CarEvidenceNumber));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // The message shows only after CreateCar has marked the plate invalid. A null or empty
            // plate gets the required-field message. Any other rejected text, such as "1AB", whose
            // first character is a digit, gets the format message.
            if (!isValidEvidenceNumber)
            {
                if (car.CarEvidenceNumber == null || car.CarEvidenceNumber == string.Empty)
                {
                    builder.AddMarkupContent(15, "<div data-bn-type=\"text\" class=\"validation-message\">Toto pole je potrebné vyplniť</div>");
                }
                else
                {
                    builder.AddMarkupContent(16, "<div data-bn-type=\"text\" class=\"validation-message\">Zadajte správne EČV</div>");
                }
            }
            builder.CloseElement();

            if (!NewCar)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "form-group");
                builder.AddMarkupContent(19, "<label for=\"VIN\" class=\"control-label\">Vin číslo</label>\n            ");
                builder.OpenElement(20, "input");
                builder.AddAttribute(21, "form", "VIN");
                builder.AddAttribute(22, "class", "form-control");
                builder.AddAttribute(23, "value", BindConverter.FormatValue(car.VIN));
                builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => car.VIN = value, car.VIN));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                // vinLength is false only after VINCheck rejected a length. By then VINCheck has
                // also cleared car.VIN, so the input renders empty above this message.
                if (!vinLength)
                {
                    builder.AddMarkupContent(25, "<div data-bn-type=\"text\" class=\"validation-message\">*Nespávna dĺžka VIN</div>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(26, "\n                        ");
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "form-group");
                builder.AddMarkupContent(29, "<label for=\"EngineNumber\" class=\"control-label\">Kód motora</label>\n                            ");
                builder.OpenElement(30, "input");
                builder.AddAttribute(31, "form", "EngineNumber");
                builder.AddAttribute(32, "class", "form-control");
                builder.AddAttribute(33, "value", BindConverter.FormatValue(car.EngineNumber));
                builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => car.EngineNumber = value, car.EngineNumber));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "form-group");
            builder.AddMarkupContent(37, "<label for=\"Brand\" class=\"control-label\">Značka auta</label>\n                ");
            builder.OpenElement(38, "input");
            builder.AddAttribute(39, "form", "Brand");
            builder.AddAttribute(40, "class", "form-control");
            builder.AddAttribute(41, "value", BindConverter.FormatValue(car.Brand));
            builder.AddAttribute(42, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => car.Brand = value, car.Brand));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // Shown whenever Brand equals string.Empty. It is not gated by a save attempt the way
            // the plate message is.
            if (car.Brand == string.Empty)
            {
                builder.AddMarkupContent(43, "<div data-bn-type=\"text\" class=\"validation-message\">*Je potrebné vybrať značku auta</div>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(44, "\n            ");

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "form-group");
            builder.AddMarkupContent(47, "<label for=\"ModelType\" class=\"control-label\">Model auta</label>\n                ");
            builder.OpenElement(48, "input");
            builder.AddAttribute(49, "form", "ModelType");
            builder.AddAttribute(50, "class", "form-control");
            builder.AddAttribute(51, "value", BindConverter.FormatValue(car.ModelType));
            builder.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => car.ModelType = value, car.ModelType));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            if (car.ModelType == string.Empty)
            {
                builder.AddMarkupContent(53, "<div data-bn-type=\"text\" class=\"validation-message\">*Je potrebné vybrať model auta</div>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(54, "\n            ");

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "row");
            builder.AddAttribute(57, "style", "margin: 1px;");
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "form-group");
            // A single button both shows and flips the Van flag. Its label reflects the current
            // value, and clicking it runs ChangeVan, after which the event callback re-renders the
            // component with the other label.
            if (car.Van)
            {
                builder.OpenElement(60, "input");
                builder.AddAttribute(61, "type", "button");
                builder.AddAttribute(62, "class", "btn btn-primary");
                builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeVan));
                builder.AddAttribute(64, "value", "Dodávka");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(65, "input");
                builder.AddAttribute(66, "type", "button");
                builder.AddAttribute(67, "class", "btn btn-primary");
                builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeVan));
                builder.AddAttribute(69, "value", "Osobné auto");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(70, "\n            ");

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "row");
            builder.AddAttribute(73, "style", "margin: 1px;");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "form-group");
            // Works like the van button, with ChangeTransmission flipping AutomaticTransmission
            // and the label following the new value.
            if (car.AutomaticTransmission)
            {
                builder.OpenElement(76, "input");
                builder.AddAttribute(77, "type", "button");
                builder.AddAttribute(78, "class", "btn btn-primary");
                builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeTransmission));
                builder.AddAttribute(80, "value", "Automatická prevodovka");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(81, "input");
                builder.AddAttribute(82, "type", "button");
                builder.AddAttribute(83, "class", "btn btn-primary");
                builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeTransmission));
                builder.AddAttribute(85, "value", "Manuálna prevodovka");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(86, "\n            <br>");

            if (!NewCar)
            {
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "row");
                builder.AddAttribute(89, "style", "margin: 1px;");
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "form-group");
                builder.OpenElement(92, "input");
                builder.AddAttribute(93, "type", "button");
                builder.AddAttribute(94, "class", "btn btn-success");
                // The save button always calls CreateCar with no owner, so on this path the owner
                // comes from the select box. The returned bool is not used here.
                builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateCar(null)));
                builder.AddAttribute(96, "value", "Uložiť");
                builder.CloseElement();
                builder.AddMarkupContent(97, "\n                ");
                builder.OpenElement(98, "input");
                builder.AddAttribute(99, "type", "button");
                builder.AddAttribute(100, "class", "btn btn-danger");
                builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                builder.AddAttribute(102, "value", "Zrušiť");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // This second column holds production data, service dates and the owner picker. It is
            // rendered only on the stand-alone form.
            if (!NewCar)
            {
                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "row");
                builder.AddAttribute(105, "style", "max-width:800px; min-width:500px; margin:10px; float:left;");
                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "col-md-8");

                builder.OpenElement(108, "div");
                builder.AddAttribute(109, "class", "form-group");
                builder.AddMarkupContent(110, "<label for=\"YearOfProduction\" class=\"control-label\">Rok výroby</label>\n                    ");
                builder.OpenElement(111, "input");
                builder.AddAttribute(112, "form", "YearOfProduction");
                builder.AddAttribute(113, "class", "form-control");
                builder.AddAttribute(114, "value", BindConverter.FormatValue(car.YearOfProduction));
                // The int binder converts the committed text. Text that doesn't parse as an int
                // leaves YearOfProduction unchanged, and the next render shows the old value
                // again.
                builder.AddAttribute(115, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => car.YearOfProduction = value, car.YearOfProduction));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(116, "\n                ");

                builder.OpenElement(117, "div");
                builder.AddAttribute(118, "class", "form-group");
                builder.AddMarkupContent(119, "<label for=\"EngigePowerInKW\" class=\"control-label\">Výkon motora(kW)</label>\n                    ");
                builder.OpenElement(120, "input");
                builder.AddAttribute(121, "form", "EngigePowerInKW");
                builder.AddAttribute(122, "class", "form-control");
                builder.AddAttribute(123, "value", BindConverter.FormatValue(car.EngigePowerInKW));
                builder.AddAttribute(124, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => car.EngigePowerInKW = value, car.EngigePowerInKW));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(125, "\n                ");

                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "class", "form-group");
                builder.AddMarkupContent(128, "<label for=\"EngineVolume\" class=\"control-label\">Objem motora(cm<sup>3</sup>)</label>\n                    ");
                builder.OpenElement(129, "input");
                builder.AddAttribute(130, "form", "EngineVolume");
                builder.AddAttribute(131, "class", "form-control");
                builder.AddAttribute(132, "value", BindConverter.FormatValue(car.EngineVolume));
                builder.AddAttribute(133, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => car.EngineVolume = value, car.EngineVolume));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(134, "\n                ");

                builder.OpenElement(135, "div");
                builder.AddAttribute(136, "class", "form-group");
                builder.AddMarkupContent(137, "<label for=\"LastOilChange\" class=\"control-label\">Posledná výmena oleja</label>\n                    ");
                builder.OpenElement(138, "input");
                builder.AddAttribute(139, "form", "LastOilChange");
                builder.AddAttribute(140, "class", "form-control");
                builder.AddAttribute(141, "type", "date");
                builder.AddAttribute(142, "min", "2018-01-01");
                // yyyy-MM-dd with the invariant culture is the value format an HTML date input
                // reads and writes, so the same pattern is used in both directions.
                builder.AddAttribute(143, "value", BindConverter.FormatValue(car.LastOilChange, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.AddAttribute(144, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => car.LastOilChange = value, car.LastOilChange, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(145, "\n                ");

                builder.OpenElement(146, "div");
                builder.AddAttribute(147, "class", "form-group");
                builder.AddMarkupContent(148, "<label for=\"LastSTK\" class=\"control-label\">Dátum poslednej STK</label>\n                    ");
                builder.OpenElement(149, "input");
                builder.AddAttribute(150, "form", "LastSTK");
                builder.AddAttribute(151, "class", "form-control");
                builder.AddAttribute(152, "type", "date");
                builder.AddAttribute(153, "min", "2018-01-01");
                builder.AddAttribute(154, "value", BindConverter.FormatValue(car.LastSTK, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.AddAttribute(155, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => car.LastSTK = value, car.LastSTK, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(156, "\n                ");

                builder.OpenElement(157, "div");
                builder.AddAttribute(158, "class", "form-group");
                builder.AddAttribute(159, "style", "max-width:800px; min-width:500px;");
                builder.AddMarkupContent(160, "<label for=\"CustomerID\" class=\"control-label\">Majiteľ</label>\n                    ");
                builder.OpenElement(161, "select");
                builder.AddAttribute(162, "name", "number");
                builder.AddAttribute(163, "class", "form-control selectpicker");
                // The select is bound to customerID through an int binder. Each option's value is
                // a CustomerId, so picking an option stores that ID for CreateCar's lookup.
                builder.AddAttribute(164, "value", BindConverter.FormatValue(customerID));
                builder.AddAttribute(165, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => customerID = value, customerID));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(166, "option");
                // The placeholder option has an empty value. It is the choice shown while
                // customerID still holds int.MaxValue, which matches no option.
                builder.AddAttribute(167, "value");
                builder.AddMarkupContent(168, "Vyberte zakazníka");
                builder.CloseElement();
                // Until LoadData has filled customers, only the placeholder option exists.
                if (customers != null)
                {
                    foreach (var customer in customers)
                    {
                        builder.AddContent(169, MergeCustomerInfo(customer));
                        builder.OpenElement(170, "option");
                        builder.AddAttribute(171, "value", customer.CustomerId);
                        builder.AddContent(172, MergeCustomerInfo(customer));
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                // Shown while customerID still holds the int.MaxValue "nothing chosen" value.
                if (customerID == int.MaxValue)
                {
                    builder.AddMarkupContent(173, "<div data-bn-type=\"text\" class=\"validation-message\">*Je potrebné vybrať majiteľa</div>");
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// The handler is registered before StartAsync so a broadcast arriving right after the
        /// connection opens is not missed. LoadData runs only after StartAsync has completed.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            hubConnection = new HubConnectionBuilder()
                .WithUrl(NavigationManager.ToAbsoluteUri("/CarHub"))
                .Build();

            // A broadcast starts a reload without waiting for it, then re-renders at once with the
            // current list. LoadData's own StateHasChanged shows the new list when the request
            // finishes.
            hubConnection.On("ReceiveMessage", () =>
            {
                CallLoadData();
                StateHasChanged();
            });

            await hubConnection.StartAsync();
            await LoadData();
        }
        #region SignalR
        /// <summary>
        /// Starts LoadData on the thread pool and returns immediately, so the hub handler does not
        /// wait for the HTTP request.
        /// </summary>
        private void CallLoadData()
        {
            Task.Run(async () => {
                await LoadData();
            });
        }
        protected async Task LoadData()
        {
            // Each call replaces the whole array with the current server list from GET
            // api/Customers. It does not merge into the old one.
            customers = await Http.GetFromJsonAsync<Customer[]>("api/Customers");
            StateHasChanged();

        }
        /// <summary>
        /// Builds an option label as "Surname Name, MobileNumber". If building that text throws,
        /// the fallback label drops the Name part. The render uses this text for each owner option.
        /// </summary>
        private string MergeCustomerInfo(Customer customer)
        {
            try
            {
                return $"{customer.Surname} {customer.Name}, {customer.MobileNumber}";
            }
            catch
            {
                return $"{customer.Surname}, {customer.MobileNumber}";
            }
        }
        /// <summary>
        /// True only in the Connected state. CreateCar checks it so that no hub message is sent
        /// while the connection is starting, reconnecting or closed.
        /// </summary>
        public bool IsConnected =>
           hubConnection.State == HubConnectionState.Connected;
        /// <summary>
        /// Calls the hub's SendMessage method with no arguments. CreateCar invokes it after both a
        /// save and a failed validation.
        /// </summary>
        private Task SendMessage()
        => hubConnection.SendAsync("SendMessage");
        /// <summary>
        /// Starts the connection's asynchronous disposal and returns without waiting for it to
        /// finish.
        /// </summary>
        public void Dispose()
        {
            hubConnection.DisposeAsync();
        }
        #endregion
        // Returns whether the car was stored; order entry goes on only then.
        public async Task<bool> CreateCar(Customer owner = null)
        {
            // Runs first so the plate flag reflects this attempt both for the save condition below
            // and for the messages on the next render.
            isValidEvidenceNumber = EvidenceNumberValidation(car.CarEvidenceNumber);

            Customer customerInList;

            // When NewCar is true the owner is the one the caller passes. Otherwise it
            // comes from the loaded list by the selected ID. The save button rendered by this page
            // always passes null, so in the NewCar case this path only gets an owner when another
            // caller supplies one.
            if (NewCar)
            {
                customerInList = owner;
            }
            else
            {
                // FirstOrDefault yields null when customerID still holds the int.MaxValue
                // "nothing chosen" value or an ID no longer in the list, and so does a list not
                // loaded yet. A null owner makes the save condition below fail.
                customerInList = customers?.Where(c => c.CustomerId == customerID).FirstOrDefault();
            }
            // A null VIN skips VINCheck and keeps vinLength from the previous attempt. A non-null
            // VIN is checked. For example, "ABC" has length 3, so it is cleared and the save is
            // blocked. An empty VIN passes.
            if(car.VIN != null)
            {
                VINCheck(car.VIN);
                
            }
            // All five checks must hold: the plate was accepted, an owner was found or passed in,
            // the VIN length is acceptable, and model and brand are not string.Empty. Any failure
            // falls to the else branch without a request.
            if (isValidEvidenceNumber && customerInList != null && vinLength &&
                car.ModelType != string.Empty && car.Brand != string.Empty)
            {
                // An owner whose Cars list arrived as null gets a new list so the Add below has a
                // target.
                if (customerInList.Cars == null)
                {
                    customerInList.Cars = new List<Car>();
                }
                // The car is linked both ways, in the owner's Cars list and through its
                // CustomerId. FormatInfoes runs before both requests, so the owner's PUT body and
                // the car's POST body carry the same upper-cased text.
                customerInList.Cars.Add(car);
                car.CustomerId = customerInList.CustomerId;
                FormatInfoes(car);
                // The owner is sent with PUT to api/Customers/{id}, with the new car in its Cars
                // list, and only then is the car posted to api/Cars. A failure in the first
                // request stops the second.
                await Http.PutJsonAsync($"api/Customers/{customerInList.CustomerId }", customerInList);
                await Http.PostJsonAsync("api/Cars", car);
                // After a successful save the hub message lets listening pages reload their data,
                // including this page's own owner list.
                if (IsConnected)
                {
                    await SendMessage();
                }
                if (!NewCar)
                {
                    // The stand-alone form goes to the car list and order entry goes to the order
                    // form. Both navigate before the method returns true.
                    NavigationManager.NavigateTo("carInfoes");
                }
                else
                {
                    NavigationManager.NavigateTo("orderAdd");
                }
                return true;
            }
            else
            {
                // A failed validation still sends the hub message. The stand-alone page then
                // navigates back to its own route, and order entry stays open. The messages under
                // the fields come from the flags set above.
                if (IsConnected)
                {
                    await SendMessage();
                }
                if (!NewCar)
                {
                    // Navigating to this page's own route keeps the entered values and shows the
                    // messages chosen by the flags set above.
                    NavigationManager.NavigateTo("carAdd");
                }
                return false;
            }
        }
        private void Cancel()
        {
            NavigationManager.NavigateTo("carInfoes");
        }
        /// <summary>
        /// Accepts a plate only when its first two characters are letters. "BA123" passes and "1A"
        /// fails. A one-character plate throws on evidence[1], and the catch turns that into false.
        /// char.IsLetter accepts any Unicode letter, so accented letters pass too.
        /// </summary>
        private bool EvidenceNumberValidation(string evidence)
        {
            try
            {
                if (evidence == null || evidence==string.Empty)
                {
                    return false;
                }
                if (char.IsLetter(evidence[0]) && char.IsLetter(evidence[1]))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Upper-cases the plate, VIN and engine code in place, using the current culture. Each is
        /// in its own try block, so a null field throws only inside its own block and stays null
        /// without blocking the other two.
        /// </summary>
        private void FormatInfoes(Car car)
        {
            try
            {
                car.CarEvidenceNumber = car.CarEvidenceNumber.ToUpper();
            }
            catch{ }
            try
            {
                car.VIN = car.VIN.ToUpper();
            }
            catch { }
            try
            {
                car.EngineNumber = car.EngineNumber.ToUpper();
            }
            catch{ }
        }
        /// <summary>
        /// A VIN must be exactly 17 characters. A wrong length clears car.VIN, so the input shows
        /// empty after the re-render and sets the flag that shows the length message. An empty VIN
        /// counts as none, so the next save passes without one.
        /// </summary>
        private bool VINCheck(string vin)
        {
            // A VIN of exactly 17 characters or an empty string passes. Any other length, such as
            // 16, fails.
            if (vin.Length != 17 && vin != string.Empty)
            {
                car.VIN = string.Empty;
                // The assignment both stores the flag and returns it. CreateCar ignores the return
                // value and reads vinLength directly.
                return vinLength =  false;
            }
            return vinLength =  true;
        }
        /// <summary>
        /// Both toggles only flip a flag. The button's event callback re-renders the component,
        /// which switches the label in BuildRenderTree.
        /// </summary>
        private void ChangeTransmission()
        {
            car.AutomaticTransmission = !car.AutomaticTransmission;
        }
        private void ChangeVan()
        {
            car.Van = !car.Van;
        }
    }
}
