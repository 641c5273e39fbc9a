/*
 * Reads orders with their tasks, always in TaskId order. StoreController supplies create, update
 * and delete under the same route.
 */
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
    public class OrdersController : StoreController<Order>
    {
        public OrdersController(AutoservisContext context) : base(context) { }

        // The pages take the first task as the order's main task, so tasks keep their order.
        private IQueryable<Order> WithTasks() => _context.Orders.Include(o => o.Tasks.OrderBy(t => t.TaskId));

        [HttpGet]
        public Task<List<Order>> GetOrders() => WithTasks().ToListAsync();

        /// <summary>
        /// Only the single-order read also loads the order's part lines, and a missing id gives
        /// 404.
        /// </summary>
        [HttpGet("{id:int}")]
        public async Task<ActionResult<Order>> GetOrder(int id)
            => await WithTasks().Include(o => o.OrdersParts).FirstOrDefaultAsync(o => o.OrderId == id) is Order order
                ? order : NotFound();

        /// <summary>
        /// Filters on the Done flag alone, whatever DoneDate holds.
        /// </summary>
        [HttpGet("notDone")]
        public Task<List<Order>> GetOrdersNotDone() => WithTasks().Where(o => !o.Done).ToListAsync();
    }
}
