/*
 * A repair order tied to a customer and an employee by id, and to a car by its evidence number.
 * Its tasks and part lines are linked through OrderId.
 */
using System;
using System.Collections.Generic;

namespace AutoservisSystem.Shared.Models
{
    public class Order
    {
        public int OrderId { get; set; }
        public int CustomerId { get; set; }
        public int EmployeeId { get; set; }
        public string CarEvidenceNumber { get; set; }
        public DateTime ReceivedDate { get; set; }
        /// <summary>
        /// Stays at the default DateTime until it is set; the Excel report prints that value as a
        /// dash.
        /// </summary>
        public DateTime DoneDate { get; set; }
        public bool Done { get; set; }
        public int Kilometres { get; set; }
        public double Hours { get; set; }
        public double Price { get; set; }
        public int InvoiceNumber { get; set; }
        public List<WorkTask> Tasks { get; set; }
        public List<OrdersPart> OrdersParts { get; set; }
    }
}
