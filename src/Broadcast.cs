/*
 * Maps dates to broadcast months, where each month ends at 23:59:59 on the last Sunday of its
 * calendar month and the next month begins the following day. A DataTable built on first use holds
 * one row per broadcast month. Each lookup method scans that table in one of two ways: for the row
 * whose start and end range contains a date (via Between), or for the row with a given year and
 * month. It then reads one column of the first match. LastSundayOfMonth feeds both the table build
 * and BroadcastYearEndDate, while BroadcastYearStartDate and BroadcastYearEndDate compute their
 * answers directly and never consult the table.
 */
using System;
using Microsoft.VisualBasic;
using System.Data;
using System.Linq;

namespace DALSATIX
{

    /// <summary>
    /// Has only static members; the private constructor keeps it from being instantiated.
    /// </summary>
    public sealed class Broadcast
    {
        /// <summary>
        /// Shared by every lookup method; it stays null until LookupTable first runs and is then
        /// reused for the life of the process.
        /// </summary>
        private static DataTable s_lookupTable;
        private static readonly object s_lookupLock = new object();

        #region "constructor(s)"

        private Broadcast()
        {
        }

        #endregion

        #region "methods"

        /// <summary>
        /// Built once, on first use, and cached in s_lookupTable. It covers broadcast years 2000 to
        /// 2099, one row per month, 1200 rows in all. Dates outside this range make the lookups
        /// below throw. The lock keeps a second thread from using the table while it is built.
        /// </summary>
        private static DataTable LookupTable()
        {
            lock (s_lookupLock)
            if (s_lookupTable is null)
            {
                s_lookupTable = new DataTable();
                s_lookupTable.Columns.Add(new DataColumn("month", typeof(int)));
                s_lookupTable.Columns.Add(new DataColumn("year", typeof(int)));
                s_lookupTable.Columns.Add(new DataColumn("start_date", typeof(DateTime)));
                s_lookupTable.Columns.Add(new DataColumn("end_date", typeof(DateTime)));
                var month = 1;
                var year = 2000;
                // Only the first row's start comes from WeekStart; every later start is derived
                // from the previous row's end, so consecutive rows chain day by day.
                var dtCurrDate = DALSATIX.Extensions.WeekStart(new DateTime(year, month, 1));
                while (year < 2100)
                {
                    while (month < 13)
                    {
                        // get last day of month
                        var dtMonthEnd = LastSundayOfMonth(year, month);
                        var dr = s_lookupTable.NewRow();
                        dr["month"] = month;
                        dr["year"] = year;
                        dr["start_date"] = dtCurrDate;
                        // LastSundayOfMonth returns a midnight date, so the time is moved to
                        // 23:59:59 to let times during that Sunday fall inside this row.
                        dr["end_date"] = new DateTime(dtMonthEnd.Year, dtMonthEnd.Month, dtMonthEnd.Day, 23, 59, 59);
                        s_lookupTable.Rows.Add(dr);
                        month = checked(month + 1);
                        // Adds a day to the midnight Sunday, not to the 23:59:59 end, so the next
                        // month starts at 00:00 on the Monday. For example, January 2024 ends
                        // Sunday 28 Jan, so February 2024 starts 29 Jan.
                        dtCurrDate = Microsoft.VisualBasic.DateAndTime.DateAdd(DateInterval.Day, 1d, dtMonthEnd);
                    }

                    // The month is reset before the year advances; without it the inner loop would
                    // not run again for later years.
                    month = 1;
                    year = checked(year + 1);
                }
            }

            return s_lookupTable;
        }

        /// <summary>
        /// Computes directly without the table, so it is not limited to the years the table covers.
        /// </summary>
        public static DateTime LastSundayOfMonth(int year, int month)
        {
            // get first day of next month
            var dtNextMonth = Microsoft.VisualBasic.DateAndTime.DateAdd(DateInterval.Month, 1d, new DateTime(year, month, 1));
            // return last day of month
            var dt = dtNextMonth;
            // The first loop steps back one day into the last calendar day of the month; the
            // second walks back to a Sunday. For February 2024, 1 March becomes 29 February (a
            // Thursday), then 25 February.
            while (dt.Month == dtNextMonth.Month)
                dt = dt.AddDays(-1d);
            while (dt.DayOfWeek != DayOfWeek.Sunday)
                dt = dt.AddDays(-1d);
            return dt;
        }

