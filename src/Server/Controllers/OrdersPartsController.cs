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
    public class OrdersPartsController : ControllerBase
    {
        private readonly AutoservisContext _context;

        public OrdersPartsController(AutoservisContext context)
        {
            _context = context;
        }

        // The pages read an order's lines keyed by PartId.
        [HttpGet("orderId/{orderId:int}")]
        public async Task<Dictionary<int, OrdersPart>> GetOrdersPartsOfOrder(int orderId)
            => (await _context.OrdersParts.Where(o => o.OrderId == orderId).ToListAsync()).ToDictionary(o => o.PartId);

        [HttpPost]
        public Task<OrdersPart> PostOrdersPart(OrdersPart ordersPart) => _context.Store(ordersPart);

        [HttpPut("{id:int}")]
        public async Task<IActionResult> PutOrdersPart(int id, OrdersPart ordersPart)
            => await _context.StoreOwnFields(id, ordersPart) ? NoContent() : NotFound();

        [HttpDelete("{id:int}")]
        public async Task<IActionResult> DeleteOrdersPart(int id)
            => await _context.Delete<OrdersPart>(id) ? NoContent() : NotFound();
    }
}
