/*
 * Builds an Excel report of the orders received between two dates and returns it as a download.
 * Both dates are parsed first. The matching orders are read with their tasks in TaskId order. All
 * customers are loaded into a dictionary keyed by id to fill the owner column. ClosedXML then
 * writes one header row and one row per order into an in-memory workbook, whose bytes become the
 * file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoservisSystem.Server.Data;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AutoservisSystem.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class FilesController : ControllerBase
    {
        private readonly AutoservisContext _context;

        public FilesController(AutoservisContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The orders received in the range (dates as dd-MM-yyyy, both ends left out as in the
        /// order list), a row each with the order list's columns.
        /// </summary>
        [HttpGet("DownloadExcel/{from}/{to}")]
        public async Task<IActionResult> DownloadExcel(string from, string to)
        {
            // Both dates must match dd-MM-yyyy exactly. Another form, or a day that does not exist
            // such as 31-02, gives 400.
            if (!DateTime.TryParseExact(from, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateFrom)
                || !DateTime.TryParseExact(to, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTo))
            {
                return BadRequest();
            }
            // Parsed dates carry no time and both bounds are exclusive. An order stamped at
            // midnight of either day falls out, while one received later on the from day is kept.
            var orders = await _context.Orders.Include(o => o.Tasks.OrderBy(t => t.TaskId))
                .Where(o => dateFrom < o.ReceivedDate && o.ReceivedDate < dateTo)
                .OrderBy(o => o.ReceivedDate).ToListAsync();
            // Customers are loaded once, so each row's owner is a dictionary lookup rather than a
            // query per order.
            var customers = await _context.Customers.ToDictionaryAsync(c => c.CustomerId);

            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Zákazky");
            string[] header = { "Dátum objednávky", "Dokončená", "Majiteľ auta", "EČV", "Hlavná úloha", "Cena", "Kilometre" };
            for (int i = 0; i < header.Length; i++)
            {
                sheet.Cell(1, i + 1).Value = header[i];
            }
            int row = 2;
            foreach (var order in orders)
            {
                // When the order's customer is not found, owner stays null and the owner cell is
                // left empty.
                customers.TryGetValue(order.CustomerId, out var owner);
                sheet.Cell(row, 1).Value = order.ReceivedDate.ToString("dd.MM.yyyy");
                // DoneDate cannot be null, so an unset value is the default DateTime and is
                // written as a dash.
                sheet.Cell(row, 2).Value = order.DoneDate == default ? "-" : order.DoneDate.ToString("dd.MM.yyyy");
                // Trim removes the leading space when Name is null, as it is for a customer stored
                // by surname alone.
                sheet.Cell(row, 3).Value = owner == null ? "" : (owner.Name + " " + owner.Surname).Trim();
                sheet.Cell(row, 4).Value = order.CarEvidenceNumber;
                // Takes the first task by TaskId, or leaves the cell empty when the order has no
                // tasks.
                sheet.Cell(row, 5).Value = order.Tasks.FirstOrDefault()?.Description;
                // A price of zero or less is written as a dash. Positive prices go in as numbers.
                if (order.Price > 0)
                {
                    sheet.Cell(row, 6).Value = order.Price;
                }
                else
                {
                    sheet.Cell(row, 6).Value = "-";
                }
                sheet.Cell(row, 7).Value = order.Kilometres;
                row++;
            }

            // The workbook is saved into memory and copied out with ToArray, so disposing the
            // stream on return does not affect the bytes sent.
            using var stream = new MemoryStream();
            workbook.SaveAs(stream);
            return File(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                "Objednavky-report.xlsx");
        }
    }
}
