/*
 * Returns an order's part lines keyed by PartId, plus StoreController's create, update and delete.
 * An order with no lines gives an empty dictionary, and two lines sharing a PartId make
 * ToDictionary throw.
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
    public class OrdersPartsController : StoreController<OrdersPart>
    {
        public OrdersPartsController(AutoservisContext context) : base(context) { }

        // The pages read an order's lines keyed by PartId.
        [HttpGet("orderId/{orderId:int}")]
        public async Task<Dictionary<int, OrdersPart>> GetOrdersPartsOfOrder(int orderId)
            => (await _context.OrdersParts.Where(o => o.OrderId == orderId).ToListAsync()).ToDictionary(o => o.PartId);
    }
}
