/*
 * A customer with the cars and orders tied to it by CustomerId. The model ignores CalendarEvents,
 * so that list is never stored.
 */
using System.Collections.Generic;

namespace AutoservisSystem.Shared.Models
{
    public class Customer
    {
        public int CustomerId { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// The lists start empty rather than null.
        /// </summary>
        public List<Car> Cars { get; set; } = new List<Car>();
        public List<Order> Orders { get; set; } = new List<Order>();
        public List<CalendarEvent> CalendarEvents { get; set; } = new List<CalendarEvent>();
    }
}
