/*
 * Edits one car on a Blazor page. OnInitializedAsync starts a SignalR hub connection, then
 * LoadData fetches the car and the customer list over HTTP. BuildRenderTree draws a two-column
 * form whose inputs write straight into the car fields and into the customerID selection. The
 * owner select also resolves carOwner while rendering, through SelectCarOwner and OwnerChanged;
 * UpdateCar resolves it again from customerID when saving. UpdateCar validates the form, sends the
 * customer PUT first if the owner changed and then the car PUT, and signals the hub. Each
 * ReceiveMessage from the hub reloads the data.
 */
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
using AutoservisSystem.Shared.Models;

namespace AutoservisSystem.Client.Pages.CarPages
{
    /// <summary>
    /// The id segment arrives as a string in the id parameter and is appended unchanged to both the
    /// car GET and the car PUT URLs.
    /// </summary>
    [Route("/carEdit/{id}")]
    public class CarEdit : ComponentBase, IDisposable
    {
        /// <summary>
        /// Brand and ModelType start empty so the form can render before LoadData replaces the
        /// whole object. Until then the brand and model messages show, because they test for
        /// exactly the empty string.
        /// </summary>
        private Car car = new Car() { Brand = string.Empty, ModelType = string.Empty };
        /// <summary>
        /// Created in OnInitializedAsync; IsConnected, SendMessage and Dispose all read it.
        /// </summary>
        private HubConnection hubConnection;
        /// <summary>
        /// Null until LoadData finishes. While null, the select lists no customers, the render
        /// skips owner resolution, and UpdateCar finds no owner.
        /// </summary>
        private Customer[] customers;
        /// <summary>
        /// Holds the resolved owner. It is set by SelectCarOwner during render, cleared by
        /// OwnerChanged when another customer is picked, and recomputed from customerID by
        /// UpdateCar.
        /// </summary>
        private Customer carOwner;
        [Parameter]
        public string id { get; set; }
        /// <summary>
        /// Bound to the owner select. int.MaxValue marks an unset value and 0 marks an owner not
        /// found. While carOwner is null, either value lets the render call SelectCarOwner.
        /// </summary>
        private int customerID = int.MaxValue;
        /// <summary>
        /// Only UpdateCar sets this, so the evidence number messages appear only after a save
        /// attempt. It starts true to hide them.
        /// </summary>
        private bool isValidEvidenceNumber = true;
        /// <summary>
        /// Written by VINCheck; it starts true so no VIN message shows before the first save.
        /// </summary>
        private bool vinLength = true;
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private HttpClient Http { get; set; }

