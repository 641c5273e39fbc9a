/*
 * A stock part with a unit price. Its OrdersParts are the order lines that use it through PartId.
 */
using System.Collections.Generic;

namespace AutoservisSystem.Shared.Models
{
    public class Part
    {
        public int PartId { get; set; }
        public string Name { get; set; }
        public int PartNumber { get; set; }
        public string Supplier { get; set; }
        public string Brand { get; set; }
        public double Price { get; set; }
        public List<OrdersPart> OrdersParts { get; set; }
    }
}
