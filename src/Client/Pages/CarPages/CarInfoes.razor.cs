/*
 * Lists cars from the API in a searchable table, with owner names joined from a separately loaded
 * customer list, expandable detail rows, edit links and a delete action. OnInitializedAsync opens
 * a SignalR connection to /CarHub and loads both arrays, and every ReceiveMessage from the hub
 * reloads them. DeleteCar sends SendMessage after a delete so other open pages can refresh. The
 * search text, the cars and customers arrays and the carMoreInfoes map are shared state read on
 * every render. BuildRenderTree filters each car through SearchingCars and adds a CarMoreInfoes
 * row only for cars that already have an entry in carMoreInfoes.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using AutoservisSystem.Shared.Models;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.SignalR.Client;
using System.Linq;
using System.Net.Mail;
using Microsoft.AspNetCore.Components.Forms;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AutoservisSystem.Client.Pages.CarPages
{
    [Route("/carInfoes")]
    public class CarInfoes : ComponentBase, IDisposable
    {
        [Inject]
        private IJSRuntime IJS { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// Overwritten from carMoreInfoes just before each detail row is built, then passed to
        /// CarMoreInfoes as its Collapsed parameter.
        /// </summary>
        private bool Collapsed = true;
        /// <summary>
        /// Maps a car id to the collapsed flag of its detail panel. An id is absent until that
        /// car's button is first clicked, and absent ids get no detail row.
        /// </summary>
        private Dictionary<int, bool> carMoreInfoes = new Dictionary<int, bool>();
        /// <summary>
        /// Both arrays stay null until LoadData finishes. Customers are requested before cars, so
        /// once cars is non-null SelectCustomer and SearchingCars can query customers.
        /// </summary>
        private Customer[] customers;
        private Car[] cars;
        private HubConnection hubConnection;
        /// <summary>
        /// Set from the input's change event, which fires when the value is committed rather than
        /// on each keystroke. Null or empty shows every car.
        /// </summary>
        private string findCar;

        /// <summary>
        /// Sequence numbers are fixed per source position rather than per row, which lets Blazor
        /// diff the rows repeated by the loop.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h2>Prehľad áut</h2>\n<hr>\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "input-group");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "form-outline");
            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "type", "search");
            builder.AddAttribute(7, "id", "form1");
            builder.AddAttribute(8, "class", "form-control");
            builder.AddAttribute(9, "placeholder", "Zadajte meno");
            // The change handler writes findCar, and the re-render that follows the event
            // reapplies SearchingCars to every row.
            builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => findCar = e.Value.ToString()));
            builder.AddAttribute(11, "value", findCar);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n<br>");

            // Until the first load completes, only the heading and search box render.
            if (cars == null)
            {
                builder.AddMarkupContent(13, "<p>Načitavanie</p>");
                return;
            }

            builder.OpenElement(14, "table");
            builder.AddAttribute(15, "class", "table");
            builder.AddMarkupContent(16, "<thead><tr><th>EČV</th>\n                <th>Majiteľ</th>\n                <th>VIN</th>\n                <th>Značka</th>\n                <th>Model</th>\n                <th></th>\n                <th></th></tr></thead>\n        ");
            builder.OpenElement(17, "tbody");
            foreach (var car in cars)
            {
                if (!SearchingCars(car))
                {
                    continue;
                }

                builder.OpenElement(18, "tr");
                builder.OpenElement(19, "td");
                builder.AddContent(20, car.CarEvidenceNumber);
                builder.CloseElement();
                builder.AddMarkupContent(21, "\n                        ");
                builder.OpenElement(22, "td");
                builder.AddContent(23, SelectCustomer(car));
                builder.CloseElement();
                builder.AddMarkupContent(24, "\n                        ");
                builder.OpenElement(25, "td");
                builder.AddContent(26, car.VIN);
                builder.CloseElement();
                builder.AddMarkupContent(27, "\n                        ");
                builder.OpenElement(28, "td");
                builder.AddContent(29, car.Brand);
                builder.CloseElement();
                builder.AddMarkupContent(30, "\n                        ");
                builder.OpenElement(31, "td");
                builder.AddContent(32, car.ModelType);
                builder.CloseElement();
                builder.AddMarkupContent(33, "\n                        ");
                builder.OpenElement(34, "td");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "col-sm-4");
                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "class", "btn btn-primary");
                // The lambda captures the loop's car, and foreach gives each iteration its own
                // variable, so each button toggles its own row.
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewMoreInfoCar(car)));
                builder.AddMarkupContent(40, "\n                                    Viac\n                                ");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(41, "\n                        ");
                builder.OpenElement(42, "td");
                builder.OpenElement(43, "a");
                builder.AddAttribute(44, "class", "btn btn-primary");
                // Edit is a plain link to the car's edit route, so it navigates without running
                // component code.
                builder.AddAttribute(45, "href", "/carEdit/" + car.CarId);
                builder.AddMarkupContent(46, "Upraviť");
                builder.CloseElement();
                builder.AddMarkupContent(47, "\n                            ");
                builder.OpenElement(48, "button");
                builder.AddAttribute(49, "class", "btn btn-danger");
                builder.AddAttribute(50, "type", "button");
                builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCar(car.CarId)));
                builder.AddMarkupContent(52, "Odstrániť");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Dictionary keys are unique, so at most one detail row follows each car row.
                foreach (var id in carMoreInfoes.Keys)
                {
                    if (id == car.CarId)
                    {
                        // Example: the first click on car 5 adds {5: false}, so the panel renders
                        // with Collapsed false and is visible. The next click flips it to true,
                        // and CarMoreInfoes adds the collapse class.
                        Collapsed = carMoreInfoes[id];
                        builder.OpenElement(53, "tr");
                        builder.OpenElement(54, "td");
                        builder.AddAttribute(55, "colspan", "7");
                        builder.OpenComponent<CarMoreInfoes>(56);
                        builder.AddAttribute(57, "Collapsed", Collapsed);
                        builder.AddAttribute(58, "Car", car);
                        builder.CloseComponent();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Reads the hub state at call time. DeleteCar checks it so SendMessage is only attempted
        /// on a connected hub.
        /// </summary>
        public bool IsConnected =>
          hubConnection.State == HubConnectionState.Connected;

        private async Task SendMessage() => await hubConnection.SendAsync("SendMessage");

        /// <summary>
        /// Registers the ReceiveMessage handler before StartAsync, then does the first load. A hub
        /// notification carries no payload and only triggers a full reload of customers and cars.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            hubConnection = new HubConnectionBuilder()
                            .WithUrl(NavigationManager.ToAbsoluteUri("/CarHub")).Build();

            hubConnection.On("ReceiveMessage", () =>
            {
                CallLoadData();
                StateHasChanged();
            });

            await hubConnection.StartAsync();
            await LoadData();
        }

        /// <summary>
        /// Starts LoadData without awaiting it, so the hub callback returns at once. LoadData calls
        /// StateHasChanged itself when the new arrays arrive.
        /// </summary>
        private void CallLoadData()
        {
            _ = Task.Run(async () =>
              {
                  await LoadData();
              });
        }
        /// <summary>
        /// Fetches customers first and cars second, replacing both arrays wholesale, then requests
        /// a re-render. The carMoreInfoes map is left as it is.
        /// </summary>
        protected async Task LoadData()
        {
            customers = await Http.GetFromJsonAsync<Customer[]>("api/Customers");
            cars = await Http.GetFromJsonAsync<Car[]>("api/Cars");
            StateHasChanged();
        }
        public void Dispose()
        {
            hubConnection.DisposeAsync();
        }
        private string SelectCustomer(Car car)
        {
            // Returns the first customer with a matching id; with no match, customer is null and
            // the owner cell stays blank.
            Customer customer = customers.Where(c => c.CustomerId == car.CustomerId).FirstOrDefault();
            // With a match, the owner text is the name and surname joined by one space.
            return customer?.Name + " " + customer?.Surname;
        }

        /// <summary>
        /// Toggles an existing car's flag or, on the first click, adds the car as false, meaning
        /// expanded. No code here removes entries, so a car keeps its detail row, shown or
        /// collapsed.
        /// </summary>
        private void ViewMoreInfoCar(Car car)
        {
            foreach (var id in carMoreInfoes.Keys)
            {
                if (id == car.CarId)
                {
                    if (carMoreInfoes[id] == true)
                    {
                        carMoreInfoes[id] = false;
                    }
                    else
                    {
                        carMoreInfoes[id] = true;
                    }

                    return;
                }
            }

            carMoreInfoes.Add(car.CarId, false);
        }

        /// <summary>
        /// Returns true on the first field that contains the search text after both sides lose
        /// diacritics. The search text is upper-cased, as are brand, model, name and surname, while
        /// evidence number, VIN and engine number are compared as stored. Example: "skoda" becomes
        /// "SKODA" and matches a brand stored as "Škoda" through "ŠKODA" and then "SKODA".
        /// </summary>
        private bool SearchingCars(Car car)
        {
            if (findCar is null)
            {
                return true;
            }
            if(findCar == string.Empty)
            {
                return true;
            }
            if (RemoveAccents(car.CarEvidenceNumber).Contains(RemoveAccents(findCar.ToUpper())))
            {
                return true;
            }
            // Each try makes a field whose RemoveAccents call throws, such as a null VIN, count as
            // no match, and the search moves on to the next field.
            try
            {
                if (RemoveAccents(car.VIN).Contains(RemoveAccents(findCar.ToUpper())))
                {
                    return true;
                }
            }
            catch { }
            try
            {
                if (RemoveAccents(car.EngineNumber).Contains(RemoveAccents(findCar.ToUpper())))
                {
                    return true;
                }
            }
            catch { }
            try
            {
                if (RemoveAccents(car.Brand.ToUpper()).Contains(RemoveAccents(findCar.ToUpper())))
                {
                    return true;
                }
            }
            catch { }
            try
            {
                if (RemoveAccents(car.ModelType.ToUpper()).Contains(RemoveAccents(findCar.ToUpper())))
                {
                    return true;
                }
            }
            catch { }

            // Unlike the fields above, the surname check below has no try; it skips a car whose
            // owner is missing from customers or has no surname.
            Customer customer = customers.Where(c => c.CustomerId == car.CustomerId).FirstOrDefault();

            // The try covers both a car whose owner is missing from customers and an owner with no
            // name.
            try
            {
                if (RemoveAccents(customer.Name.ToUpper()).Contains(RemoveAccents(findCar.ToUpper())))
                {
                    return true;
                }
            }
            catch { }


            if (customer?.Surname != null && RemoveAccents(customer.Surname.ToUpper()).Contains(RemoveAccents(findCar.ToUpper())))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decomposes the text to Unicode form D, which splits a letter such as "č" into "c" plus a
        /// combining caron, then drops every non-spacing mark. Example: "Žilina" becomes "Zilina".
        /// </summary>
        private string RemoveAccents(string text)
        {
            StringBuilder sbReturn = new StringBuilder();
            var arrayText = text.Normalize(NormalizationForm.FormD).ToCharArray();
            foreach (char letter in arrayText)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(letter) != UnicodeCategory.NonSpacingMark)
                    sbReturn.Append(letter);
            }
            return sbReturn.ToString();
        }

        protected async Task DeleteCar(int id)
        {
            // Asks through the browser's confirm dialog. On cancel, nothing is deleted or sent.
            bool confirmResult = await IJS.InvokeAsync<bool>("confirm", "Naozaj chcete odstrániť auto ?");
            if (confirmResult)
            {
                await Http.DeleteAsync("api/Cars/" + id);
                // pošle správu ostatným stránkam 
                if (IsConnected)
                {
                    await SendMessage();
                }
                // forceLoad false keeps the navigation inside the client app rather than reloading
                // the page.
                NavigationManager.NavigateTo("carInfoes", false);
            }
        }

    }
}
