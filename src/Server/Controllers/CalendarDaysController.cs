/*
 * Serves calendar days over HTTP: a month's stored days with their events, and single days that
 * the context's DayOf finds or creates. The reminder day is today plus the given years, so today's
 * leap day maps to 28 February.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoservisSystem.Server.Data;
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AutoservisSystem.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class CalendarDaysController : ControllerBase
    {
        private readonly AutoservisContext _context;

        public CalendarDaysController(AutoservisContext context)
        {
            _context = context;
        }

        [HttpGet("{year:int}/{month:int}")]
        public Task<List<CalendarDay>> GetMonth(int year, int month)
        {
            // The range is half-open: for month 12, first is 1 December and next is 1 January, so
            // no day of the next month is read. A month outside 1 to 12 makes the DateTime
            // constructor throw.
            var first = new DateTime(year, month, 1);
            var next = first.AddMonths(1);
            return _context.CalendarDays.Include(d => d.Events)
                .Where(d => d.Date >= first && d.Date < next).ToListAsync();
        }

        // OrderEdit's reminder days: 1 year ahead for the oil change, 2 for STK.
        [HttpGet("specificDay/{years:int}")]
        public Task<CalendarDay> GetSpecificDay(int years) => _context.DayOf(DateTime.Today.AddYears(years));

        /// <summary>
        /// Only the posted Date is used, and DayOf returns an existing day instead of adding one,
        /// so posting the same date twice leaves one row.
        /// </summary>
        [HttpPost]
        public Task<CalendarDay> PostCalendarDay(CalendarDay calendarDay) => _context.DayOf(calendarDay.Date);
    }
}
