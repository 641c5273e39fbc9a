/*
 * Lists parts, reads one by primary key with 404 when it is absent, and stores new parts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoservisSystem.Server.Data;
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AutoservisSystem.Server.Controllers
{
    /// <summary>
    /// This controller does not derive from StoreController, so POST calls the context's Store
    /// directly and no PUT or DELETE is mapped.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class PartsController : ControllerBase
    {
        private readonly AutoservisContext _context;

        public PartsController(AutoservisContext context)
        {
            _context = context;
        }

        [HttpGet]
        public Task<List<Part>> GetParts() => _context.Parts.ToListAsync();

        [HttpGet("{id:int}")]
        public async Task<ActionResult<Part>> GetPart(int id)
            => await _context.Parts.FindAsync(id) is Part part ? part : NotFound();

        // OrderEdit's new part comes with its line on the order; both are stored at once.
        [HttpPost]
        public Task<Part> PostPart(Part part) => _context.Store(part);
    }
}
