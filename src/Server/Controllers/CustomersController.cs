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
    [ApiController]
    public class CustomersController : ControllerBase
    {
        private readonly AutoservisContext _context;

        public CustomersController(AutoservisContext context)
        {
            _context = context;
        }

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
        public async Task<ActionResult<Customer>> GetCustomer(int id)
        {
            var customers = await WithEvents(await WithLists().Where(c => c.CustomerId == id).ToListAsync());
            return customers.Count == 0 ? NotFound() : customers[0];
        }

        [HttpGet("last")]
        public async Task<ActionResult<Customer>> GetLastCustomer()
        {
            var customers = await WithEvents(await WithLists().OrderByDescending(c => c.CustomerId).Take(1).ToListAsync());
            return customers.Count == 0 ? NotFound() : customers[0];
        }

        [HttpPost]
        public Task<Customer> PostCustomer(Customer customer) => _context.Store(customer);

        // CarAdd, CarEdit and OrderEdit send the owner with a new car or order in its lists and
        // store that car or order by a call of its own, so only the customer's fields are taken.
        [HttpPut("{id:int}")]
        public async Task<IActionResult> PutCustomer(int id, Customer customer)
            => await _context.StoreOwnFields(id, customer) ? NoContent() : NotFound();

        // The customer's cars and orders go with it.
        [HttpDelete("{id:int}")]
        public async Task<IActionResult> DeleteCustomer(int id)
            => await _context.Delete<Customer>(id) ? NoContent() : NotFound();
    }
}