        /// <summary>
        /// January 1 is passed to the BroadcastWeekStart extension; like BroadcastYearEndDate, this
        /// does not use the table.
        /// </summary>
        public static DateTime BroadcastYearStartDate(int year)
        {
            return new DateTime(year, 1, 1).BroadcastWeekStart();
        }

        public static DateTime BroadcastYearEndDate(int year)
        {
            // Returns the last Sunday of December at midnight, unlike MonthEndDate, whose table
            // rows end at 23:59:59.
            return LastSundayOfMonth(year, 12);
        }

        public static DateTime MonthStartDate(DateTime value)
        {
            DateTime startDate;
            // The query is deferred, so Any runs it once and ElementAtOrDefault runs it again,
            // each time scanning up to 1200 rows.
            var result = from c in LookupTable().AsEnumerable()
                         where value.Between(c.Field<DateTime>("start_date"), c.Field<DateTime>("end_date"))
                         select c;
            if (result.Any())
            {
                startDate = result.ElementAtOrDefault(0).Field<DateTime>("start_date");
            }
            else
            {
                // The message formats the date with ToShortDateString, so its layout follows the
                // current culture.
                throw new ArgumentException(string.Format("Date specified ({0}) is out of range.", value.ToShortDateString()));
            }

            return startDate;
        }

        public static DateTime MonthStartDate(int year, int month)
        {
            DateTime startDate;
            // Matches on the year and month numbers only; the non-short-circuit & evaluates both
            // comparisons but gives the same result as &&. A month outside 1 to 12 or a year
            // outside the table finds no row and throws below.
            var result = from c in LookupTable().AsEnumerable()
                         where (c.Field<int>("month") == month) & (c.Field<int>("year") == year)
                         select c;
            if (result.Any())
            {
                startDate = result.ElementAtOrDefault(0).Field<DateTime>("start_date");
            }
            else
            {
                throw new ArgumentException(string.Format("Year ({0}) and/or month ({1}) are out of range.", year, month));
            }

            return startDate;
        }

        public static DateTime MonthEndDate(DateTime value)
        {
            DateTime endDate;
            var result = from c in LookupTable().AsEnumerable()
                         where value.Between(c.Field<DateTime>("start_date"), c.Field<DateTime>("end_date"))
                         select c;
            if (result.Any())
            {
                // This end_date carries the 23:59:59 time set when the table was built.
                endDate = result.ElementAtOrDefault(0).Field<DateTime>("end_date");
            }
            else
            {
                throw new ArgumentException(string.Format("Date specified ({0}) is out of range.", value.ToShortDateString()));
            }

            return endDate;
        }

        public static DateTime MonthEndDate(int year, int month)
        {
            DateTime endDate;
            var result = from c in LookupTable().AsEnumerable()
                         where (c.Field<int>("month") == month) & (c.Field<int>("year") == year)
                         select c;
            if (result.Any())
            {
                endDate = result.ElementAtOrDefault(0).Field<DateTime>("end_date");
            }
            else
            {
                throw new ArgumentException(string.Format("Year ({0}) and/or month ({1}) are out of range.", year, month));
            }

            return endDate;
        }

        public static string MonthName(DateTime value)
        {
            string name;
            var result = from c in LookupTable().AsEnumerable()
                         where value.Between(c.Field<DateTime>("start_date"), c.Field<DateTime>("end_date"))
                         select c;
            if (result.Any())
            {
                // VB's MonthName turns the broadcast month number into its name, so a date late in
                // a calendar month can report the next month: 30 Dec 2024 gives January.
                name = Microsoft.VisualBasic.DateAndTime.MonthName(result.ElementAtOrDefault(0).Field<int>("month"));
            }
            else
            {
                throw new ArgumentException(string.Format("Date specified ({0}) is out of range.", value.ToShortDateString()));
            }

            return name;
        }

        public static int Year(DateTime value)
        {
            int year;
            var result = from c in LookupTable().AsEnumerable()
                         where value.Between(c.Field<DateTime>("start_date"), c.Field<DateTime>("end_date"))
                         select c;
            if (result.Any())
            {
                // The broadcast year can differ from the calendar year. December 2024's broadcast
                // month ends Sunday 29 Dec, so 30 Dec 2024 lies in the January 2025 row and 2025
                // is returned.
                year = result.ElementAtOrDefault(0).Field<int>("year");
            }
            else
            {
                throw new ArgumentException(string.Format("Date specified ({0}) is out of range.", value.ToShortDateString()));
            }

            return year;
        }

        #endregion

    }

}
