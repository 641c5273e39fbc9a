/*
 * Renders the customer pages as components against a running server and reads the results back
 * through the api/Customers endpoints. The add tests check how names and phone numbers are
 * normalised before storing. They also check that bad input shows a message and adds no row, and
 * that ticking the foreign-number box turns the phone formatting off. The list tests cover search
 * that ignores case and accents, and the car and order panels under a customer. The edit and
 * delete tests check what reaches the store, including that a customer's cars and orders are
 * deleted with it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoservisSystem.Client.Pages.CustomersPages;
using AutoservisSystem.Shared.Models;
using Bunit;
using Xunit;

namespace AutoservisSystem.Tests
{
    public class CustomerTests : PageTest
    {
        public CustomerTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Fills the add form in field order and clicks save. With foreign set, the foreignNumber
        /// control is clicked after the phone is typed. Returns the page so callers can check
        /// messages or navigation.
        /// </summary>
        private async Task<IRenderedComponent<CustomerAdd>> FillCustomerAdd(string name, string surname, string phone, string email, bool foreign = false)
        {
            var page = Render<CustomerAdd>();
            await Change(page, "input[form=Name]", name);
            await Change(page, "input[form=Surname]", surname);
            await Change(page, "input[form=MobileNumber]", phone);
            if (foreign)
            {
                await Click(page, "foreignNumber");
            }
            await Change(page, "input[form=Email]", email);
            await Click(page, "Uložiť");
            return page;
        }

        /// <summary>
        /// Waits for the table, so that searches run against a list that has loaded.
        /// </summary>
        private IRenderedComponent<CustomerInfoes> RenderList()
        {
            var page = Render<CustomerInfoes>();
            page.WaitForElement("table");
            return page;
        }

        /// <summary>
        /// Stores a customer directly through the API. The default phone is already grouped, so
        /// edit tests can compare it with the stored value as it is.
        /// </summary>
        private async Task<Customer> StoreCustomer(string surname, string phone = "0905 000 000")
            => await Post("api/Customers", new Customer { Name = "Test", Surname = surname, MobileNumber = phone });

        [Fact]
        public async Task AddingACustomerStoresItWithFormattedPhoneAndCapitalisedNames()
        {
            // The name is typed in mixed case and the surname in lower case. Both are stored with
            // a capital first letter, the rest lower, and the accents kept. A ten-digit number
            // typed as four digits and six digits is stored grouped four, three, three.
            await FillCustomerAdd("jÁN", "čerňák", "0905 123456", "jan@example.sk");

            WaitForNavigation("customerInfoes");
            // Reads back the most recently added customer after the list page has opened.
            var stored = await Get<Customer>("api/Customers/last");
            Assert.Equal(("Ján", "Čerňák", "0905 123 456", "jan@example.sk"),
                (stored.Name, stored.Surname, stored.MobileNumber, stored.Email));
        }

        [Fact]
        public async Task ACompanyIsStoredUnderItsNameAlone()
        {
            var page = Render<CustomerAdd>();
            // Choosing Firma removes the first-name input, so only a surname is filled.
            await Click(page, "Firma");
            Assert.Empty(page.FindAll("input[form=Name]"));
            await Change(page, "input[form=Surname]", "autodiely s.r.o.");
            await Change(page, "input[form=MobileNumber]", "+421905111222");
            await Click(page, "Uložiť");

            WaitForNavigation("customerInfoes");
            var stored = await Get<Customer>("api/Customers/last");
            // Name stays null and the surname gets a capital first letter. A +421 number typed
            // without spaces is stored as the prefix followed by three blocks of three digits.
            Assert.Equal((null, "Autodiely s.r.o.", "+421 905 111 222"), (stored.Name, stored.Surname, stored.MobileNumber));
        }

        /// <summary>
        /// The first four cases pair an empty email with a refused phone: ten digits with another
        /// prefix, nine digits, a +421 number with ten digits after the prefix instead of nine, and
        /// a short foreign number with the box ticked. The last case has a valid phone and a bad
        /// email.
        /// </summary>
        [Theory]
        [InlineData("0805123456", false, "")]
        [InlineData("090512345", false, "")]
        [InlineData("+4219051234567", false, "")]
        [InlineData("+49 151 234", true, "")]
        [InlineData("0905123456", false, "jan@")]
        public async Task AWrongPhoneOrEmailShowsItsMessageAndStoresNothing(string phone, bool foreign, string email)
        {
            var before = (await Get<Customer[]>("api/Customers")).Length;

            var page = await FillCustomerAdd("Eva", "Chybná", phone, email, foreign);

            // An empty email marks the phone cases, so it decides which message to expect.
            var message = email == "" ? "*Zadajte správne tel. číslo" : "*Zadajte správnu emailovú adresu";
            Assert.Contains(message, page.Find(".validation-message").TextContent);
            Assert.Equal(before, (await Get<Customer[]>("api/Customers")).Length);
        }

        [Fact]
        public async Task AClearedEmailIsOptionalOnAddAndEditAndAClearedSurnameIsRefused()
        {
            var before = (await Get<Customer[]>("api/Customers")).Length;
            // An empty surname alone must block the save; the count is checked right after the
            // click.
            await FillCustomerAdd("Eva", "", "0905 321 321", "");
            Assert.Equal(before, (await Get<Customer[]>("api/Customers")).Length);

            await FillCustomerAdd("Eva", "bezmailová", "0905 321 321", "");
            WaitForNavigation("customerInfoes");
            var stored = await Get<Customer>("api/Customers/last");
            // The cleared email is stored as an empty string, not as null.
            Assert.Equal(("Bezmailová", ""), (stored.Surname, stored.Email));

            // This customer is created through the API, so the edit starts from a stored email.
            var edited = await Post("api/Customers", new Customer { Name = "Eva", Surname = "Mailová", MobileNumber = "0905 321 322", Email = "eva@example.sk" });
            var page = Render<CustomerEdit>(p => p.Add(c => c.id, edited.CustomerId.ToString()));
            page.WaitForAssertion(() => Assert.Equal("eva@example.sk", page.Find("input[form=Email]").GetAttribute("value")));
            // Clearing the email on the edit page also saves, and the stored email becomes an
            // empty string.
            await Change(page, "input[form=Email]", "");
            await Click(page, "Uložiť");
            Assert.Equal("", (await Get<Customer>("api/Customers/" + edited.CustomerId)).Email);
        }

        [Fact]
        public async Task AForeignNumberIsStoredAsTyped()
        {
            // With the box ticked, the number is stored exactly as typed, with no grouping.
            await FillCustomerAdd("Hans", "Müller", "+4915112345678", "hans@example.de", foreign: true);

            WaitForNavigation("customerInfoes");
            Assert.Equal("+4915112345678", (await Get<Customer>("api/Customers/last")).MobileNumber);
        }

        [Fact]
        public async Task TheSearchMatchesNameOrSurnameIgnoringCaseAndAccents()
        {
            await StoreCustomer("Šimončič");
            await Post("api/Customers", new Customer { Name = "Ľubomír", Surname = "Novák", MobileNumber = "0905 000 001" });
            var page = RenderList();

            // Upper case without accents must find the accented surname. The second column holds
            // the surname.
            await Change(page, "#form1", "SIMONCIC");
            Assert.Equal(new[] { "Šimončič" }, page.FindAll("tbody tr td:nth-child(2)").Select(td => td.TextContent));

            // The search also matches the first name: the lower-case name without accents finds
            // that row alone.
            await Change(page, "#form1", "lubomir");
            Assert.Equal(new[] { "Novák" }, page.FindAll("tbody tr td:nth-child(2)").Select(td => td.TextContent));
        }

        [Fact]
        public async Task CarsAndOrdersOpenAndCloseUnderTheCustomer()
        {
            var owner = await StoreCustomer("Panelový");
            await Post("api/Cars", new Car { CustomerId = owner.CustomerId, CarEvidenceNumber = "PN111AA", Brand = "Škoda", ModelType = "Fabia" });
            // EmployeeId 1 is one of the two employees the context seeds.
            await Post("api/Orders", new Order
            {
                CustomerId = owner.CustomerId, EmployeeId = 1, CarEvidenceNumber = "PN111AA", ReceivedDate = DateTime.Today,
                Kilometres = 1000, Price = 120, Tasks = new() { new WorkTask { Description = "Výmena bŕzd" } }
            });
            var page = RenderList();
            await Change(page, "#form1", "Panelový");

            // Autá opens the first panel, which shows the car's plate and model.
            await Click(page, "Autá");
            var cars = page.Find("div.panel");
            Assert.DoesNotContain("collapse", cars.ClassName);
            Assert.Contains("PN111AA", cars.TextContent);
            Assert.Contains("Fabia", cars.TextContent);

            // Zákazky opens the second panel, which lists the order's task and its price followed
            // by a euro sign.
            await Click(page, "Zákazky");
            var orders = page.FindAll("div.panel")[1];
            Assert.Contains("Výmena bŕzd", orders.TextContent);
            Assert.Contains("120 €", orders.TextContent);

            // Clicking Autá again adds collapse back to the first panel.
            await Click(page, "Autá");
            Assert.Contains("collapse", page.Find("div.panel").ClassName);
        }

        [Fact]
        public async Task EditingACustomerWithAForeignNumberOpensTickedAndSaves()
        {
            var stored = await StoreCustomer("Zahraničný", "+4915112345678");
            var page = Render<CustomerEdit>(p => p.Add(c => c.id, stored.CustomerId.ToString()));
            page.WaitForAssertion(() => Assert.Equal("Zahraničný", page.Find("input[form=Surname]").GetAttribute("value")));
            // The edit page ticks the foreign box for the stored number without any input from the
            // test.
            Assert.True(page.Find("#foreignNumber").HasAttribute("checked"));

            // The lower-case surname is capitalised on save, and the foreign number stays exactly
            // as stored.
            await Change(page, "input[form=Surname]", "kováč");
            await Click(page, "Uložiť");

            WaitForNavigation("customerInfoes");
            var edited = await Get<Customer>("api/Customers/" + stored.CustomerId);
            Assert.Equal(("Kováč", "+4915112345678"), (edited.Surname, edited.MobileNumber));
        }

        [Fact]
        public async Task EditingWithAWrongPhoneShowsItsMessageAndKeepsTheStoredCustomer()
        {
            var stored = await StoreCustomer("Nezmenený");
            var page = Render<CustomerEdit>(p => p.Add(c => c.id, stored.CustomerId.ToString()));
            // WaitForAssertion retries until the stored phone has loaded into its input.
            page.WaitForAssertion(() => Assert.Equal("0905 000 000", page.Find("input[form=MobileNumber]").GetAttribute("value")));

            // A five-digit number is refused with the phone message.
            await Change(page, "input[form=MobileNumber]", "12345");
            await Click(page, "Uložiť");

            Assert.Contains("*Zadajte správne tel. číslo", page.Find(".validation-message").TextContent);
            Assert.Equal("0905 000 000", (await Get<Customer>("api/Customers/" + stored.CustomerId)).MobileNumber);
        }

        [Fact]
        public async Task DeletingACustomerTakesItsCarsAndOrders()
        {
            var (owner, car) = await StoreOwnerWithCar("Odchádzajúci", "OD222BB");
            await StoreOrder(owner, car, "Olej");
            var page = RenderList();
            await Change(page, "#form1", "Odchádzajúci");

            // Deleting the customer must also remove the cars and orders tied to it by CustomerId;
            // none of the three may remain.
            await Click(page, "Odstrániť");

            WaitForNavigation("customerInfoes");
            Assert.DoesNotContain(await Get<Customer[]>("api/Customers"), c => c.CustomerId == owner.CustomerId);
            Assert.DoesNotContain(await Get<Car[]>("api/Cars"), c => c.CustomerId == owner.CustomerId);
            Assert.DoesNotContain(await Get<Order[]>("api/Orders"), o => o.CustomerId == owner.CustomerId);
        }
    }
}
