/*
 * Checks that exporting the order list for a date range yields an Excel workbook holding only the
 * orders received inside that range. Three orders for one stored owner are posted on the 1st, 5th
 * and 10th of March 2024. The list page's two date inputs are then set to the 1st and the 10th,
 * and the export button is clicked. The test decodes the base64 workbook handed to the mocked
 * saveAsFile call and reads its rows with ClosedXML.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoservisSystem.Client.Pages.OrderPages;
using AutoservisSystem.Shared.Models;
using Bunit;
using ClosedXML.Excel;
using Xunit;

namespace AutoservisSystem.Tests
{
    public class ExportTests : PageTest
    {
        public ExportTests(ServerFixture server) : base(server) { }

        [Fact]
        public async Task TheExportOfARangeHoldsTheOrdersReceivedInItAndNoneOutside()
        {
            var (owner, car) = await StoreOwnerWithCar("Exportný", "EX100AA");
            // Each tuple is the day, the single task and the price. Kilometres are 1000 × day, so
            // the day-5 order carries 5000, which appears in the expected row's last cell.
            foreach (var (day, task, price) in new[] { (1, "Pred", 0.0), (5, "Vnútri", 99.5), (10, "Po", 0.0) })
            {
                await Post("api/Orders", new Order
                {
                    CustomerId = owner.CustomerId, EmployeeId = 1, CarEvidenceNumber = car.CarEvidenceNumber, Price = price,
                    ReceivedDate = new DateTime(2024, 3, day), Kilometres = 1000 * day, Tasks = new() { new WorkTask { Description = task } }
                });
            }
            var page = Render<OrderInfoes>();
            page.WaitForElement("table");
            // Index 0 is the range's start input and index 1 its end input.
            await Change(page, "input[type=date]", "2024-03-01", 0);
            await Change(page, "input[type=date]", "2024-03-10", 1);

            await Click(page, "Exportovať do excelu");

            var saved = JSInterop.VerifyInvoke("saveAsFile");
            // The file name embeds both range ends as dd.MM.yyyy.
            Assert.Equal("Objednávky-report(01.03.2024-10.03.2024).xlsx", saved.Arguments[0]);
            using var workbook = new XLWorkbook(new MemoryStream(Convert.FromBase64String((string)saved.Arguments[1])));
            // Takes the first seven cells of every used row as formatted strings. Row 0 is the
            // header.
            var rows = workbook.Worksheet(1).RowsUsed().Select(r => r.Cells(1, 7).Select(c => c.GetFormattedString()).ToArray()).ToArray();
            Assert.Equal(new[] { "Dátum objednávky", "Dokončená", "Majiteľ auta", "EČV", "Hlavná úloha", "Cena", "Kilometre" }, rows[0]);
            // Days 1 and 10 lie on the range's ends, yet only the day-5 order is expected, so both
            // boundary dates fall outside the export. "-" stands in the done column.
            Assert.Equal(new[] { "05.03.2024", "-", "Ján Exportný", "EX100AA", "Vnútri", "99.5", "5000" }, Assert.Single(rows.Skip(1)));
        }
    }
}
