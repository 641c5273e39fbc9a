/*
 * A car tied to its owner by CustomerId. Orders refer to the car by CarEvidenceNumber, not by
 * CarId.
 */
using System;

namespace AutoservisSystem.Shared.Models
{
    public class Car
    {
        public int CarId { get; set; }
        public int CustomerId { get; set; }
        public string CarEvidenceNumber { get; set; }
        public string VIN { get; set; }
        public string EngineNumber { get; set; }
        public string Brand { get; set; }
        public string ModelType { get; set; }
        public bool Van { get; set; }
        public bool AutomaticTransmission { get; set; }
        public int YearOfProduction { get; set; }
        public int EngigePowerInKW { get; set; }
        public int EngineVolume { get; set; }
        /// <summary>
        /// Both service dates cannot be null, so a date never set reads as DateTime.MinValue.
        /// </summary>
        public DateTime LastOilChange { get; set; }
        public DateTime LastSTK { get; set; }
    }
}
