/*
 * One calendar date with its events. DayOf sets DayNumber to the date's day of the month.
 */
using System;
using System.Collections.Generic;

namespace AutoservisSystem.Shared.Models
{
    public class CalendarDay
    {
        public int CalendarDayId { get; set; }
        public DateTime Date { get; set; }
        public int DayNumber { get; set; }
        public bool IsEmpty { get; set; }
        public List<CalendarEvent> Events { get; set; }
    }
}
