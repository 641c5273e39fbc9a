/*
 * Lists all employees and offers nothing else. The context seeds employees 1 and 2 when it creates
 * the database.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoservisSystem.Server.Data;
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AutoservisSystem.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class EmployeesController : ControllerBase
    {
        private readonly AutoservisContext _context;

        public EmployeesController(AutoservisContext context)
        {
            _context = context;
        }

        [HttpGet]
        public Task<List<Employee>> GetEmployees() => _context.Employees.ToListAsync();
    }
}
