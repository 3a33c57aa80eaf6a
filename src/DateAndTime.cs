/*
 * Gathers static date and time helpers: relative days, Julian day conversion, parsing of loose
 * time-of-day and duration text, and counts of how often a weekday or a day of month occurs in a
 * date range. The parsers share one pattern: they test the input with Information predicates, then
 * pick a layout from the digit count or string length. ParseTime and ParseLength return the text
 * instead of throwing when no layout fits. The two length-to-number parsers return 0 for
 * unrecognised text but throw on an accepted string of unexpected length. The counting methods
 * work only on the dates passed in and keep no state.
 */
using Microsoft.VisualBasic;
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace DALSATIX
{

    /// <summary>
    /// Has only static members; the private constructor blocks instances.
    /// </summary>
    public sealed class DateAndTime
    {
        #region "constructor(s)"

        private DateAndTime()
        {
        }

        #endregion

        #region "properties"

        /// <summary>
        /// Built from VB's Today, so the result is the previous local day at midnight.
        /// </summary>
        public static DateTime Yesterday
        {
            get
            {
                // Return today minus 1 day.
                return Microsoft.VisualBasic.DateAndTime.Today.AddDays(-1d);
            }
        }

        public static DateTime Tomorrow
        {
            get
            {
                // Return today plus 1 day.
                return Microsoft.VisualBasic.DateAndTime.Today.AddDays(1d);
            }
        }

        #endregion

        #region "public methods"

        /// <summary>
        /// Converts an integer Julian Day Number to its Gregorian date with the usual all-integer
        /// algorithm, using Conversion.Int as the floor at each step. For 2451545 the steps give L
        /// 2520114, N 68, M1 36465, I0 99, L0 337 and J 11. That yields day 1, month 1 and year 100
        /// × (68 − 49) + 99 + 1 = 2000, so 1 January 2000.
        /// </summary>
        public static DateTime JulianToDate(long julianDate)
        {
            double L = System.Convert.ToDouble(julianDate) + 68569d;
            double N = Conversion.Int(4d * L / 146097d);
            double M1 = L - Conversion.Int((146097d * N + 3d) / 4d);
            double I0 = Conversion.Int(4000d * (M1 + 1d) / 1.461001E+06);
            double L0 = M1 - Conversion.Int(1461d * I0 / 4d) + 31d;
            double J = Conversion.Int(80d * L0 / 2447d);
            double D1 = L0 - Conversion.Int(2447d * J / 80d);
            double L1 = Conversion.Int(J / 11d);
            // L1 becomes 1 once J reaches 11, which turns those values into months 1 and 2 and
            // carries one into the year.
            double M0 = J + 2d - 12d * L1;
            double Y = 100d * (N - 49d) + I0 + L1;
            return new DateTime(System.Convert.ToInt32(Y), System.Convert.ToInt32(M0), System.Convert.ToInt32(D1));
        }

        /// <summary>
        /// Normalises a loose time-of-day string to 24-hour HH:mm:ss. It returns null for null, and
        /// the working text when it cannot read a time.
        /// </summary>
        public static string ParseTime(string text)
        {
            string parseTimeRet = default;
            if (text is null)
            {
                return null;
            }

            // use date parsing routine if possible
            if (Microsoft.VisualBasic.Information.IsDate(text))
            {
                parseTimeRet = Conversions.ToDate(text).ToString("HH:mm:ss");
                return parseTimeRet;
            }

            // remove decorations
            text.Replace(":", "").Replace(" ", "");

            // replace + (and -) with P (and A for +)
            text = text.Replace("+", "P").Replace("-", "A");

            // separate out the numeric and char bits
            var ch = "";
            var num = "";
            // Digits go to num and everything else, including colons and spaces, goes to ch; only
            // the letters in ch matter below.
            for (int charIdx = 0, loopTo = text.Length - 1; charIdx <= loopTo; charIdx++)
            {
                if (Versioned.IsNumeric(text[charIdx]))
                {
                    num = num + Conversions.ToString(text[charIdx]);
                }
                else
                {
                    ch = ch + Conversions.ToString(text[charIdx]);
                }
            }

            int hh;
            int mm = 0;
            int ss = 0;
            // The digit count fixes the layout: 6 is HHMMSS, 5 HMMSS, 4 HHMM, 3 HMM, and 1 or 2 an
            // hour alone. For example, "0930" gives 09:30:00.
            switch (num.Length)
            {
                case 6:
                    {
                        hh = Conversions.ToInteger(num.Substring(0, 2));
                        mm = Conversions.ToInteger(num.Substring(2, 2));
                        ss = Conversions.ToInteger(num.Substring(4, 2));
                        break;
                    }

                case 5:
                    {
                        hh = Conversions.ToInteger(num.Substring(0, 1));
                        mm = Conversions.ToInteger(num.Substring(1, 2));
                        ss = Conversions.ToInteger(num.Substring(3, 2));
                        break;
                    }

                case 4:
                    {
                        hh = Conversions.ToInteger(num.Substring(0, 2));
                        mm = Conversions.ToInteger(num.Substring(2, 2));
                        break;
                    }

                case 3:
                    {
                        hh = Conversions.ToInteger(num.Substring(0, 1));
                        mm = Conversions.ToInteger(num.Substring(1, 2));
                        break;
                    }

                case 1:
                case 2:
                    {
                        hh = Conversions.ToInteger(num);
                        // fix for 24:00
                        if (hh == 24)
                        {
                            hh = 23;
                            mm = 59;
                            ss = 59;
                        }

                        break;
                    }

                // With no digits or more than six, the text comes back with + and - already
                // replaced by P and A.
                default:
                    {
                        parseTimeRet = text;
                        return parseTimeRet;
                    }
            }

            bool am = false;
            bool pm = false;
            // Any a/A or p/P anywhere in ch sets a flag. Both flags can be set, in which case the
            // AM step runs first and the PM step sees its result.
            if (ch.Contains('p') || ch.Contains('P'))
            {
                pm = true;
            }

            if (ch.Contains('a') || ch.Contains('A'))
            {
                am = true;
            }

            if (am)
            {
                // An hour above 12 with a marker is rejected by returning the text, as with
                // "13pm".
                if (hh > 12)
                {
                    parseTimeRet = text;
                    return parseTimeRet;
                }

                if (hh == 12)
                {
                    hh = 0; // morning 12 is midnight
                }
            }

            if (pm)
            {
                if (hh > 12)
                {
                    parseTimeRet = text;
                    return parseTimeRet;
                }

                // For example, 7pm becomes 19, while 12pm stays 12.
                if (hh != 12)
                {
                    hh = checked(hh + 12);      // + 12 if afternoon and not mid-day (12)
                }
                // afternoon 12 is mid-day
            }

            // Each part is padded to two digits: hour 9, minute 5 and second 0 give 09:05:00.
            parseTimeRet = string.Format("{0:d2}:{1:d2}:{2:d2}", hh, mm, ss);

            return parseTimeRet;
        }

        /// <summary>
        /// parses 12:30 or 123000 into a float value
        /// </summary>
        public static float ParseLengthSingle(string text)
        {
            float parseLengthSingleRet = default;
            // Only text that Information.IsLengthH accepts is split by character position. Plain
            // numbers are converted as they are, and anything else yields 0.
            if (Information.IsLengthH(text))
            {
                float fracSecs = 0.0f;
                // Everything from the dot on, such as ".5", becomes the fractional part and is cut
                // off, so the length checks below see only the clock part.
                if (text.Contains('.'))
                {
                    fracSecs = Conversions.ToSingle(text.Substring(text.IndexOf('.')));
                    text = text.Substring(0, text.IndexOf('.'));
                }

                // Positions are fixed by length. At 3 characters, positions 1 and 2 are the second
                // field and the first field is 0; 4 is F:MM and 5 is FF:MM, giving first field ×
                // 60 plus second. At 7 (H:MM:SS) and 8 (HH:MM:SS) the result is total seconds. For
                // example, "12:30" gives 750 and "1:23:45.5" gives 5025.5.
                if (text.Length == 3)
                {
                    var sh = 0;
                    var sm = Conversions.ToInteger(text.Substring(1, 2));
                    parseLengthSingleRet = ((sh * 60) + sm) + fracSecs;
                }
                else if (text.Length == 4)
                {
                    var sh = Conversions.ToInteger(text.Substring(0, 1));
                    var sm = Conversions.ToInteger(text.Substring(2, 2));
                    parseLengthSingleRet = ((sh * 60) + sm) + fracSecs;
                }
                else if (text.Length == 5)
                {
                    var sh = Conversions.ToInteger(text.Substring(0, 2));
                    var sm = Conversions.ToInteger(text.Substring(3, 2));
                    parseLengthSingleRet = ((sh * 60) + sm) + fracSecs;
                }
                else if (text.Length == 7)
                {
                    var sh = Conversions.ToInteger(text.Substring(0, 1));
                    var sm = Conversions.ToInteger(text.Substring(2, 2));
                    var ss = Conversions.ToInteger(text.Substring(5, 2));
                    parseLengthSingleRet = ((sh * 3600) + (sm * 60) + ss) + fracSecs;
                }
                else if (text.Length == 8)
                {
                    var sh = Conversions.ToInteger(text.Substring(0, 2));
                    var sm = Conversions.ToInteger(text.Substring(3, 2));
                    var ss = Conversions.ToInteger(text.Substring(6, 2));
                    parseLengthSingleRet = ((sh * 3600) + (sm * 60) + ss) + fracSecs;
                }
                else
                {
                    // Lengths other than 3, 4, 5, 7 and 8 throw InvalidOperationException.
                    throw new InvalidOperationException("Unable to parse text for length.");
                }
            }
            else if (Versioned.IsNumeric(text))
            {
                parseLengthSingleRet = Conversions.ToSingle(text);
            }
            else
            {
                parseLengthSingleRet = 0;
            }
            return parseLengthSingleRet;
        }

        public static int ParseLengthValue(string text)
        {
            int parseLengthValueRet = default;
            // Uses the same positional layouts as ParseLengthSingle, but is gated by
            // Information.IsLength, keeps no fractional part and returns an int. "1:30" gives 90
            // and "01:02:03" gives 3723.
            if (Information.IsLength(text))
            {
                if (text.Length == 3)
                {
                    var sh = 0;
                    var sm = Conversions.ToInteger(text.Substring(1, 2));
                    parseLengthValueRet = (sh * 60) + sm;
                }
                else if (text.Length == 4)
                {
                    var sh = Conversions.ToInteger(text.Substring(0, 1));
                    var sm = Conversions.ToInteger(text.Substring(2, 2));
                    parseLengthValueRet = (sh * 60) + sm;
                }
                else if (text.Length == 5)
                {
                    var sh = Conversions.ToInteger(text.Substring(0, 2));
                    var sm = Conversions.ToInteger(text.Substring(3, 2));
                    parseLengthValueRet = (sh * 60) + sm;
                }
                else if (text.Length == 7)
                {
                    var sh = Conversions.ToInteger(text.Substring(0, 1));
                    var sm = Conversions.ToInteger(text.Substring(2, 2));
                    var ss = Conversions.ToInteger(text.Substring(5, 2));
                    parseLengthValueRet = (sh * 3600) + (sm * 60) + ss;
                }
                else if (text.Length == 8)
                {
                    var sh = Conversions.ToInteger(text.Substring(0, 2));
                    var sm = Conversions.ToInteger(text.Substring(3, 2));
                    var ss = Conversions.ToInteger(text.Substring(6, 2));
                    parseLengthValueRet = (sh * 3600) + (sm * 60) + ss;
                }
                else
                {
                    throw new InvalidOperationException("Unable to parse text for length.");
                }
            }
            else if (Versioned.IsNumeric(text))
            {
                // Plain numbers go through VB's ToInteger, which rounds a decimal rather than
                // failing.
                parseLengthValueRet = Conversions.ToInteger(text);
            }
            else
            {
                parseLengthValueRet = 0;
            }
            return parseLengthValueRet;
        }

        /// <summary>
        /// Goes through the string overload, so the value is read as seconds: 3661 gives 1:01:01.
        /// </summary>
        public static string ParseLength(int value)
        {
            string parseLengthRet = default;
            parseLengthRet = ParseLength(value.ToString());

            return parseLengthRet;
        }

        /// <summary>
        /// Formats a duration as days-d-h:mm:ss, h:mm:ss or mm:ss, using the shortest form that
        /// fits. Text it cannot read comes back unchanged, and null comes back as null.
        /// </summary>
        public static string ParseLength(string text)
        {
            string parseLengthRet = default;
            if (text is null)
            {
                parseLengthRet = text;
                return parseLengthRet;
            }

            // text1 drops spaces and every h, m and s so the number before a unit suffix can be
            // tested. The original text is still used to find the unit and any colon.
            var text1 = text.Replace(" ", "");
            text1 = text1.Replace("M", "").Replace("m", "").Replace("H", "").Replace("h", "").Replace("S", "").Replace("s", "");

            // for parsing a singular value (H)
            var mm = false;
            var hh = false;
            var ss = false;
            // At most one unit flag is set, chosen in the order h, H, m, M, s, S, so "1h30m" is
            // treated as hours only.
            if (text.IndexOf("h") > -1)
            {
                hh = true;
            }
            else if (text.IndexOf("H") > -1)
            {
                hh = true;
            }
            else if (text.IndexOf("m") > -1)
            {
                mm = true;
            }
            else if (text.IndexOf("M") > -1)
            {
                mm = true;
            }
            else if (text.IndexOf("s") > -1)
            {
                ss = true;
            }
            else if (text.IndexOf("S") > -1)
            {
                ss = true;
            }

            int sd = 0;
            int sh = 0;
            int sm = 0;
            int ts = 0;             // total seconds
            bool negFlag = false;
            // A bare number with no colon or unit is read as seconds and split into days, hours,
            // minutes and seconds, with the sign kept in negFlag. For example, 90061 gives 1 day,
            // 1 hour, 1 minute and 1 second, shown as 1d1:01:01.
            if (Versioned.IsNumeric(text1) && !text.Contains(':') && !ss && !mm && !hh)
            {
                ts = Conversions.ToInteger(text);
                if (ts < 0)
                {
                    negFlag = true;
                    ts = checked(0 - ts);
                }

                sd = ts / 86400;
                ts = checked(ts - (sd * 86400));
                sh = ts / 3600;
                ts = checked(ts - (sh * 3600));
                sm = ts / 60;
                ts = checked(ts - (sm * 60));
            }
            else
            {
                if (text.IndexOf(":") > -1)
                {
                    // Only minutes:seconds is handled here. An empty minutes part counts as 0, and
                    // three parts such as "1:02:03" are returned unchanged.
                    var split = Strings.Split(text, ":");
                    if (split.Length == 2)
                    {
                        if (string.IsNullOrWhiteSpace(split[0]) || Versioned.IsNumeric(split[0]))
                        {
                            if (Versioned.IsNumeric(split[1]))
                            {
                                if (!string.IsNullOrWhiteSpace(split[0]))
                                {
                                    sm = Conversions.ToInteger(split[0]);
                                }

                                ts = Conversions.ToInteger(split[1]);
                                // Overflow carries upward: "75:90" becomes 76 minutes 30 seconds,
                                // then 1 hour 16 minutes, shown as 1:16:30.
                                if (ts > 59)
                                {
                                    var m = ts / 60;
                                    ts = checked(ts - (m * 60));
                                    sm = checked(sm + m);

                                }

                                if (sm > 59)
                                {
                                    var h = sm / 60;
                                    sm = checked(sm - (h * 60));
                                    sh = checked(sh + h);
                                }
                            }
                            else
                            {
                                parseLengthRet = text;
                                return parseLengthRet;
                            }
                        }
                        else
                        {
                            parseLengthRet = text;
                            return parseLengthRet;
                        }
                    }
                    else
                    {
                        parseLengthRet = text;
                        return parseLengthRet;
                    }
                }
                else if (Versioned.IsNumeric(text1) && hh && Conversions.ToInteger(text1).Between(0, 23))
                {
                    sh = Conversions.ToInteger(text1);
                }
                else if (Versioned.IsNumeric(text1) && mm)
                {
                    // Minutes are turned into seconds and split as in the bare-number case; "90m"
                    // gives 5400 seconds, shown as 1:30:00.
                    ts = Conversions.ToInteger(text1) * 60;
                    if (ts < 0)
                    {
                        negFlag = true;
                        ts = checked(0 - ts);
                    }

                    sd = ts / 86400;
                    ts = checked(ts - (sd * 86400));
                    sh = ts / 3600;
                    ts = checked(ts - (sh * 3600));
                    sm = ts / 60;
                    ts = checked(ts - (sm * 60));
                }
                else if (Versioned.IsNumeric(text1) && ss)
                {
                    // The number is already seconds; "45s" ends up as 00:45.
                    ts = Conversions.ToInteger(text1);
                    if (ts < 0)
                    {
                        negFlag = true;
                        ts = checked(0 - ts);
                    }

                    sd = ts / 86400;
                    ts = checked(ts - (sd * 86400));
                    sh = ts / 3600;
                    ts = checked(ts - (sh * 3600));
                    sm = ts / 60;
                    ts = checked(ts - (sm * 60));
                }
                else
                {
                    parseLengthRet = text;
                    return parseLengthRet;
                }
            }

            // Days appear only when sd is above 0, and hours only when sh is above 0; otherwise
            // minutes and seconds are both padded to two digits. Values that fail the range checks
            // return the original text.
            if ((sd > 0) && sh.Between(0, 23) && sm.Between(0, 59) && ts.Between(0, 59))
            {
                parseLengthRet = string.Format("{0}{1}d{2}:{3:d2}:{4:d2}", negFlag ? "-" : "", sd, sh, sm, ts);
            }
            else if ((sh > 0) && sm.Between(0, 59) && ts.Between(0, 59))
            {
                parseLengthRet = string.Format("{0}{1}:{2:d2}:{3:d2}", negFlag ? "-" : "", sh, sm, ts);
            }
            else if (sm.Between(0, 59) && ts.Between(0, 59))
            {
                parseLengthRet = string.Format("{0}{1:d2}:{2:d2}", negFlag ? "-" : "", sm, ts);
            }
            else
            {
                parseLengthRet = text;
            }

            return parseLengthRet;
        }

        // day of week count
        public static int DayOfWeekCount(int skipWeekCount, DayOfWeek dw, DateTime startDate, DateTime endDate)
        {
            // Counts the dw days from startDate to endDate. With a positive skipWeekCount it
            // counts only every (skipWeekCount + 1)th of them.
            int dayCount;

            // increment date until it is same as dayOfWeek
            while (startDate.DayOfWeek != dw)
                startDate = Microsoft.VisualBasic.DateAndTime.DateAdd(DateInterval.Day, 1d, startDate);

            // count weeks between dates
            int weekCount;
            // A start that lands exactly on endDate counts as one occurrence.
            if (DateTime.Compare(startDate, endDate) == 0)
            {
                weekCount = 1;
            }
            else
            {
                // Monday 1 Jan 2024 to Monday 29 Jan 2024 is 28 days: 4 weeks, no remainder, plus
                // 1 for the same weekday, giving 5 Mondays. To Wednesday 31 Jan it is 30 days: 4
                // weeks plus 1 for the remainder, also 5.
                int daysApart = checked((int)Microsoft.VisualBasic.DateAndTime.DateDiff(DateInterval.Day, startDate, endDate, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1));
                weekCount = daysApart / 7;
                // if there is a remainder then add another week (stage)
                if (daysApart % 7 > 0)
                    weekCount = checked(weekCount + 1);
                // A span of whole weeks ends exactly on a dw day, which the division alone does
                // not count.
                if (startDate.DayOfWeek == endDate.DayOfWeek)
                {
                    weekCount = checked(weekCount + 1);
                }
            }

            if (skipWeekCount == 0)
            {
                // return none skipped/missing weeks 
                dayCount = weekCount;
            }
            else if (skipWeekCount > 0)
            {
                // return only those weeks worked
                var week = 1;
                var remainderCount = weekCount;
                var weeksWorked = weekCount > 0 ? 1 : 0;
                // Counts weeks 1, 1 + (skip + 1), and so on, up to weekCount. With 5 weeks and
                // skip 1, weeks 1, 3 and 5 are counted, giving 3; with no weeks, none.
                while (week < remainderCount)
                {
                    week = week + (1 + skipWeekCount);
                    if (week <= remainderCount)
                    {
                        weeksWorked = weeksWorked + 1;
                    }
                }

                dayCount = weeksWorked;
            }
            else
            {
                // A negative skipWeekCount returns 0.
                dayCount = default;
            }

            return dayCount;
        }

        // day of month count
        public static int DayOfMonthCount(int day, DateTime startDate, DateTime endDate)
        {
            // Counts the months from startDate to endDate that contain the chosen day, where 31
            // means each month's last day. Both ends are moved to an occurrence inside the range,
            // and VB's month DateDiff between them is taken.
            int domcRet = default;
            switch (day)
            {
                case 1:
                case 15:
                case 31:
                    {
                        break;
                    }

                default:
                    {
                        throw new ArgumentException("Must be either 1, 15 or 31.", "day");
                    }
            }

            DateTime dtStartDom;
            // For 31 the start is anchored to the first of startDate's month. For 1 and 15 it
            // moves forward to the next occurrence of that day, into the next month if the day has
            // already passed.
            if (day == 31)
            {
                dtStartDom = new DateTime(startDate.Year, startDate.Month, 1);
            }
            else if (startDate.Day == day)
            {
                dtStartDom = startDate;
            }
            else if (DateTime.Compare(startDate, new DateTime(startDate.Year, startDate.Month, day)) < 0)
            {
                dtStartDom = new DateTime(startDate.Year, startDate.Month, day);
            }
            else
            {
                dtStartDom = new DateTime(Microsoft.VisualBasic.DateAndTime.DateAdd(DateInterval.Month, 1d, startDate).Year, Microsoft.VisualBasic.DateAndTime.DateAdd(DateInterval.Month, 1d, startDate).Month, day);
            }

            DateTime dtEndDom;
            // For 31 the end anchor is the first of endDate's month when endDate is on or after
            // that month's last day, and otherwise the first of the previous month. For 1 and 15
            // it moves back to the latest occurrence on or before endDate.
            if (day == 31)
            {
                dtEndDom = Microsoft.VisualBasic.DateAndTime.DateAdd(DateInterval.Day, -1d, Microsoft.VisualBasic.DateAndTime.DateAdd(DateInterval.Month, 1d, new DateTime(endDate.Year, endDate.Month, 1)));
                if (DateTime.Compare(endDate, dtEndDom) < 0)
                {
                    dtEndDom = Microsoft.VisualBasic.DateAndTime.DateAdd(DateInterval.Month, -1d, new DateTime(endDate.Year, endDate.Month, 1));
                }
                else
                {
                    dtEndDom = new DateTime(endDate.Year, endDate.Month, 1);
                }
            }
            else if (endDate.Day == day)
            {
                dtEndDom = endDate;
            }
            else if (DateTime.Compare(endDate, new DateTime(endDate.Year, endDate.Month, day)) > 0)
            {
                dtEndDom = new DateTime(endDate.Year, endDate.Month, day);
            }
            else
            {
                dtEndDom = new DateTime(Microsoft.VisualBasic.DateAndTime.DateAdd(DateInterval.Month, -1d, endDate).Year, Microsoft.VisualBasic.DateAndTime.DateAdd(DateInterval.Month, -1d, endDate).Month, day);
            }

            // The count is the month difference plus 1. Day 15 from 10 Jan 2024 to 20 Mar 2024
            // anchors 15 Jan and 15 Mar: difference 2, result 3. Day 31 over the same range
            // anchors 1 Jan and 1 Feb, giving 2. With no occurrence, as for day 15 from 16 Jan to
            // 20 Jan, the anchors are 15 Feb and 15 Jan, and -1 is returned unchanged.
            domcRet = checked((int)Microsoft.VisualBasic.DateAndTime.DateDiff(DateInterval.Month, dtStartDom, dtEndDom, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1));
            if (domcRet > -1)
            {
                domcRet = checked(domcRet + 1);
            }

            return domcRet;
        }

        #endregion
    }

}
