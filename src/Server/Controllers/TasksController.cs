/*
 * Returns an order's tasks sorted by TaskId, the order in which the pages expect the main task
 * first. StoreController supplies create, update and delete.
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
    public class TasksController : StoreController<WorkTask>
    {
        public TasksController(AutoservisContext context) : base(context) { }

        [HttpGet("Orders/{orderId:int}")]
        public Task<List<WorkTask>> GetTasksOfOrder(int orderId)
            => _context.Tasks.Where(t => t.OrderId == orderId).OrderBy(t => t.TaskId).ToListAsync();
    }
}
