/*
 * Renders the car pages as components against a running server and checks the outcome by reading
 * cars and customers back over HTTP. Each test first stores the owner and car it needs through the
 * API and uses its own plates and surnames, so it can find its rows among data left by other
 * tests. The tests check upper-casing of identifiers, validation that stores nothing, accent-free
 * search, toggling the details panel, moving a car to another owner, and deletion.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoservisSystem.Client.Pages.CarPages;
using AutoservisSystem.Shared.Models;
using Bunit;
using Xunit;

namespace AutoservisSystem.Tests
{
    public class CarTests : PageTest
    {
        public CarTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Creates the owner through the API so the car tests need no customer page.
        /// </summary>
        private Task<Customer> StoreOwner(string surname)
            => Post("api/Customers", new Customer { Name = "Majiteľ", Surname = surname, MobileNumber = "0905 111 111" });

        /// <summary>
        /// Brand and model have defaults, so callers that care only about owner and plate can leave
        /// them out.
        /// </summary>
        private Task<Car> StoreCar(int ownerId, string plate, string brand = "Škoda", string model = "Octavia")
            => Post("api/Cars", new Car { CustomerId = ownerId, CarEvidenceNumber = plate, Brand = brand, ModelType = model });

        /// <summary>
        /// Waits for the owner's option to render before selecting it, because selecting earlier
        /// would find no option. It then fills brand and model, so each test sets only the fields
        /// it checks.
        /// </summary>
        private async Task<IRenderedComponent<CarAdd>> RenderCarAdd(int ownerId)
        {
            var page = Render<CarAdd>();
            page.WaitForElement($"option[value='{ownerId}']");
            await Change(page, "select", ownerId.ToString());
            await Change(page, "input[form=Brand]", "Škoda");
            await Change(page, "input[form=ModelType]", "Octavia");
            return page;
        }

        [Fact]
        public async Task AddingACarStoresItOnceUnderItsOwnerInCapitals()
        {
            var owner = await StoreOwner("Autový");
            var page = await RenderCarAdd(owner.CustomerId);
            // Plate, VIN and engine number are typed in lower case so the assertions can check
            // that they are stored in capitals.
            await Change(page, "input[form=CarEvidenceNumber]", "ba123cd");
            await Change(page, "input[form=VIN]", "tmbjf7ne5e0123456");
            await Change(page, "input[form=EngineNumber]", "cayc");
            // The assertion below expects these two clicks to leave both Van and
            // AutomaticTransmission true.
            await Click(page, "Osobné auto");
            await Click(page, "Manuálna prevodovka");
            await Change(page, "input[form=YearOfProduction]", "2015");
            await Change(page, "input[form=EngigePowerInKW]", "77");
            await Change(page, "input[form=EngineVolume]", "1598");
            await Change(page, "input[form=LastSTK]", "2025-03-10");
            await Click(page, "Uložiť");

            // Waits for the page to move to carInfoes before reading the owner's cars back.
            WaitForNavigation("carInfoes");
            var cars = (await Get<Customer>("api/Customers/" + owner.CustomerId)).Cars;
            // Single fails both when the car was not stored and when it was stored twice.
            var car = Assert.Single(cars);
            // Only the identifiers are upper-cased: ba123cd is stored as BA123CD, and the VIN and
            // engine number change the same way. Brand and model keep the case they were typed in.
            Assert.Equal(("BA123CD", "TMBJF7NE5E0123456", "CAYC", "Škoda", "Octavia"),
                (car.CarEvidenceNumber, car.VIN, car.EngineNumber, car.Brand, car.ModelType));
            Assert.Equal((true, true, 2015, 77, 1598, new DateTime(2025, 3, 10)),
                (car.Van, car.AutomaticTransmission, car.YearOfProduction, car.EngigePowerInKW, car.EngineVolume, car.LastSTK));
        }

        /// <summary>
        /// The cases are two malformed plates, an empty plate that must show the required-field
        /// message, and a valid plate with a 16-character VIN, one short of the 17 characters the
        /// first test stores.
        /// </summary>
        [Theory]
        [InlineData("1A23", null, "Zadajte správne EČV")]
        [InlineData("B", null, "Zadajte správne EČV")]
        [InlineData("", null, "Toto pole je potrebné vyplniť")]
        [InlineData("KE456AB", "TMBJF7NE5E012345", "*Nespávna dĺžka VIN")]
        public async Task AWrongPlateOrVinShowsItsMessageAndStoresNothing(string plate, string vin, string message)
        {
            var owner = await StoreOwner("Chybný");
            var page = await RenderCarAdd(owner.CustomerId);
            await Change(page, "input[form=CarEvidenceNumber]", plate);
            // A null vin leaves the VIN field untouched.
            if (vin != null)
            {
                await Change(page, "input[form=VIN]", vin);
            }
            await Click(page, "Uložiť");

            // The expected message only has to be one of the validation messages shown.
            Assert.Contains(message, page.FindAll(".validation-message").Select(m => m.TextContent));
            // Each case stores its own owner, so this checks that this case stored no car, not
            // what other cases stored.
            Assert.DoesNotContain(await Get<Car[]>("api/Cars"), c => c.CustomerId == owner.CustomerId);
        }

        [Fact]
        public async Task WithNoOwnerChosenNothingIsStoredEvenBeforeTheListLoads()
        {
            // Counts all cars, because no owner is chosen here and there is no id to filter by.
            var before = (await Get<Car[]>("api/Cars")).Length;
            await StoreOwner("Nevybraný");
            var page = Render<CarAdd>();
            // This save is clicked right after the render, before the owner list has shown.
            await Click(page, "Uložiť");
            // A second option can only appear once the owners are listed, since the owner stored
            // above is among them.
            page.WaitForElement("select option:nth-child(2)");
            await Change(page, "input[form=CarEvidenceNumber]", "NR999XY");
            await Change(page, "input[form=Brand]", "Kia");
            await Change(page, "input[form=ModelType]", "Ceed");
            await Click(page, "Uložiť");

            Assert.Contains("*Je potrebné vybrať majiteľa", page.Find(".validation-message").TextContent);
            // An unchanged count shows that neither save stored a car.
            Assert.Equal(before, (await Get<Car[]>("api/Cars")).Length);
        }

        [Fact]
        public async Task TheListSearchesCarsAndOwnersIgnoringAccentsAndShowsDetails()
        {
            var owner = await Post("api/Customers", new Customer { Name = "Žofia", Surname = "Ďurčová", MobileNumber = "0905 111 112" });
            await Post("api/Cars", new Car
            {
                CustomerId = owner.CustomerId, CarEvidenceNumber = "TT321ZZ", VIN = "WVWZZZ1JZXW000001", Brand = "Citroën",
                ModelType = "Berlingo", EngineNumber = "DV6", YearOfProduction = 2012
            });
            var page = Render<CarInfoes>();
            page.WaitForElement("table");

            // Each term is lower case without accents: citroen must find Citroën, and the owner's
            // plain name and surname must find the accented originals. Between them the terms hit
            // plate, VIN, engine number, brand, model and owner.
            foreach (var term in new[] { "tt321", "wvwzzz1", "dv6", "citroen", "berlingo", "zofia", "durcova" })
            {
                await Change(page, "#form1", term);
                // Exactly one row must remain, so each term must match only this car among all
                // stored cars.
                Assert.Equal(new[] { "TT321ZZ" }, page.FindAll("tbody tr td:first-child").Select(td => td.TextContent));
            }
            // The owner column shows name and surname joined by a space.
            Assert.Contains("Žofia Ďurčová", page.Find("tbody").TextContent);

            // The first click on Viac removes the collapse class and shows the year of production.
            // The second click adds the class back.
            await Click(page, "Viac");
            Assert.DoesNotContain("collapse", page.Find("div.panel").ClassName);
            Assert.Contains("2012", page.Find("div.panel").TextContent);
            await Click(page, "Viac");
            Assert.Contains("collapse", page.Find("div.panel").ClassName);
        }

        [Fact]
        public async Task EditingACarOpensWithItsOwnerAndCanMoveItToAnother()
        {
            var owner = await StoreOwner("Pôvodný");
            var buyer = await StoreOwner("Nový");
            var car = await StoreCar(owner.CustomerId, "ZA100AA");
            // The id parameter is passed as a string, the way a route value would arrive.
            var page = Render<CarEdit>(p => p.Add(c => c.id, car.CarId.ToString()));
            // WaitForAssertion retries until the loaded car has put its owner's id into the
            // select.
            page.WaitForAssertion(() => Assert.Equal(owner.CustomerId.ToString(), page.Find("select").GetAttribute("value")));
            Assert.Equal("ZA100AA", page.Find("input[form=CarEvidenceNumber]").GetAttribute("value"));

            // The new plate is typed in lower case, so the edit must upper-case it too.
            await Change(page, "input[form=CarEvidenceNumber]", "za200bb");
            await Change(page, "select", buyer.CustomerId.ToString());
            await Click(page, "Uložiť");

            WaitForNavigation("carInfoes");
            var edited = await Get<Car>("api/Cars/" + car.CarId);
            Assert.Equal(("ZA200BB", buyer.CustomerId), (edited.CarEvidenceNumber, edited.CustomerId));
            // The move must show on both customers: the buyer now has one car and the first owner
            // has none.
            Assert.Single((await Get<Customer>("api/Customers/" + buyer.CustomerId)).Cars);
            Assert.Empty((await Get<Customer>("api/Customers/" + owner.CustomerId)).Cars);
        }

        [Fact]
        public async Task EditingWithAWrongPlateKeepsTheStoredCar()
        {
            var owner = await StoreOwner("Opatrný");
            var car = await StoreCar(owner.CustomerId, "LV300CC");
            var page = Render<CarEdit>(p => p.Add(c => c.id, car.CarId.ToString()));
            page.WaitForAssertion(() => Assert.Equal(owner.CustomerId.ToString(), page.Find("select").GetAttribute("value")));

            // A plate that starts with digits is refused on edit as well.
            await Change(page, "input[form=CarEvidenceNumber]", "12ABC");
            await Click(page, "Uložiť");

            Assert.Contains("Zadajte správne EČV", page.Find(".validation-message").TextContent);
            // The stored plate keeps its old value after the refused save.
            Assert.Equal("LV300CC", (await Get<Car>("api/Cars/" + car.CarId)).CarEvidenceNumber);
        }

        [Fact]
        public async Task DeletingACarAfterTheConfirm()
        {
            var owner = await StoreOwner("Predávajúci");
            var car = await StoreCar(owner.CustomerId, "PD400DD");
            var page = Render<CarInfoes>();
            page.WaitForElement("table");
            // Filtering to this plate leaves this car's row as the one the delete click acts on.
            await Change(page, "#form1", "PD400DD");

            await Click(page, "Odstrániť");

            Assert.DoesNotContain(await Get<Car[]>("api/Cars"), c => c.CarId == car.CarId);
        }
    }
}
