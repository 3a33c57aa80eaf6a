/*
 * Pins the free-form parsers in DateAndTime. Clock times become 24-hour HH:mm:ss, and lengths are
 * formatted as h:mm:ss, mm:ss or with a day prefix. Lengths are read back to seconds as a float or
 * an int. The file also covers Julian day numbers and counts of a weekday or a day of the month
 * inside a date range. Text that can't be parsed comes back unchanged from the formatters, but as
 * zero from the numeric readers.
 */
using System;
using DALSATIX;
using Xunit;

namespace DALSATIX.Tests
{
    public class DateAndTimeTests
    {
        [Fact]
        public void ParseTimeNormalisesClockTimes()
        {
            Assert.Equal("14:30:00", DateAndTime.ParseTime("2:30 PM"));
            Assert.Equal("14:30:00", DateAndTime.ParseTime("1430"));
            // Digits with no separator are read by their count: four digits as hhmm and five as
            // hmmss, so 93015 gives 09:30:15.
            Assert.Equal("09:30:15", DateAndTime.ParseTime("93015"));
            Assert.Equal("21:30:00", DateAndTime.ParseTime("930p"));
            // Twelve with an a suffix is midnight, so 1215a becomes 00:15:00, while 930p adds
            // twelve hours to give 21:30:00.
            Assert.Equal("00:15:00", DateAndTime.ParseTime("1215a"));
            // Hour 24 maps to the last second of the day, 23:59:59, not to midnight.
            Assert.Equal("23:59:59", DateAndTime.ParseTime("24"));
            // An hour above 12 with a p suffix is not a valid 12-hour time, so the input is
            // returned as given, like any other unparseable text.
            Assert.Equal("13p", DateAndTime.ParseTime("13p"));
            Assert.Equal("xyz", DateAndTime.ParseTime("xyz"));
            Assert.Null(DateAndTime.ParseTime(null));
        }

        [Fact]
        public void ParseLengthFormatsLengths()
        {
            Assert.Equal("1:02:05", DateAndTime.ParseLength(3725));
            // 90000 seconds is 25 hours, so it is shown as one day plus 1:00:00; under an hour the
            // hour field is left out, as the -65 case shows.
            Assert.Equal("1d1:00:00", DateAndTime.ParseLength("90000"));
            Assert.Equal("-01:05", DateAndTime.ParseLength("-65"));
            // Out-of-range fields carry over: 75 minutes and 90 seconds is 4590 seconds, which is
            // 1:16:30.
            Assert.Equal("1:16:30", DateAndTime.ParseLength("75:90"));
            Assert.Equal("00:30", DateAndTime.ParseLength(":30"));
            // The unit suffixes m, h and s scale the number to seconds before it is formatted.
            Assert.Equal("1:30:00", DateAndTime.ParseLength("90m"));
            Assert.Equal("2:00:00", DateAndTime.ParseLength("2h"));
            Assert.Equal("01:15", DateAndTime.ParseLength("75s"));
            // Three single-digit fields come back unchanged, unlike 75:90, which is reformatted.
            Assert.Equal("1:2:3", DateAndTime.ParseLength("1:2:3"));
            Assert.Equal("abc", DateAndTime.ParseLength("abc"));
            Assert.Equal("01:05", Extensions.ToTimeString(65));
            Assert.Null(Extensions.ToTimeString((int?)null));
        }

        [Fact]
        public void ParseLengthSingleAndValueReadEachLayout()
        {
            Assert.Equal(30f, DateAndTime.ParseLengthSingle(":30"));
            Assert.Equal(90f, DateAndTime.ParseLengthSingle("1:30"));
            // Two fields always mean minutes and seconds, whatever their width: 12:30 is 750
            // seconds, not twelve and a half hours.
            Assert.Equal(750f, DateAndTime.ParseLengthSingle("12:30"));
            Assert.Equal(5400f, DateAndTime.ParseLengthSingle("1:30:00"));
            Assert.Equal(5400f, DateAndTime.ParseLengthSingle("01:30:00"));
            // A fraction on the seconds field survives in the float reading, but it makes
            // ParseLengthValue return 0, as its last case shows.
            Assert.Equal(90.5f, DateAndTime.ParseLengthSingle("1:30.5"));
            Assert.Equal(12.5f, DateAndTime.ParseLengthSingle("12.5"));
            Assert.Equal(0f, DateAndTime.ParseLengthSingle("abc"));

            Assert.Equal(30, DateAndTime.ParseLengthValue(":30"));
            Assert.Equal(90, DateAndTime.ParseLengthValue("1:30"));
            Assert.Equal(5400, DateAndTime.ParseLengthValue("01:30:00"));
            Assert.Equal(90, DateAndTime.ParseLengthValue("90"));
            Assert.Equal(0, DateAndTime.ParseLengthValue("1:30.5"));
        }

        [Fact]
        public void DateCounts()
        {
            // Both results equal dates at midnight, so no part-day offset is left in the time of
            // day.
            Assert.Equal(new DateTime(2000, 1, 1), DateAndTime.JulianToDate(2451545));
            Assert.Equal(new DateTime(2026, 12, 15), DateAndTime.JulianToDate(2461390));

            // Mondays from 2 to 30 November 2026: five, or three when every other week is skipped
            var monday = new DateTime(2026, 11, 2);
            // Both ends of the range count: 2 and 30 November are both Mondays and both are
            // included, giving five.
            Assert.Equal(5, DateAndTime.DayOfWeekCount(0, DayOfWeek.Monday, monday, new DateTime(2026, 11, 30)));
            // An interval of 1 skips every other week, so only 2, 16 and 30 November count; a
            // negative interval gives zero even over a single Monday.
            Assert.Equal(3, DateAndTime.DayOfWeekCount(1, DayOfWeek.Monday, monday, new DateTime(2026, 11, 30)));
            Assert.Equal(2, DateAndTime.DayOfWeekCount(0, DayOfWeek.Monday, monday, new DateTime(2026, 11, 11)));
            Assert.Equal(1, DateAndTime.DayOfWeekCount(0, DayOfWeek.Monday, monday, monday));
            Assert.Equal(0, DateAndTime.DayOfWeekCount(-1, DayOfWeek.Monday, monday, monday));
            // no Friday between a Monday and the Tuesday after it
            Assert.Equal(0, DateAndTime.DayOfWeekCount(1, DayOfWeek.Friday, monday, monday.AddDays(1)));

            // The 15th of January, February and March all lie between 10 January and 20 March,
            // giving three.
            Assert.Equal(3, DateAndTime.DayOfMonthCount(15, new DateTime(2026, 1, 10), new DateTime(2026, 3, 20)));
            Assert.Equal(2, DateAndTime.DayOfMonthCount(1, new DateTime(2026, 1, 1), new DateTime(2026, 2, 28)));
            // 31 January is one match and 31 March lies past 30 March, so the second match must be
            // February, which has no 31st and ends on the 28th.
            Assert.Equal(2, DateAndTime.DayOfMonthCount(31, new DateTime(2026, 1, 20), new DateTime(2026, 3, 30)));
            // The check is on ParamName rather than on the message text, so it pins which argument
            // is blamed.
            var error = Assert.Throws<ArgumentException>(() => DateAndTime.DayOfMonthCount(10, DateTime.Today, DateTime.Today));
            Assert.Equal("day", error.ParamName);
        }
    }
}
