/*
 * Drives the order pages (add, edit, list and print) and the dashboard through bUnit against the
 * live server. Each test checks through the API what a user action stored or refused. The records
 * come from PageTest's helpers, and local helpers add part lines, fill in tasks and kilometres on
 * OrderAdd, and fetch a customer's single order. Tests share one server database, so each uses its
 * own surname and plate and finds records by id or by the newest entry. Selectors such as "select"
 * with an index rely on the pages' element order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AutoservisSystem.Client.Pages.DashBoardPages;
using AutoservisSystem.Client.Pages.OrderPages;
using AutoservisSystem.Shared.Models;
using Bunit;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace AutoservisSystem.Tests
{
    public class OrderTests : PageTest
    {
        public OrderTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Posts a new part with one OrdersPart line linking it to the order. It then returns the
        /// last part the API lists, taking that to be the one just posted.
        /// </summary>
        private async Task<Part> StorePartLine(Order order, string name, double price, int pieces)
        {
            await Post("api/Parts", new Part { Name = name, PartNumber = 4711, Price = price, Brand = "Bosch", Supplier = "AD",
                OrdersParts = new() { new OrdersPart { OrderId = order.OrderId, Pieces = pieces } } });
            return (await Get<Part[]>("api/Parts")).Last();
        }

        private async Task<IRenderedComponent<OrderAdd>> RenderOrderAdd()
        {
            var page = Render<OrderAdd>();
            // Waiting for a second option means the owner list has loaded at least one entry
            // beyond the first option, so selecting an owner by id can succeed.
            page.WaitForElement("select option:nth-child(2)");
            return page;
        }

        /// <summary>
        /// Types into the last description input and adds it as a task. It then types leftInField
        /// into the new last input without adding it, so a value still in the field when saving is
        /// exercised. The first add test expects both values among the stored tasks.
        /// </summary>
        private static async Task AddTasksAndKilometres(IRenderedComponent<OrderAdd> page, string kilometres, string added, string leftInField)
        {
            await Change(page, "input[form=Description]", added, -1);
            await Click(page, "Pridať úlohu");
            await Change(page, "input[form=Description]", leftInField, -1);
            await Change(page, "input[form=Kilometres]", kilometres);
        }

        /// <summary>
        /// Assert.Single fails if the customer has no orders or more than one.
        /// </summary>
        private async Task<Order> OnlyOrderOf(int customerId)
            => Assert.Single((await Get<Customer>("api/Customers/" + customerId)).Orders);

        [Fact]
        public async Task ANewOrderForAnExistingCustomerAndCar()
        {
            var (owner, car) = await StoreOwnerWithCar("Objednávajúci", "BB100AA");
            var page = await RenderOrderAdd();
            // The first select chooses the owner and the second, at index 1, the owner's car.
            await Change(page, "select", owner.CustomerId.ToString());
            await Change(page, "select", car.CarId.ToString(), 1);
            await AddTasksAndKilometres(page, "120000", "Výmena oleja", "Technická prehliadka");
            await Click(page, "Uložiť");

            WaitForNavigation("orderInfoes");
            var order = await OnlyOrderOf(owner.CustomerId);
            // The employee, received date and Done state are not entered by the test. The page is
            // expected to store employee 1, today and not done.
            Assert.Equal(("BB100AA", 1, DateTime.Today, 120000, false), (order.CarEvidenceNumber, order.EmployeeId, order.ReceivedDate, order.Kilometres, order.Done));
            // Only the first two descriptions are typed. The six further ones are expected after
            // them, in this order.
            Assert.Equal(new[] { "Výmena oleja", "Technická prehliadka", "Vymeniť olej a filtre", "Pozrieť brzdovú a chladiacu kvapalinu",
                "Pozrieť podvozok", "Dofúkať kolesá", "Skontrolovať remene", "Dofúkať rezervu" }, order.Tasks.Select(t => t.Description));
        }

        [Fact]
        public async Task ANewOrderForAnExistingCustomerWithANewCar()
        {
            var (owner, _) = await StoreOwnerWithCar("Dokupujúci", "BB200AA");
            var page = await RenderOrderAdd();
            await Change(page, "select", owner.CustomerId.ToString());
            await Click(page, "Nové auto");
            // The plate is typed in lower case, and the assertions below expect it stored in upper
            // case as BB201AB.
            await Change(page, "input[form=CarEvidenceNumber]", "bb201ab");
            await Change(page, "input[form=Brand]", "Seat");
            await Change(page, "input[form=ModelType]", "Leon");
            await AddTasksAndKilometres(page, "15000", "Pneuservis", "Geometria");
            await Click(page, "Uložiť");

            WaitForNavigation("orderInfoes");
            var stored = await Get<Customer>("api/Customers/" + owner.CustomerId);
            // The owner now has two cars, the stored one and the new one, and the order uses the
            // new one.
            Assert.Equal(new[] { "BB200AA", "BB201AB" }, stored.Cars.Select(c => c.CarEvidenceNumber));
            var order = Assert.Single(stored.Orders);
            Assert.Equal("BB201AB", order.CarEvidenceNumber);
            Assert.Equal(new[] { "Pneuservis", "Geometria" }, order.Tasks.Select(t => t.Description));
        }

        [Fact]
        public async Task ANewOrderForANewCustomerWithANewCar()
        {
            var page = await RenderOrderAdd();
            await Click(page, "Nový zákazník");
            // The surname is typed in lower case, and the stored form is expected as "Nováčik".
            await Change(page, "input[form=Surname]", "nováčik");
            await Change(page, "input[form=MobileNumber]", "0915 444 555");
            await Change(page, "input[form=CarEvidenceNumber]", "bb300ac");
            await Change(page, "input[form=Brand]", "Renault");
            await Change(page, "input[form=ModelType]", "Clio");
            // An empty leftInField leaves just the one added task.
            await AddTasksAndKilometres(page, "3000", "Prvý servis", "");
            await Click(page, "Uložiť");

            WaitForNavigation("orderInfoes");
            // The "last" route is taken to return the customer created just now.
            var stored = await Get<Customer>("api/Customers/last");
            Assert.Equal(("Nováčik", "0915 444 555"), (stored.Surname, stored.MobileNumber));
            Assert.Equal("BB300AC", Assert.Single(stored.Cars).CarEvidenceNumber);
            Assert.Equal("BB300AC", Assert.Single(stored.Orders).CarEvidenceNumber);
        }

        [Fact]
        public async Task SavingWithNoOwnerKilometresOrTaskOrARefusedNewCarStoresNothing()
        {
            var (owner, car) = await StoreOwnerWithCar("Bezkilometrový", "BB400AD");
            // Counts orders and cars before any attempt, so the last assertion can prove that no
            // attempt stored anything.
            var before = ((await Get<Order[]>("api/Orders")).Length, (await Get<Car[]>("api/Cars")).Length);
            var page = await RenderOrderAdd();

            // An empty form must show both the owner and the car message.
            await Click(page, "Uložiť");
            Assert.Contains("Je potrebné vybrať majiteľa", page.Markup);
            Assert.Contains("Vyberte auto", page.Markup);

            await Change(page, "select", owner.CustomerId.ToString());
            await Change(page, "select", car.CarId.ToString(), 1);
            // Owner, car and a typed task are given, but no kilometres, so this save must be
            // refused.
            await Change(page, "input[form=Description]", "Brzdy", -1);
            await Click(page, "Uložiť");
            // Clearing the description and entering 9000 km leaves an order with no task, which
            // must be refused too.
            await Change(page, "input[form=Description]", "", -1);
            await Change(page, "input[form=Kilometres]", "9000");
            await Click(page, "Uložiť");

            // A new car with the plate "12ABC" must be refused even though owner, kilometres and
            // task are present.
            await Click(page, "Nové auto");
            await Change(page, "input[form=CarEvidenceNumber]", "12ABC");
            await Change(page, "input[form=Description]", "Brzdy", -1);
            await Click(page, "Uložiť");

            // The page stays on orderAdd after every refused save.
            WaitForNavigation("orderAdd");
            Assert.Equal(before, ((await Get<Order[]>("api/Orders")).Length, (await Get<Car[]>("api/Cars")).Length));
        }

        [Fact]
        public async Task ANewCustomerOrCarThatTheOrderOrItsFormRefusesIsStoredOnceCorrected()
        {
            await StoreOwnerWithCar("Predošlý", "BB309AC");
            // Customers are counted before the attempts, so the test can check that refused saves
            // add none and the corrected one adds exactly one.
            var before = (await Get<Customer[]>("api/Customers")).Length;
            var page = await RenderOrderAdd();
            await Click(page, "Nový zákazník");
            await Change(page, "input[form=Surname]", "opravený");
            await Change(page, "input[form=MobileNumber]", "0915 666 777");
            await Change(page, "input[form=CarEvidenceNumber]", "bb310ad");
            await Change(page, "input[form=Brand]", "Dacia");
            await Change(page, "input[form=ModelType]", "Duster");
            // Kilometres of "0" make the first save fail, and no customer may be stored before the
            // order is accepted.
            await AddTasksAndKilometres(page, "0", "Prvý servis", "");
            await Click(page, "Uložiť");
            Assert.Equal(before, (await Get<Customer[]>("api/Customers")).Length);

            // The kilometres are now valid, but a number starting 0815 must be refused with the
            // phone message.
            await Change(page, "input[form=MobileNumber]", "0815 666 777");
            await Change(page, "input[form=Kilometres]", "5000");
            await Click(page, "Uložiť");
            Assert.Equal(before, (await Get<Customer[]>("api/Customers")).Length);
            Assert.Contains("*Zadajte správne tel. číslo", page.Markup);

            await Change(page, "input[form=MobileNumber]", "0915 666 777");
            // With the phone corrected, the plate "1BB" is refused; the valid plate is entered
            // next.
            await Change(page, "input[form=CarEvidenceNumber]", "1BB");
            await Click(page, "Uložiť");
            await Change(page, "input[form=CarEvidenceNumber]", "bb310ad");
            await Click(page, "Uložiť");

            WaitForNavigation("orderInfoes");
            var stored = await Get<Customer>("api/Customers/last");
            // After three refusals and one success, exactly one customer has been added, with one
            // car and one order.
            Assert.Equal(before + 1, (await Get<Customer[]>("api/Customers")).Length);
            Assert.Equal("BB310AD", Assert.Single(stored.Cars).CarEvidenceNumber);
            Assert.Equal("BB310AD", Assert.Single(stored.Orders).CarEvidenceNumber);
        }

        [Fact]
        public async Task TheOrderListSearchesShowsTasksAndPartsPrintsAndDeletes()
        {
            var (owner, car) = await StoreOwnerWithCar("Zoznamový", "BB500AE");
            var order = await StoreOrder(owner, car, "Výmena spojky", "Umyť auto");
            await StorePartLine(order, "Spojková sada", 150.5, 2);
            var page = Render<OrderInfoes>();
            page.WaitForElement("table");

            // The search term lacks diacritics and capitals, yet it must match "Zoznamový",
            // leaving only this order's row.
            await Change(page, "#form1", "zoznamovy");
            Assert.Equal(new[] { "BB500AE" }, page.FindAll("tbody tr td:nth-child(4)").Select(td => td.TextContent));
            var cells = page.FindAll("tbody tr:first-child td").Select(td => td.TextContent).ToArray();
            // Cell 2 holds the owner's full name, and cell 4 the first task. For this fresh order,
            // cells 1 and 5 show "-".
            Assert.Equal(("-", "Ján Zoznamový", "Výmena spojky", "-"), (cells[1], cells[2].Trim(), cells[4], cells[5]));

            await Click(page, "Viac");
            // "Viac" opens a panel listing all tasks, including the second one, which is not shown
            // in the row.
            page.WaitForAssertion(() => Assert.Contains("Umyť auto", page.Find("div.panel").TextContent));
            await Click(page, "Diely");
            page.WaitForAssertion(() => Assert.Contains("Spojková sada", page.FindAll("div.panel")[1].TextContent));
            // The parts panel shows the unit price 150.5 € and the line total 2 × 150.5 = 301 €.
            Assert.Contains("150.5 €", page.FindAll("div.panel")[1].TextContent);
            Assert.Contains("301 €", page.FindAll("div.panel")[1].TextContent);

            await Click(page, "Tlačiť");
            var open = JSInterop.VerifyInvoke("open");
            // Printing opens the print route for the order and its customer through a void JS
            // call.
            Assert.Equal(($"/OrderPrint/{order.OrderId}/{owner.CustomerId}", true), (open.Arguments[0], open.IsVoidResultInvocation));

            await Click(page, "Odstrániť");
            // Deleting removes the order along with its tasks and its part lines.
            Assert.DoesNotContain(await Get<Order[]>("api/Orders"), o => o.OrderId == order.OrderId);
            Assert.Empty(await Get<WorkTask[]>("api/Tasks/Orders/" + order.OrderId));
            Assert.Empty(await Get<Dictionary<int, OrdersPart>>("api/OrdersParts/orderId/" + order.OrderId));
        }

        [Fact]
        public async Task ThePrintSheetChargesTheVanRateAndAddsVat()
        {
            var (owner, car) = await StoreOwnerWithCar("Tlačový", "BB600AF", van: true);
            var order = await StoreOrder(owner, car, "Výmena bŕzd", "Kontrola svetiel");
            await StorePartLine(order, "Brzdové platničky", 10, 3);
            // The test sets hours, price and invoice itself. Price 74 is 3 × 10 € of parts plus 2
            // h × 22 € van labour.
            order.Hours = 2;
            order.Price = 74;
            order.InvoiceNumber = 2026042;
            // Replaces the whole order through the API, and the response is not checked.
            await Server.Api.PutAsync("api/Orders/" + order.OrderId, System.Net.Http.Json.JsonContent.Create(order));

            var page = Render<OrderPrint>(p => p.Add(c => c.OrderId, order.OrderId.ToString()).Add(c => c.CustomerId, owner.CustomerId.ToString()));

            page.WaitForAssertion(() => Assert.Contains("Brzdové platničky", page.Markup));
            // Returns the text of each cell in a body row, with whitespace collapsed to single
            // spaces.
            string[] Cells(int row) => page.FindAll("tbody tr")[row].Children.Select(td => Regex.Replace(td.TextContent, @"\s+", " ").Trim()).ToArray();
            Assert.Equal(new[] { "Brzdové platničky", "3", "10 €", "30 €" }, Cells(0));
            Assert.Equal(new[] { "Práca", "2", "22 €", "44 €" }, Cells(1));
            // VAT is 20 % of 74, giving 14.8, and the total with VAT is 74 + 14.8 = 88.8.
            Assert.Equal("Súčet: 74 € DPH: 14.8 € Súčet s DPH: 88.8 €", Cells(2)[3]);
            Assert.Contains("Výmena bŕzd, Kontrola svetiel", page.Markup);
            Assert.Contains("2026042", page.Markup);

            // A line removed elsewhere leaves the sheet when the hub tells it to reload.
            var line = Assert.Single((await Get<Dictionary<int, OrdersPart>>("api/OrdersParts/orderId/" + order.OrderId)).Values);
            // The part line is removed through the API, not through the page. Sending on OrderHub
            // then prompts the page to reload.
            await Server.Api.DeleteAsync("api/OrdersParts/" + line.OrdersPartId);
            await using var hub = new HubConnectionBuilder().WithUrl(new Uri(Server.BaseAddress, "OrderHub")).Build();
            await hub.StartAsync();
            await hub.SendAsync("SendMessage");
            // Each poll renders the page again, so its markup reflects data the hub-triggered
            // reload has fetched.
            Assert.True(SpinWait.SpinUntil(() => { page.Render(_ => { }); return !page.Markup.Contains("Brzdové platničky"); }, TimeSpan.FromSeconds(10)));
            // With the part line gone, the labour row becomes the first row.
            Assert.Equal("Práca", Cells(0)[0]);
        }

        [Fact]
        public async Task EditingAnOrderStoresItsTasksAndFields()
        {
            var (owner, car) = await StoreOwnerWithCar("Upravovaný", "BB700AG");
            var order = await StoreOrder(owner, car, "Výmena oleja", "Umyť auto");
            var page = RenderOrderEdit(order);
            // The second select shows the order's stored car.
            Assert.Equal(car.CarId.ToString(), page.FindAll("select")[1].GetAttribute("value"));

            // Index 1 among the danger buttons removes the second task, "Umyť auto".
            await ClickElement(page, ".input-group button.btn-danger", 1);
            await Change(page, "input[form=Description]", "Vyčistiť klímu", -1);
            await Click(page, "Pridať úlohu");
            // The first button in the task groups marks "Výmena oleja" done, which the last
            // assertion expects as true.
            await ClickElement(page, ".input-group button.btn", 0);
            await Change(page, "input[form=Kilometres]", "81000");
            await Change(page, "select[name=employeeId]", "2");
            await Change(page, "input[form=InvoiceNumber]", "2026007");
            await Click(page, "Uložiť");

            WaitForNavigation("orderInfoes");
            var stored = await Get<Order>("api/Orders/" + order.OrderId);
            Assert.Equal((81000, 2, 2026007), (stored.Kilometres, stored.EmployeeId, stored.InvoiceNumber));
            // The removed task is gone, and the added one follows the kept one, not done.
            Assert.Equal(new[] { ("Výmena oleja", true), ("Vyčistiť klímu", false) }, stored.Tasks.Select(t => (t.Description, t.Done)));
        }

        [Fact]
        public async Task PartsAreAddedNewOrExistingAndRemovedFromAnOrder()
        {
            var (owner, car) = await StoreOwnerWithCar("Dielový", "BB800AH");
            var order = await StoreOrder(owner, car, "Výmena filtrov");
            var page = RenderOrderEdit(order);
            // The new-part form is opened only if its button is shown, so the test also works when
            // the form is already open.
            if (page.FindAll("button").Any(b => b.TextContent == "Nový diel"))
            {
                await Click(page, "Nový diel");
            }
            await Change(page, "input[form=Name]", "Olejový filter");
            await Change(page, "input[form=PartNumber]", "1234");
            await Change(page, "input[form=Supplier]", "Inter Cars");
            await Change(page, "input[form=CarBrand]", "Mann");
            await Change(page, "input[form=Price]", "8.5");
            await Change(page, "input[form=pieces]", "2");
            await Click(page, "Pridať diel");

            var part = (await Get<Part[]>("api/Parts")).Last();
            Assert.Equal(("Olejový filter", 1234, "Inter Cars", "Mann", 8.5), (part.Name, part.PartNumber, part.Supplier, part.Brand, part.Price));
            // The OrdersParts route returns lines keyed by part id, and this line holds the 2
            // pieces entered.
            Assert.Equal(2, (await Get<Dictionary<int, OrdersPart>>("api/OrdersParts/orderId/" + order.OrderId))[part.PartId].Pieces);

            await Click(page, "Existujúci diel");
            await Change(page, "select[name=part]", part.PartId.ToString());
            await Change(page, "input[form=pieces]", "3");
            await Click(page, "Pridať diel");
            // Adding the same part again with 3 pieces leaves one line of 2 + 3 = 5 pieces.
            Assert.Equal(5, Assert.Single(await Get<Dictionary<int, OrdersPart>>("api/OrdersParts/orderId/" + order.OrderId)).Value.Pieces);

            // The second "Odstrániť" button removes the part line, leaving the order with none.
            await Click(page, "Odstrániť", 1);
            Assert.Empty(await Get<Dictionary<int, OrdersPart>>("api/OrdersParts/orderId/" + order.OrderId));
        }

        [Theory]
        [InlineData(true, 2.0, true, 74.0)]
        [InlineData(false, 1.5, false, 60.0)]
        public async Task SavingSetsThePriceAndTheDoneState(bool van, double hours, bool allDone, double price)
        {
            var (owner, car) = await StoreOwnerWithCar(van ? "Dodávkový" : "Osobný", van ? "BB900AI" : "BB901AJ", van);
            var order = await StoreOrder(owner, car, "Výmena bŕzd", "Kontrola");
            await StorePartLine(order, "Platničky", 10, 3);
            var page = RenderOrderEdit(order);

            // Marks the first task done. Index 2 below reaches the second task's mark button, so
            // only then are all tasks done.
            await ClickElement(page, ".input-group button.btn", 0);
            if (allDone)
            {
                await ClickElement(page, ".input-group button.btn", 2);
            }
            // Invariant formatting types "1.5" and not "1,5", whatever the machine's culture is.
            await Change(page, "input[form=Hours]", hours.ToString(System.Globalization.CultureInfo.InvariantCulture));
            await Click(page, "Uložiť");

            WaitForNavigation("orderInfoes");
            var stored = await Get<Order>("api/Orders/" + order.OrderId);
            // The done date is today only when every task is done; otherwise it stays at its
            // default.
            Assert.Equal((price, allDone, allDone ? DateTime.Today : default), (stored.Price, stored.Done, stored.DoneDate));
        }

        [Fact]
        public async Task EditingRequiresKilometresAndACarOfTheChosenOwner()
        {
            var (owner, car) = await StoreOwnerWithCar("Prísny", "BB950AK");
            var (other, _) = await StoreOwnerWithCar("Iný", "BB951AL");
            var order = await StoreOrder(owner, car, "Diagnostika");
            var page = RenderOrderEdit(order);

            // Zero kilometres are refused, so the stored value stays at StoreOrder's 80000.
            await Change(page, "input[form=Kilometres]", "0");
            await Click(page, "Uložiť");
            Assert.Equal(80000, (await Get<Order>("api/Orders/" + order.OrderId)).Kilometres);

            await Change(page, "input[form=Kilometres]", "90000");
            // Switching to another owner without choosing one of that owner's cars must show the
            // car message and store nothing, not even the new kilometres.
            await Change(page, "select", other.CustomerId.ToString());
            await Click(page, "Uložiť");

            Assert.Contains("*Vyberte auto", page.Markup);
            var stored = await Get<Order>("api/Orders/" + order.OrderId);
            Assert.Equal((owner.CustomerId, 80000), (stored.CustomerId, stored.Kilometres));
        }

        [Fact]
        public async Task TheDashboardMarksTasksDoneAndTheOrderWhenAllAre()
        {
            var (owner, car) = await StoreOwnerWithCar("Dashboardový", "BB990AM");
            var order = await StoreOrder(owner, car, "Vymeniť žiarovku", "Dotiahnuť kolesá");
            var (bareOwner, bare) = await StoreOwnerWithCar("Bezúlohový", "BB991AN");
            // An order with no tasks must still appear on the dashboard.
            await StoreOrder(bareOwner, bare);
            var page = Render<DashBoard>();
            page.WaitForAssertion(() => Assert.Contains("BB991AN", page.Markup));
            page.WaitForAssertion(() => Assert.Contains("BB990AM", page.Markup));
            // The order's row shows the car's brand and its first task.
            var row = page.FindAll("tbody tr").First(r => r.TextContent.Contains("BB990AM")).TextContent;
            Assert.Contains("Opel", row);
            Assert.Contains("Vymeniť žiarovku", row);

            // Marking one of two tasks marks only that task done, not the order.
            await MarkTaskOnDashboard("BB990AM", 0);
            Assert.False((await Get<Order>("api/Orders/" + order.OrderId)).Done);
            Assert.True((await Get<WorkTask[]>("api/Tasks/Orders/" + order.OrderId))[0].Done);

            // Marking the second task completes the order. It gets today's done date and leaves
            // the not-done list.
            await MarkTaskOnDashboard("BB990AM", 1);
            var stored = await Get<Order>("api/Orders/" + order.OrderId);
            Assert.Equal((true, DateTime.Today), (stored.Done, stored.DoneDate));
            Assert.DoesNotContain(await Get<Order[]>("api/Orders/notDone"), o => o.OrderId == order.OrderId);
        }
    }
}