        /// <summary>
        /// Every integer is a sequence number that the renderer uses to match frames between
        /// renders. Each number stays tied to its source position even when a branch skips it, and
        /// each OpenElement is paired with a CloseElement in nesting order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h2>Úprava auta</h2>\n<hr>\n");
            builder.OpenElement(1, "form");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.AddAttribute(4, "style", "max-width:500px; min-width:500px; float:left; margin:10px;");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col-md-8");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "form-group");
            builder.AddMarkupContent(9, "<label for=\"CarEvidenceNumber\" class=\"control-label\">*Evidenčné číslo vozidla</label>\n                ");
            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "form", "CarEvidenceNumber");
            builder.AddAttribute(12, "class", "form-control");
            // The value and onchange pair form a two-way binding: the binder writes the typed text
            // into car on change, and SetUpdatesAttributeName tells the renderer that the browser
            // updates value itself.
            builder.AddAttribute(13, "value", BindConverter.FormatValue(car.CarEvidenceNumber));
            builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, value => car.CarEvidenceNumber = value, car.CarEvidenceNumber));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // Two messages share this flag. Null or empty input gets the required-field text; any
            // other text that failed EvidenceNumberValidation gets the format text.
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

            builder.AddMarkupContent(17, "\n            ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "form-group");
            builder.AddMarkupContent(20, "<label for=\"VIN\" class=\"control-label\">Vin číslo</label>\n                ");
            builder.OpenElement(21, "input");
            builder.AddAttribute(22, "form", "VIN");
            builder.AddAttribute(23, "class", "form-control");
            builder.AddAttribute(24, "value", BindConverter.FormatValue(car.VIN));
            builder.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder(this, value => car.VIN = value, car.VIN));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // Shown after VINCheck rejected the length; by then VINCheck has already emptied the
            // field.
            if (!vinLength)
            {
                builder.AddMarkupContent(26, "<div data-bn-type=\"text\" class=\"validation-message\">*Nespávna dĺžka VIN</div>");
            }
            builder.CloseElement();

            builder.AddMarkupContent(27, "\n            ");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "form-group");
            builder.AddMarkupContent(30, "<label for=\"EngineNumber\" class=\"control-label\">Kód motora</label>\n                ");
            builder.OpenElement(31, "input");
            builder.AddAttribute(32, "form", "EngineNumber");
            builder.AddAttribute(33, "class", "form-control");
            builder.AddAttribute(34, "value", BindConverter.FormatValue(car.EngineNumber));
            builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, value => car.EngineNumber = value, car.EngineNumber));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(36, "\n            ");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "form-group");
            builder.AddMarkupContent(39, "<label for=\"Brand\" class=\"control-label\">Značka auta</label>\n                ");
            builder.OpenElement(40, "input");
            builder.AddAttribute(41, "form", "Brand");
            builder.AddAttribute(42, "class", "form-control");
            builder.AddAttribute(43, "value", BindConverter.FormatValue(car.Brand));
            builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, value => car.Brand = value, car.Brand));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // The comparison is exact, so a null brand shows no message.
            if (car.Brand == string.Empty)
            {
                builder.AddMarkupContent(45, "<div data-bn-type=\"text\" class=\"validation-message\">*Je potrebné vybrať značku auta</div>");
            }
            builder.CloseElement();

            builder.AddMarkupContent(46, "\n            ");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "form-group");
            builder.AddMarkupContent(49, "<label for=\"ModelType\" class=\"control-label\">Model auta</label>\n                ");
            builder.OpenElement(50, "input");
            builder.AddAttribute(51, "form", "ModelType");
            builder.AddAttribute(52, "class", "form-control");
            builder.AddAttribute(53, "value", BindConverter.FormatValue(car.ModelType));
            builder.AddAttribute(54, "onchange", EventCallback.Factory.CreateBinder(this, value => car.ModelType = value, car.ModelType));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            if (car.ModelType == string.Empty)
            {
                builder.AddMarkupContent(55, "<div data-bn-type=\"text\" class=\"validation-message\">*Je potrebné vybrať model auta</div>");
            }
            builder.CloseElement();

            builder.AddMarkupContent(56, "\n            ");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "row");
            builder.AddAttribute(59, "style", "margin: 1px;");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "form-group");
            // The label shows the current transmission. Both branches bind ChangeTransmission, so
            // a click flips the flag and the re-render after the event swaps the label.
            if (car.AutomaticTransmission)
            {
                builder.OpenElement(62, "input");
                builder.AddAttribute(63, "type", "button");
                builder.AddAttribute(64, "class", "btn btn-primary");
                builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeTransmission));
                builder.AddAttribute(66, "value", "Automatická prevodovka");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(67, "input");
                builder.AddAttribute(68, "type", "button");
                builder.AddAttribute(69, "class", "btn btn-primary");
                builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeTransmission));
                builder.AddAttribute(71, "value", "Manuálna prevodovka");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(72, "\n            ");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "row");
            builder.AddAttribute(75, "style", "margin: 1px;");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "form-group");
            // Works the same way as the transmission button, but through ChangeVan and car.Van.
            if (car.Van)
            {
                builder.OpenElement(78, "input");
                builder.AddAttribute(79, "type", "button");
                builder.AddAttribute(80, "class", "btn btn-primary");
                builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeVan));
                builder.AddAttribute(82, "value", "Dodávka");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(83, "input");
                builder.AddAttribute(84, "type", "button");
                builder.AddAttribute(85, "class", "btn btn-primary");
                builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeVan));
                builder.AddAttribute(87, "value", "Osobné auto");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(88, "\n            ");
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "row");
            builder.AddAttribute(91, "style", "margin: 1px;");
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "form-group");
            builder.OpenElement(94, "input");
            builder.AddAttribute(95, "type", "button");
            builder.AddAttribute(96, "class", "btn btn-success");
            // Saving goes through UpdateCar, which may instead stay on this page if validation
            // fails.
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateCar));
            builder.AddAttribute(98, "value", "Uložiť");
            builder.CloseElement();
            builder.AddMarkupContent(99, "\n                    ");
            builder.OpenElement(100, "input");
            builder.AddAttribute(101, "type", "button");
            builder.AddAttribute(102, "class", "btn btn-danger");
            // Cancel sends no request, so edits held only in car are discarded.
            builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(104, "value", "Zrušiť");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(105, "\n    ");
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "row");
            builder.AddAttribute(108, "style", "max-width:800px; min-width:500px; margin:10px; float:left;");
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "col-md-8");

            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "form-group");
            builder.AddMarkupContent(113, "<label for=\"YearOfProduction\" class=\"control-label\">Rok výroby</label>\n                ");
            builder.OpenElement(114, "input");
            builder.AddAttribute(115, "form", "YearOfProduction");
            builder.AddAttribute(116, "class", "form-control");
            // UpdateCar does not check year, power or volume; whatever the binder stored is sent
            // as is.
            builder.AddAttribute(117, "value", BindConverter.FormatValue(car.YearOfProduction));
            builder.AddAttribute(118, "onchange", EventCallback.Factory.CreateBinder(this, value => car.YearOfProduction = value, car.YearOfProduction));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(119, "\n            ");
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "form-group");
            builder.AddMarkupContent(122, "<label for=\"EngigePowerInKW\" class=\"control-label\">Výkon motora(kW)</label>\n                ");
            builder.OpenElement(123, "input");
            builder.AddAttribute(124, "form", "EngigePowerInKW");
            builder.AddAttribute(125, "class", "form-control");
            builder.AddAttribute(126, "value", BindConverter.FormatValue(car.EngigePowerInKW));
            builder.AddAttribute(127, "onchange", EventCallback.Factory.CreateBinder(this, value => car.EngigePowerInKW = value, car.EngigePowerInKW));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(128, "\n            ");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "form-group");
            builder.AddMarkupContent(131, "<label for=\"EngineVolume\" class=\"control-label\">Objem motora(cm<sup>3</sup>)</label>\n                ");
            builder.OpenElement(132, "input");
            builder.AddAttribute(133, "form", "EngineVolume");
            builder.AddAttribute(134, "class", "form-control");
            builder.AddAttribute(135, "value", BindConverter.FormatValue(car.EngineVolume));
            builder.AddAttribute(136, "onchange", EventCallback.Factory.CreateBinder(this, value => car.EngineVolume = value, car.EngineVolume));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(137, "\n            ");
            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "form-group");
            builder.AddMarkupContent(140, "<label for=\"LastOilChange\" class=\"control-label\">Posledná výmena oleja</label>\n                ");
            builder.OpenElement(141, "input");
            builder.AddAttribute(142, "form", "LastOilChange");
            builder.AddAttribute(143, "class", "form-control");
            // The yyyy-MM-dd invariant format is the value format of an HTML date input, so the
            // binder can parse the browser's value back. The min attribute only limits the browser
            // picker and is not checked on save.
            builder.AddAttribute(144, "type", "date");
            builder.AddAttribute(145, "min", "2018-01-01");
            builder.AddAttribute(146, "value", BindConverter.FormatValue(car.LastOilChange, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(147, "onchange", EventCallback.Factory.CreateBinder(this, value => car.LastOilChange = value, car.LastOilChange, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(148, "\n            ");
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "form-group");
            builder.AddMarkupContent(151, "<label for=\"LastSTK\" class=\"control-label\">Dátum poslednej STK</label>\n                ");
            builder.OpenElement(152, "input");
            builder.AddAttribute(153, "form", "LastSTK");
            builder.AddAttribute(154, "class", "form-control");
            builder.AddAttribute(155, "type", "date");
            builder.AddAttribute(156, "min", "2018-01-01");
            builder.AddAttribute(157, "value", BindConverter.FormatValue(car.LastSTK, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(158, "onchange", EventCallback.Factory.CreateBinder(this, value => car.LastSTK = value, car.LastSTK, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(159, "\n            ");
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "form-group");
            builder.AddAttribute(162, "style", "max-width:800px; min-width:500px;");
            builder.AddMarkupContent(163, "<label for=\"CustomerID\" class=\"control-label\">Majiteľ</label>\n                ");
            // The binder converts the chosen option's value to int for customerID.
            builder.OpenElement(164, "select");
            builder.AddAttribute(165, "name", "number");
            builder.AddAttribute(166, "class", "form-control selectpicker");
            builder.AddAttribute(167, "value", BindConverter.FormatValue(customerID));
            builder.AddAttribute(168, "onchange", EventCallback.Factory.CreateBinder(this, value => customerID = value, customerID));
            builder.SetUpdatesAttributeName("value");
            if (carOwner != null)
            {
                // The current owner stays as the first option while the selection still equals its
                // id or is 0.
                if (customerID == carOwner.CustomerId || customerID == 0)
                {
                    builder.OpenElement(169, "option");
                    builder.AddAttribute(170, "value");
                    builder.AddContent(171, MergeCustomerInfo(carOwner));
                    builder.CloseElement();
                }
                else
                {
                    // A different customer was chosen. OwnerChanged clears carOwner during this
                    // render, so the placeholder replaces the old owner. Because customerID is now
                    // neither 0 nor int.MaxValue, the block below does not restore the old owner,
                    // and UpdateCar later resolves the new one from customerID.
                    OwnerChanged();
                    builder.OpenElement(172, "option");
                    builder.AddAttribute(173, "value");
                    builder.AddMarkupContent(174, "Vyberte zákazníka");
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(175, "option");
                builder.AddAttribute(176, "value");
                builder.AddMarkupContent(177, "Vyberte zákazníka");
                builder.CloseElement();
            }
            if (customers != null)
            {
                if (carOwner == null)
                {
                    // Example: after loading, car.CustomerId is 5 and customer 5 is in the list.
                    // SelectCarOwner sets carOwner to that customer and customerID to 5, so a
                    // later render takes the owner branch above.
                    if (customerID == 0 || customerID == int.MaxValue)
                    {
                        SelectCarOwner();
                    }
                }
                // Each option's value is the customer id, so the current owner is also listed
                // here, after the first option.
                foreach (Customer customer in customers)
                {
                    builder.OpenElement(178, "option");
                    builder.AddAttribute(179, "value", customer.CustomerId);
                    builder.AddContent(180, MergeCustomerInfo(customer));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            // A 0 comes from SelectCarOwner when car.CustomerId matches no loaded customer.
            if (customerID == 0)
            {
                builder.AddMarkupContent(181, "<div data-bn-type=\"text\" class=\"validation-message\">Je potrebné vybrať majiteľa</div>");
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// customerID is copied from the placeholder car before LoadData runs. The stored owner is
        /// picked up later by SelectCarOwner during render.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            customerID = car.CustomerId;
            hubConnection = new HubConnectionBuilder()
           .WithUrl(NavigationManager.ToAbsoluteUri("/CarHub"))
           .Build();

            // The handler is registered before StartAsync so it is ready once the connection is
            // up. CallLoadData does not wait, so this StateHasChanged redraws the current data,
            // and LoadData redraws again after its fetches.
            hubConnection.On("ReceiveMessage", () =>
            {
                CallLoadData();
                StateHasChanged();
            });

            await hubConnection.StartAsync();
            // Data loads only after the hub starts; if StartAsync throws, LoadData never runs.
            await LoadData();
        }
        /// <summary>
        /// Lets the synchronous hub handler start a reload without awaiting it. Exceptions from
        /// LoadData stay inside the discarded task.
        /// </summary>
        private void CallLoadData()
        {
            Task.Run(async () =>
            {
                await LoadData();
            });
        }
        /// <summary>
        /// Replaces car with a new object from the server, which drops unsaved edits, then fetches
        /// all customers. The two requests run one after the other.
        /// </summary>
        protected async Task LoadData()
        {
            car = await Http.GetJsonAsync<Car>("api/Cars/" + id);
            customers = await Http.GetFromJsonAsync<Customer[]>("api/Customers");
            StateHasChanged();
        }
        /// <summary>
        /// Formats a customer as surname, name, comma, phone; for example, Surname "A", Name "B"
        /// and MobileNumber "123" give "A B, 123". The catch falls back to the form without the
        /// name.
        /// </summary>
        private string MergeCustomerInfo(Customer customer)
        {
            try
            {
                return customer.Surname + " " + customer.Name + ", " + customer.MobileNumber;
            }
            catch
            {
                return customer.Surname + ", " + customer.MobileNumber;
            }
        }
        /// <summary>
        /// Checked before SendMessage so nothing is sent over a connection that is not open.
        /// </summary>
        public bool IsConnected =>
        hubConnection.State == HubConnectionState.Connected;
        /// <summary>
        /// Invokes the hub's SendMessage method with no arguments after each save attempt.
        /// </summary>
        private Task SendMessage() =>
            hubConnection.SendAsync("SendMessage");
        /// <summary>
        /// Runs when the component is removed. It starts disposing the hub connection so that
        /// ReceiveMessage no longer triggers reloads.
        /// </summary>
        public void Dispose()
        {
            hubConnection.DisposeAsync();
        }
        /// <summary>
        /// Saves only if five conditions all hold: the evidence number is valid, an owner is found,
        /// the VIN length is accepted, and brand and model are not empty. For example, evidence
        /// "BA123", a loaded owner, an empty VIN, and a filled brand and model all pass.
        /// </summary>
        public async Task UpdateCar()
        {
            isValidEvidenceNumber = EvidenceNumberValidation(car.CarEvidenceNumber);

            // The owner is resolved from the current selection. It is null when the selection
            // matches no loaded customer, for example 0 or the sentinel, or the customers have not
            // loaded yet, and that blocks the save.
            carOwner = customers?.Where(c => c.CustomerId == customerID).FirstOrDefault();
            // A null or empty VIN passes. Only a VIN that is filled in must have exactly 17
            // characters.
            if (car.VIN != null)
            {
                VINCheck(car.VIN);
            }
            if (isValidEvidenceNumber && carOwner != null && vinLength && car.Brand != string.Empty && car.ModelType != string.Empty)
            {
                // A customer can arrive with Cars null, so a list is created before Add.
                if(carOwner.Cars == null)
                {
                    carOwner.Cars = new List<Car>();
                }
                // The car is appended on every successful save, but the owner's list is sent only
                // in the customer PUT, which runs only when the owner changed.
                carOwner.Cars.Add(car);
                // Uppercasing runs before both PUTs, so the car sent to api/Cars carries the
                // uppercased values.
                FormatInfoes(car);
                // A changed owner triggers the customer PUT first, with car.CustomerId already
                // updated to the new owner.
                if (car.CustomerId != carOwner.CustomerId)
                {
                    car.CustomerId = carOwner.CustomerId;
                    await Http.PutJsonAsync("api/Customers/" + carOwner.CustomerId, carOwner);
                }

                // The URL uses the route id, not any id stored inside car.
                await Http.PutJsonAsync("api/Cars/" + id, car);
                if (IsConnected)
                {
                    await SendMessage();
                }

                NavigationManager.NavigateTo("carInfoes");
            }
            else
            {
                // A failed save still signals the hub and navigates to this page's own route.
                // isValidEvidenceNumber and vinLength now hold the results that the messages read.
                if (IsConnected)
                {
                    await SendMessage();
                }
                NavigationManager.NavigateTo("carEdit/" + id);
            }
        }
        private void Cancel()
        {
            NavigationManager.NavigateTo("carInfoes");
        }
        /// <summary>
        /// Accepts text of at least two characters whose first two characters are letters. For
        /// example, "BA123" passes, while "B", "1BA" and "" fail.
        /// </summary>
        private bool EvidenceNumberValidation(string evidence)
        {
            if (evidence == null || evidence == string.Empty)
            {
                return false;
            }
            if (evidence.Length < 2)
            {
                return false;
            }
            // Only the first two characters are checked. char.IsLetter accepts either case and any
            // alphabet, so "ba1" passes and is uppercased later by FormatInfoes.
            if (char.IsLetter(evidence[0]) && char.IsLetter(evidence[1]))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each field is uppercased with the current culture in its own try block, so a null field
        /// throws, is skipped, and leaves the other fields unaffected.
        /// </summary>
        private void FormatInfoes(Car car)
        {
            try { car.CarEvidenceNumber = car.CarEvidenceNumber.ToUpper(); } catch { }
            try { car.VIN = car.VIN.ToUpper(); } catch { }
            try { car.EngineNumber = car.EngineNumber.ToUpper(); } catch { }
        }
        /// <summary>
        /// Besides returning the result, this stores it in vinLength for the render. On a wrong
        /// length it also empties the VIN field, so the user types it again or saves without one.
        /// For example, 16 or 18 characters both fail.
        /// </summary>
        private bool VINCheck(string vin)
        {
            // An empty string passes as well, consistent with UpdateCar skipping a null VIN.
            if (vin.Length != 17 && vin != string.Empty)
            {
                car.VIN = string.Empty;
                return vinLength = false;
            }
            return vinLength = true;
        }
        /// <summary>
        /// Takes the owner from the loaded car's CustomerId and copies that id into the select
        /// binding; an owner missing from the list leaves 0, so the owner must be chosen.
        /// </summary>
        private Customer SelectCarOwner()
        {
            // customers must be non-null here; the render calls this only inside its customers !=
            // null check.
            carOwner = customers.Where(c => c.CustomerId == car.CustomerId).FirstOrDefault();
            customerID = carOwner?.CustomerId ?? 0;
            return carOwner;
        }
        /// <summary>
        /// Called from the render when the selection moves away from the owner. It clears only
        /// carOwner and keeps customerID as the user set it.
        /// </summary>
        private void OwnerChanged()
        {
            carOwner = null;
        }
        /// <summary>
        /// Flips the flag; the button label changes on the re-render after the click.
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
