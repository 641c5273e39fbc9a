using System.ComponentModel.DataAnnotations;

namespace AutoservisSystem.Shared.Models
{
    public class WorkTask
    {
        /// <summary>
        /// The name fits neither Id nor WorkTaskId, so EF needs [Key] to find the primary key.
        /// </summary>
        [Key]
        public int TaskId { get; set; }
        public int OrderId { get; set; }
        public string Description { get; set; }
        public bool Done { get; set; }
    }
}
