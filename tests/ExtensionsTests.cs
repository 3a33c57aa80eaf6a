/*
 * Pins the general helpers in Extensions and the FixedLengthString type. It covers CSV from tables
 * and lists, SQL and spreadsheet literals and rounding, and range checks. It also covers week and
 * broadcast-month dates, 12-hour clock text, string clean-ups, uuencoding, single-byte character
 * conversion and fixed-width padding. Each case feeds a small literal and compares the exact
 * output, so the expected strings double as a format reference.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DALSATIX;
using Xunit;

namespace DALSATIX.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void ToCsvQuotesAndFlattensCells()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Note");
            table.Rows.Add("x,y", "say \"hi\"");
            table.Rows.Add("l1\r\nl2", "plain");
            // Cells holding a comma or a quote are wrapped in quotes with inner quotes doubled.
            // Line breaks inside a cell become {br} instead of being quoted. Rows join with CRLF,
            // and there is no trailing break.
            Assert.Equal("Name,Note\r\n\"x,y\",\"say \"\"hi\"\"\"\r\nl1{br}l2,plain", Extensions.ToCsv(table));

            Assert.Equal("1,2,1", Extensions.ToCsv(new List<int> { 1, 2, 1 }, false));
            // The true flag removes duplicates and keeps first-seen order, so 1,2,1 becomes 1,2.
            Assert.Equal("1,2", Extensions.ToCsv(new List<long> { 1, 2, 1 }, true));
            Assert.Equal("a,b", Extensions.ToCsv(new[] { "a", "b" }));
            // An empty sequence gives null, not an empty string.
            Assert.Null(Extensions.ToCsv(new string[0]));
        }

        [Fact]
        public void SqlAndExcelLiterals()
        {
            Assert.Equal("'O''Brien'", Extensions.ToSql("O'Brien"));
            Assert.Equal("2026-12-15 04:05:06.000", Extensions.ToSql(new DateTime(2026, 12, 15, 4, 5, 6)));
            // A DateTime on day one of year one is treated as a bare time, so only the time part
            // is written.
            Assert.Equal("04:05:06.000", Extensions.ToSql(new DateTime(1, 1, 1, 4, 5, 6)));
            // ToSqlTime keeps the time of day and replaces the date with 1 January 1900.
            Assert.Equal(new DateTime(1900, 1, 1, 4, 5, 6), Extensions.ToSqlTime(new DateTime(2026, 12, 15, 4, 5, 6)));
            Assert.Equal("2026-12-15T04:05:06.000", Extensions.ToExcelDateTime(new DateTime(2026, 12, 15, 4, 5, 6)));
            Assert.Equal("1899-12-31T01:02:03.000", Extensions.ToExcelDateTime(new DateTime(1899, 12, 30, 1, 2, 3)));
            // Midpoints round away from zero for both signs: 1.235 becomes 1.24 and -1.235 becomes
            // -1.24, where banker's rounding would give 1.23 and -1.23.
            Assert.Equal(1.24m, Extensions.RoundSql(1.235m, 2));
            Assert.Equal(-1.24m, Extensions.RoundSql(-1.235m, 2));
            Assert.Equal(1234567.89m, Extensions.RoundSql(1234567.891m, 2));
            Assert.Equal("it''s", Extensions.DoubleApostrophe("it's"));
        }

        [Fact]
        public void RangeChecks()
        {
            Assert.True(5.Between(1, 10));
            Assert.False(11.Between(1, 10));
            Assert.True(Extensions.Between("b", "a", "c"));
            Assert.True(new DateTime(2026, 12, 15).Between(new DateTime(2026, 12, 1), new DateTime(2026, 12, 31)));
            // A null date is outside every range, even one covering almost every date.
            Assert.False(Extensions.Between((DateTime?)null, DateTime.MinValue.AddDays(1), DateTime.MaxValue));
            Assert.Equal(new[] { 2, 3 }, Extensions.Between(new[] { 1, 2, 3, 4 }, 2, 3));
            // The optional false makes both bounds exclusive, so only 3 lies strictly between 2
            // and 4; by default the bounds are inclusive, as the 2-to-3 case shows.
            Assert.Equal(new[] { 3 }, Extensions.Between(new[] { 1, 2, 3, 4 }, 2, 4, false));
        }

        [Fact]
        public void WeekAndMonthDates()
        {
            var tuesday = new DateTime(2026, 12, 15);
            var sunday = new DateTime(2026, 12, 20);
            Assert.Equal(new DateTime(2026, 12, 14), Extensions.WeekStart(tuesday));
            // Weeks start on Monday, so a Sunday belongs to the week that began six days earlier.
            Assert.Equal(new DateTime(2026, 12, 14), Extensions.WeekStart(sunday));
            Assert.Equal(sunday, Extensions.WeekEnd(tuesday));
            Assert.Equal(new DateTime(2026, 12, 14), tuesday.BroadcastWeekStart());
            Assert.Equal(sunday, Extensions.BroadcastWeekEnd(tuesday));
            // The broadcast month of a mid-December date begins on the Monday before 1 December
            // and ends at the last second of its last Sunday.
            Assert.Equal(new DateTime(2026, 11, 30), Extensions.BroadcastMonthStart(tuesday));
            Assert.Equal(new DateTime(2026, 12, 27, 23, 59, 59), Extensions.BroadcastMonthEnd(tuesday));
            Assert.Equal(new DateTime(2026, 2, 1), Extensions.ToFirstDayOfMonth(new DateTime(2026, 2, 10)));
            // 2028 is a leap year, so February ends on the 29th.
            Assert.Equal(new DateTime(2028, 2, 29), Extensions.ToLastDayOfMonth(new DateTime(2028, 2, 10)));
            Assert.Equal(new DateTime(2026, 12, 15, 23, 59, 59), Extensions.ToEndOfDay(tuesday.AddHours(3)));
        }

        [Fact]
        public void TwelveHourTime()
        {
            Assert.Equal("1:05p", Extensions.TwelveHourTime("13:05"));
            // Hour 0 prints as 12 with an a, and hours above 12 lose twelve and take a p; text
            // that isn't a time comes back as given.
            Assert.Equal("12:00a", Extensions.TwelveHourTime("00:00"));
            Assert.Equal("nope", Extensions.TwelveHourTime("nope"));
            Assert.Equal(12, Extensions.ToTwelveHourClock(0));
            Assert.Equal(1, Extensions.ToTwelveHourClock(13));
            Assert.Equal(12, Extensions.ToTwelveHourClock(12));
            // Valid hours are 0 to 23, so 24 throws.
            Assert.Throws<ArgumentException>(() => Extensions.ToTwelveHourClock(24));
        }

        [Fact]
        public void StringCleanUps()
        {
            // TrimZ cuts at the first NUL and then trims spaces; if nothing is left it returns
            // null rather than an empty string.
            Assert.Equal("ab", Extensions.TrimZ(" ab\0cd"));
            Assert.Null(Extensions.TrimZ("\0ab"));
            Assert.Null(Extensions.TrimZ("   "));
            Assert.Equal("a_b", Extensions.FilterFilenameChars("a/b", "_"));
            // When no replacement is given, characters not allowed in file names are removed.
            Assert.Equal("ab", Extensions.FilterFilenameChars("a/b"));
            Assert.Equal("(555) 123-4567", Extensions.FixPhoneNumber("(555) 123-4567 ext"));
            // The expected outputs show the rules. A trailing ext is dropped, and Ext before
            // digits becomes x. Text from "or" onwards is cut, keeping the space before it. Other
            // text is lower-cased, and bare brackets give null.
            Assert.Equal("555-1234 x 12", Extensions.FixPhoneNumber("555-1234 Ext 12"));
            Assert.Equal("555-1234 ", Extensions.FixPhoneNumber("555-1234 or 555-9999"));
            Assert.Equal("call me", Extensions.FixPhoneNumber("Call me"));
            Assert.Null(Extensions.FixPhoneNumber("()"));
            // A line is broken at the next space once it passes the width limit, using CRLF, while
            // an existing LF break is kept as it is.
            Assert.Equal(new string('a', 41) + "\r\nb\nc", Extensions.FormatForMessageBox(new string('a', 41) + " b\nc"));
            // Double quotes inside the text become single quotes, so the result can be wrapped in
            // double quotes.
            Assert.Equal("\"say 'hi'\"", Extensions.Quote("say \"hi\""));
            Assert.Equal("a b", Extensions.RemoveCrLf("a\r\nb"));
            // The text is cut to the maximum length before spaces are trimmed: " abc" cut to 3 is
            // " ab", which trims to "ab".
            Assert.Equal("ab", Extensions.TrimWithMaxLength(" abc", 3));
        }

        [Fact]
        public void UuEncodingRoundTrips()
        {
            // Three input bytes become four output characters; the round trip below checks that
            // decoding inverts encoding.
            Assert.Equal("0V%T", Extensions.UuEncode("Cat"));
            Assert.Equal("Hello!", Extensions.UuDecode(Extensions.UuEncode("Hello!")));
        }

        [Fact]
        public void AnsiCharactersAboveAscii()
        {
            // Bytes above 127 map one to one to characters, so 200 becomes U+00C8 and U+00E9 goes
            // back to 233.
            Assert.Equal("A\u00C8", Extensions.ToAsc(new byte[] { 65, 200 }));
            Assert.Equal(new byte[] { 65, 233 }, Extensions.ToBytes("A\u00E9"));
        }

        [Fact]
        public void FixedLengthStringPadsAndCuts()
        {
            Assert.Equal("ab   ", new FixedLengthString(5, "ab").Value);
            Assert.Equal("abc", new FixedLengthString(3, "abcdef").ToString());
            var text = new FixedLengthString(3) { Value = "xy" };
            Assert.Equal("xy ", text.Value);
            text.Value = "wxyz";
            Assert.Equal("wxy", text.Value);
            // With no initial value the string is filled with NUL characters, not spaces; a length
            // of 0 throws.
            Assert.Equal("\0\0", new FixedLengthString(2).Value);
            Assert.Throws<ArgumentOutOfRangeException>(() => new FixedLengthString(0));
        }
    }
}
