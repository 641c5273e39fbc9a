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
    public class OrdersController : ControllerBase
    {
        private readonly AutoservisContext _context;

        public OrdersController(AutoservisContext context)
        {
            _context = context;
        }

        // The pages take the first task as the order's main task, so tasks keep their order.
        private IQueryable<Order> WithTasks() => _context.Orders.Include(o => o.Tasks.OrderBy(t => t.TaskId));

        [HttpGet]
        public Task<List<Order>> GetOrders() => WithTasks().ToListAsync();

        [HttpGet("{id:int}")]
        public async Task<ActionResult<Order>> GetOrder(int id)
            => await WithTasks().Include(o => o.OrdersParts).FirstOrDefaultAsync(o => o.OrderId == id) is Order order
                ? order : NotFound();

        [HttpGet("notDone")]
        public Task<List<Order>> GetOrdersNotDone() => WithTasks().Where(o => !o.Done).ToListAsync();

        // The order comes with its tasks and is stored with them.
        [HttpPost]
        public Task<Order> PostOrder(Order order) => _context.Store(order);

        // OrderEdit stores each task by a call of its own, so only the order's fields are taken.
        [HttpPut("{id:int}")]
        public async Task<IActionResult> PutOrder(int id, Order order)
            => await _context.StoreOwnFields(id, order) ? NoContent() : NotFound();

        // Its tasks and part lines go with it.
        [HttpDelete("{id:int}")]
        public async Task<IActionResult> DeleteOrder(int id)
            => await _context.Delete<Order>(id) ? NoContent() : NotFound();
    }
}
