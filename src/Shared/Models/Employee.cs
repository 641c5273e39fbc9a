/*
 * An employee, of which the context seeds two.
 */
namespace AutoservisSystem.Shared.Models
{
    public class Employee
    {
        public int EmployeeId { get; set; }
        public string Name { get; set; }
    }
}
