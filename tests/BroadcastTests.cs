/*
 * Pins the broadcast calendar. A month runs from a Monday to the last Sunday of the calendar
 * month, and its name and year follow that range rather than the calendar date. Inputs outside the
 * supported years or months throw. The date overloads and the (year, month) overloads are checked
 * against the same expected bounds.
 */
using System;
using DALSATIX;
using Xunit;

namespace DALSATIX.Tests
{
    public class BroadcastTests
    {
        [Fact]
        public void MonthsRunMondayToLastSunday()
        {
            // broadcast December 2026 runs from Monday 30 November to Sunday 27 December
            var start = new DateTime(2026, 11, 30);
            // The end bound is the last second of the Sunday, not midnight, so a range check
            // includes the whole final day.
            var end = new DateTime(2026, 12, 27, 23, 59, 59);
            Assert.Equal(start, Broadcast.MonthStartDate(new DateTime(2026, 12, 15)));
            // An input late on the last Sunday still maps to that same month, so the time of day
            // never pushes a date forward.
            Assert.Equal(end, Broadcast.MonthEndDate(new DateTime(2026, 12, 27, 18, 0, 0)));
            Assert.Equal(start, Broadcast.MonthStartDate(2026, 12));
            Assert.Equal(end, Broadcast.MonthEndDate(2026, 12));

            // the last days of the calendar year fall in broadcast January of the next year
            Assert.Equal("January", Broadcast.MonthName(new DateTime(2026, 12, 29)));
            Assert.Equal(2027, Broadcast.Year(new DateTime(2026, 12, 29)));
            Assert.Equal(new DateTime(2026, 12, 28), Broadcast.BroadcastYearStartDate(2027));
            // Broadcast years meet without a gap: 2026 ends on Sunday 27 December and 2027 starts
            // the next day, Monday 28 December.
            Assert.Equal(new DateTime(2026, 12, 27), Broadcast.BroadcastYearEndDate(2026));
        }

        [Fact]
        public void SundayEndsItsWeek()
        {
            Assert.Equal(new DateTime(2022, 12, 26), Broadcast.BroadcastYearStartDate(2023));
            Assert.Equal(new DateTime(2025, 12, 29), Broadcast.BroadcastYearStartDate(2026));
            var sunday = new DateTime(2026, 12, 20);
            Assert.Equal(new DateTime(2026, 12, 14), sunday.BroadcastWeekStart());
            Assert.Equal(sunday, Extensions.BroadcastWeekEnd(sunday));
        }

        [Fact]
        public void OutOfRangeThrows()
        {
            // Years 1999 and 1990 fall below the accepted range and 2101 falls above it; month 13
            // is rejected as well.
            Assert.Throws<ArgumentException>(() => Broadcast.MonthStartDate(1999, 12));
            Assert.Throws<ArgumentException>(() => Broadcast.MonthEndDate(2026, 13));
            Assert.Throws<ArgumentException>(() => Broadcast.MonthName(new DateTime(1990, 1, 1)));
            Assert.Throws<ArgumentException>(() => Broadcast.Year(new DateTime(2101, 1, 1)));
        }
    }
}
