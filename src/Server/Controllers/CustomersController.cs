using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoservisSystem.Server.Data;
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AutoservisSystem.Server.Controllers
{
    [Route("api/[controller]")]
    public class CustomersController : StoreController<Customer>
    {
        public CustomersController(AutoservisContext context) : base(context) { }

        private IQueryable<Customer> WithLists() => _context.Customers
            .Include(c => c.Cars)
            .Include(c => c.Orders).ThenInclude(o => o.Tasks.OrderBy(t => t.TaskId));

        private async Task<List<Customer>> WithEvents(List<Customer> customers)
        {
            var ids = customers.Select(c => c.CustomerId).ToList();
            var events = await _context.CalendarEvents.Where(e => ids.Contains(e.CustomerId)).ToListAsync();
            foreach (var customer in customers)
            {
                customer.CalendarEvents = events.Where(e => e.CustomerId == customer.CustomerId).ToList();
            }
            return customers;
        }

        [HttpGet]
        public async Task<List<Customer>> GetCustomers() => await WithEvents(await WithLists().ToListAsync());

        [HttpGet("{id:int}")]
        public Task<ActionResult<Customer>> GetCustomer(int id) => First(WithLists().Where(c => c.CustomerId == id));

        [HttpGet("last")]
        public Task<ActionResult<Customer>> GetLastCustomer() => First(WithLists().OrderByDescending(c => c.CustomerId));

        private async Task<ActionResult<Customer>> First(IQueryable<Customer> customers)
        {
            var found = await WithEvents(await customers.Take(1).ToListAsync());
            return found.Count == 0 ? NotFound() : found[0];
        }
    }
}
