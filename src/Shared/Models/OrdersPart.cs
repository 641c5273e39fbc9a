/*
 * One line of an order: a count of pieces of one part.
 */
namespace AutoservisSystem.Shared.Models
{
    public class OrdersPart
    {
        public int OrdersPartId { get; set; }
        public int OrderId { get; set; }
        public int PartId { get; set; }
        public int Pieces { get; set; }
    }
}
