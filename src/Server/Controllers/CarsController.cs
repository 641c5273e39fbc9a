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
    public class CarsController : ControllerBase
    {
        private readonly AutoservisContext _context;

        public CarsController(AutoservisContext context)
        {
            _context = context;
        }

        [HttpGet]
        public Task<List<Car>> GetCars() => _context.Cars.ToListAsync();

        [HttpGet("{id:int}")]
        public async Task<ActionResult<Car>> GetCar(int id)
            => await _context.Cars.FindAsync(id) is Car car ? car : NotFound();

        // The dashboard matches these to the orders not done by evidence number.
        [HttpGet("notDone")]
        public Task<List<Car>> GetCarsOfOrdersNotDone() => _context.Cars
            .Where(c => _context.Orders.Any(o => !o.Done && o.CarEvidenceNumber == c.CarEvidenceNumber))
            .ToListAsync();

        [HttpGet("last")]
        public async Task<ActionResult<Car>> GetLastCar()
            => await _context.Cars.OrderByDescending(c => c.CarId).FirstOrDefaultAsync() is Car car ? car : NotFound();

        [HttpPost]
        public Task<Car> PostCar(Car car) => _context.Store(car);

        [HttpPut("{id:int}")]
        public async Task<IActionResult> PutCar(int id, Car car)
            => await _context.StoreOwnFields(id, car) ? NoContent() : NotFound();

        [HttpDelete("{id:int}")]
        public async Task<IActionResult> DeleteCar(int id)
            => await _context.Delete<Car>(id) ? NoContent() : NotFound();
    }
}
