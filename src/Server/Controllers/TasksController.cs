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
    public class TasksController : ControllerBase
    {
        private readonly AutoservisContext _context;

        public TasksController(AutoservisContext context)
        {
            _context = context;
        }

        [HttpGet("Orders/{orderId:int}")]
        public Task<List<WorkTask>> GetTasksOfOrder(int orderId)
            => _context.Tasks.Where(t => t.OrderId == orderId).OrderBy(t => t.TaskId).ToListAsync();

        [HttpPost]
        public Task<WorkTask> PostTask(WorkTask task) => _context.Store(task);

        [HttpPut("{id:int}")]
        public async Task<IActionResult> PutTask(int id, WorkTask task)
            => await _context.StoreOwnFields(id, task) ? NoContent() : NotFound();

        [HttpDelete("{id:int}")]
        public async Task<IActionResult> DeleteTask(int id)
            => await _context.Delete<WorkTask>(id) ? NoContent() : NotFound();
    }
}
