using System;
using System.Linq;
using System.Threading.Tasks;
using AutoservisSystem.Shared.Models;
using Microsoft.EntityFrameworkCore;

namespace AutoservisSystem.Server.Data
{
    public class AutoservisContext : DbContext
    {
        public AutoservisContext(DbContextOptions<AutoservisContext> options) : base(options) { }

        public DbSet<Customer> Customers { get; set; }
        public DbSet<Car> Cars { get; set; }
        public DbSet<Order> Orders { get; set; }
        public DbSet<WorkTask> Tasks { get; set; }
        public DbSet<Part> Parts { get; set; }
        public DbSet<OrdersPart> OrdersParts { get; set; }
        public DbSet<Employee> Employees { get; set; }
        public DbSet<CalendarDay> CalendarDays { get; set; }
        public DbSet<CalendarEvent> CalendarEvents { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Hand-made calendar entries carry CustomerId 1 and CarId 1 whatever is stored, so
            // events are tied to no customer by a foreign key; the API fills the list itself.
            modelBuilder.Entity<Customer>().Ignore(c => c.CalendarEvents);
            modelBuilder.Entity<Employee>().HasData(
                new Employee { EmployeeId = 1, Name = "Vedúci dielne" },
                new Employee { EmployeeId = 2, Name = "Mechanik" });
        }

        public async Task<T> Store<T>(T entity) where T : class
        {
            Add(entity);
            await SaveChangesAsync();
            return entity;
        }

        /// <summary>
        /// Writes the entity's own fields onto the stored row of that id; the lists it carries
        /// are left alone. False when no such row is stored.
        /// </summary>
        public async Task<bool> StoreOwnFields<T>(int id, T entity) where T : class
        {
            var stored = await FindAsync<T>(id);
            if (stored == null)
            {
                return false;
            }
            var values = Entry(stored).CurrentValues;
            foreach (var property in values.Properties.Where(p => !p.IsPrimaryKey()))
            {
                values[property] = property.PropertyInfo.GetValue(entity);
            }
            await SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Deletes the row of that id with what hangs on it (cascade). False when none is stored.
        /// </summary>
        public async Task<bool> Delete<T>(int id) where T : class
        {
            var stored = await FindAsync<T>(id);
            if (stored == null)
            {
                return false;
            }
            Remove(stored);
            await SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// The stored day of that date, stored first when it is not.
        /// </summary>
        public async Task<CalendarDay> DayOf(DateTime date)
        {
            date = date.Date;
            var day = await CalendarDays.FirstOrDefaultAsync(d => d.Date == date);
            if (day == null)
            {
                day = new CalendarDay { Date = date, DayNumber = date.Day };
                CalendarDays.Add(day);
                await SaveChangesAsync();
            }
            return day;
        }
    }
}
