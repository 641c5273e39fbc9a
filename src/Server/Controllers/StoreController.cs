using System.Threading.Tasks;
using AutoservisSystem.Server.Data;
using Microsoft.AspNetCore.Mvc;

namespace AutoservisSystem.Server.Controllers
{
    /// <summary>
    /// POST, PUT {id} and DELETE {id} of one kind of record under the controller's route.
    /// </summary>
    [ApiController]
    public abstract class StoreController<T> : ControllerBase where T : class
    {
        protected readonly AutoservisContext _context;

        protected StoreController(AutoservisContext context)
        {
            _context = context;
        }

        // A record comes with the lists it carries (an order's tasks, say) and is stored with them.
        [HttpPost]
        public Task<T> Post(T item) => _context.Store(item);

        // The pages send a record with a new car, order or task in its lists and store that by a
        // call of its own, so only the record's own fields are taken.
        [HttpPut("{id:int}")]
        public async Task<IActionResult> Put(int id, T item)
            => await _context.StoreOwnFields(id, item) ? NoContent() : NotFound();

        // What hangs on the record goes with it: a customer's cars and orders, an order's tasks
        // and part lines.
        [HttpDelete("{id:int}")]
        public async Task<IActionResult> Delete(int id)
            => await _context.Delete<T>(id) ? NoContent() : NotFound();
    }
}
