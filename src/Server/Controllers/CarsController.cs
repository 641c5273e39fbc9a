/*
 * Reads cars over HTTP. StoreController supplies the create, update and delete endpoints under the
 * same route.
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
    public class CarsController : StoreController<Car>
    {
        public CarsController(AutoservisContext context) : base(context) { }

        [HttpGet]
        public Task<List<Car>> GetCars() => _context.Cars.ToListAsync();

        /// <summary>
        /// FindAsync looks the car up by primary key; a null result fails the pattern and gives
        /// 404.
        /// </summary>
        [HttpGet("{id:int}")]
        public async Task<ActionResult<Car>> GetCar(int id)
            => await _context.Cars.FindAsync(id) is Car car ? car : NotFound();

        // The dashboard matches these to the orders not done by evidence number.
        [HttpGet("notDone")]
        public Task<List<Car>> GetCarsOfOrdersNotDone() => _context.Cars
            .Where(c => _context.Orders.Any(o => !o.Done && o.CarEvidenceNumber == c.CarEvidenceNumber))
            .ToListAsync();

        /// <summary>
        /// Returns the car with the highest CarId, or 404 when no car is stored.
        /// </summary>
        [HttpGet("last")]
        public async Task<ActionResult<Car>> GetLastCar()
            => await _context.Cars.OrderByDescending(c => c.CarId).FirstOrDefaultAsync() is Car car ? car : NotFound();
    }
}
