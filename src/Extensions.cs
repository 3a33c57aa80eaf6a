/*
 * Collects stateless static helpers that the rest of the program calls directly: text encoding and
 * byte conversion, CSV and SQL literal building, date and week boundary arithmetic, range checks,
 * rounding, password-based Triple DES text encryption, and string cleanup for phone numbers, file
 * names and NUL-padded buffers. No state is shared between methods beyond the static constructor's
 * one-time encoding registration, so calls need no particular order. Several helpers lean on
 * Visual Basic runtime functions (Chr, Asc, Split, InStr, StrConv, IsDate) rather than BCL
 * equivalents, and a few delegate to Broadcast and DateAndTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

// ReSharper disable InconsistentNaming

namespace DALSATIX
{
    public static class Extensions
    {
        /// <summary>
        /// Runs once before any member of the class is used, so code-page encodings are registered
        /// before any non-Unicode character conversion here needs them.
        /// </summary>
        static Extensions() {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Reverses UuEncode: each group of four characters, offset by 32, carries three 8-bit
        /// characters. The input length is expected to be a multiple of four, as UuEncode produces,
        /// and any space padding added while encoding comes back in the result.
        /// </summary>
        public static string UuDecode(string text) {
            if (text == null) return null;

            var value = string.Empty;
            var end   = text.Length;

            for (var i = 1; i <= end; i += 4){
                value += Strings.ChrW((text[i - 1] - 32) * 4 + (text[i] - 32) / 16);
                value += Strings.ChrW((text[i] - 32) % 16 * 16 + (text[i + 1] - 32) / 4);
                value += Strings.ChrW((text[i + 1] - 32) % 4 * 64 + text[i + 2] - 32);
            }

            return value;
        }

        /// <summary>
        /// Pads the text with spaces to a multiple of three, then splits each three characters into
        /// four 6-bit values shifted up by 32. Example "Cat" (67, 97, 116) gives 48, 86, 37, 84,
        /// that is "0V%T".
        /// </summary>
        public static string UuEncode(string text) {
            if (text == null) return null;

            var value = string.Empty;

            if (text.Length % 3 != 0){ text += new string(' ', 3 - text.Length % 3); }

            var end = text.Length;

            for (var i = 1; i <= end; i += 3){
                value += Strings.ChrW(text[i - 1] / 4 + 32);
                value += Strings.ChrW(text[i - 1] % 4 * 16 + text[i] / 16 + 32);
                value += Strings.ChrW(text[i] % 16 * 4 + text[i + 1] / 64 + 32);
                value += Strings.ChrW(text[i + 1] % 64 + 32);
            }

            return value;
        }

        /// <summary>
        /// Extension counterpart of IsNullOrEmpty, so null counts as empty.
        /// </summary>
        public static bool NotEmpty(this string value) {
            return !IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty(this string value) {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(string value) {
            return string.IsNullOrWhiteSpace(value);
        }

        public static System.DateTime ToFirstDayOfMonth(System.DateTime value) {
            var year  = value.Year;
            var month = value.Month;

            return new System.DateTime(year, month, 1);
        }

        /// <summary>
        /// DaysInMonth accounts for leap years, so February 2024 ends on the 29th; the time of day
        /// is dropped.
        /// </summary>
        public static System.DateTime ToLastDayOfMonth(System.DateTime value) {
            var year  = value.Year;
            var month = value.Month;
            var day   = System.DateTime.DaysInMonth(year, month);

            return new System.DateTime(year, month, day);
        }

        /// <summary>
        /// Maps each byte to one character through the Visual Basic Chr function; ToBytes is its
        /// inverse for characters that fit in a byte.
        /// </summary>
        public static string ToAsc(byte[] bytes) {
            var value = "";
            var end   = bytes.Length - 1;

            for (var i = 0; i <= end; i++){ value += Strings.Chr(bytes[i]); }

            return value;
        }

        public static byte[] ToBytes(string text) {
            var bytes = new byte[text.Length];
            var end   = text.Length - 1;

            for (var i = 0; i <= end; i++){ bytes[i] = (byte) Strings.Asc(text[i]); }

            return bytes;
        }

        /// <summary>
        /// Splits on spaces with the Visual Basic Split function; null, empty or whitespace-only
        /// text returns null rather than an empty array.
        /// </summary>
        public static string FirstWord(string text) {
            return string.IsNullOrWhiteSpace(text) ? null : Strings.Split(text)[0];
        }

        public static string[] Words(string text) {
            return string.IsNullOrWhiteSpace(text) ? null : Strings.Split(text);
        }

        /// <summary>
        /// Replaces the first space that comes after more than 40 characters on the current line
        /// with CRLF, so long text wraps near 40 columns. Existing CR or LF characters are kept and
        /// restart the count.
        /// </summary>
        public static string FormatForMessageBox(string text) {
            var value = "";
            var len   = 0;

            foreach (var ch in text){
                len += 1;
                
                if ((ch.ToString() == "\r") | (ch.ToString() == "\n")){ value += ch; len =  0; }
                else if ((len > 40) & (ch == ' ')){ value          += "\r\n"; len = 0; }
                else                              { value          += ch; }
            }

            return value;
        }

        /// <summary>
        /// Follows the InnerException chain to its deepest exception, or returns the input when it
        /// has no inner exception.
        /// </summary>
        public static Exception RootException(Exception exception) {
            if (exception == null) return null;

            var e = exception;

            if (e.InnerException == null) return e;

            while (e.InnerException != null){ e = e.InnerException; }

            return e;
        }

        /// <summary>
        /// Writes a header line of column captions, then one line per row. Captions are quoted only
        /// when they hold a comma.
        /// </summary>
        public static string ToCsv(DataTable table){
            var val = "";
            var hdr = "";

            foreach (DataColumn col in table.Columns){ hdr += $"{(hdr.Length > 0 ? "," : "")}{(col.Caption.IndexOf(",") > -1 ? $"{'\"'}{col.Caption}{'\"'}" : col.Caption)}"; }

            val += $"{(val.Length > 0 ? "\r\n" : "")}{hdr}";

            foreach (DataRow row in table.Rows){
                val += "\r\n";

                var end = table.Columns.Count - 1;

                for (var i = 0; i <= end; i++){
                    var needs = false;
                    var cell  = row[i].ToString();

                    // Embedded quotes are doubled and force quoting, as does a comma; DBNull cells
                    // become empty fields.
                    if (cell.IndexOf('\"') > -1){ cell = cell.Replace("\"", "\"\""); needs = true; }
                    if (cell.IndexOf(",")  > -1){ needs = true; }

                    if (needs){ cell = $"{'\"'}{cell}{'\"'}"; }
                    
                    // Line breaks become "{br}" so every row stays on one line; CRLF is replaced
                    // first so a pair becomes one marker, not two. Example "a\r\nb" becomes
                    // "a{br}b".
                    if (cell.IndexOf("\r\n") > -1){ cell = cell.Replace("\r\n", "{br}"); }
                    
                    if (cell.IndexOf("\n") > -1){ cell   = cell.Replace("\n", "{br}"); }
                    
                    if (cell.IndexOf("\r") > -1){ cell   = cell.Replace("\r", "{br}"); }

                    val += $"{(i > 0 ? "," : "")}{cell}";
                }
            }

            return val;
        }

        /// <summary>
        /// Joins the numbers with commas, dropping repeats first when distinct is set; an empty
        /// list gives an empty string.
        /// </summary>
        public static string ToCsv(List<int> list, bool distinct){
            var    val  = "";
            List<int> temp = list;

            if (distinct) {
                temp = list.Distinct().ToList();
            }

            foreach (var item in temp){
                if (!string.IsNullOrWhiteSpace(val)){ val += $",{item}"; }
                else                                { val =  item.ToString(); }
            }

            return val;
        }

        public static string ToCsv(List<long> list, bool distinct) {
            var    val = "";
            List<long> temp = list;

            if (distinct) {
                temp = list.Distinct().ToList();
            }

            foreach (var item in temp){
                if (!string.IsNullOrWhiteSpace(val)){ val += $",{item}"; }
                else                                { val =  item.ToString(); }
            }

            return val;
        }

        /// <summary>
        /// An empty list gives an empty string, whereas the string[] overload below gives null.
        /// </summary>
        public static string ToCsv(List<string> list){
            string val = null;

            foreach (var item in list){
                if (val != null){ val += $",{item}"; }
                else            { val =  item; }
            }

            return val ?? "";
        }

        public static string ToCsv(string[] list){
            string val = null;

            foreach (var item in list){
                if (val != null) { val += $",{item}"; }
                else             { val =  item; }
            }

            return val;
        }

        /// <summary>
        /// A null item yields an empty field. While val is still empty, nothing is prefixed, so
        /// leading nulls leave no trace: [null, d] gives just d.
        /// </summary>
        public static string ToCsv(List<System.DateTime?> list) {
            var val = "";

            foreach (var item in list){
                if (!string.IsNullOrWhiteSpace(val)){ val += $",{item}"; }
                else                                { val =  item.ToString(); }
            }

            return val;
        }

        /// <summary>
        /// Text that is not a date comes back unchanged. Otherwise hour and two-digit minute get a
        /// one-letter suffix, e.g. 13:05 gives "1:05p", 9:30 gives "9:30a", 0:00 gives "12:00a" and
        /// 12:00 gives "12:00p".
        /// </summary>
        public static string TwelveHourTime(string text) {
            if (!Information.IsDate(text)) return text;

            string value = text;

            var dt = Conversions.ToDate(value);

            var h  = dt.Hour;
            var m  = dt.Minute;
            var pm = true;

            switch (h) {
                case  0: h  = 12; break;
                case 12: pm = false; break;
                default: {
                    if (h > 12){
                        h  -= 12;
                        pm =  false;
                    }

                    break;
                }
            }

            value = $"{h}:{m:d2}{(pm ? "a" : "p")}";

            return value;
        }

        /// <summary>
        /// Keeps the date and sets 23:59:59 with zero milliseconds.
        /// </summary>
        public static System.DateTime ToEndOfDay(System.DateTime value) {
            return new System.DateTime(value.Year, value.Month, value.Day, 23, 59, 59);
        }

        /// <summary>
        /// Weeks start on Monday, and the time of day is preserved. Example: a Wednesday (DayOfWeek
        /// 3) goes back 3 days and forward 1 to Monday; a Sunday goes back 6 days to the Monday
        /// before it.
        /// </summary>
        public static System.DateTime WeekStart(System.DateTime value) {
            return value.DayOfWeek == DayOfWeek.Sunday ? value.AddDays(-6) : value.AddDays(0 - (int) value.DayOfWeek).AddDays(1);
        }

        public static System.DateTime WeekEnd(System.DateTime value) {
            return WeekStart(value).AddDays(6);
        }

        public static System.DateTime BroadcastWeekStart(this System.DateTime value) {
            // Steps back (DayOfWeek + 6) % 7 days: Monday steps back 0, Sunday steps back 6,
            // matching WeekStart.
            value = value.AddDays(0 - ((int) value.DayOfWeek + 6) % 7);
            return value;
        }

        public static System.DateTime BroadcastWeekEnd(System.DateTime value) {
            return BroadcastWeekStart(value).AddDays(6);
        }

        public static System.DateTime BroadcastMonthStart(System.DateTime value) {
            return Broadcast.MonthStartDate(value);
        }

        public static System.DateTime BroadcastMonthEnd(System.DateTime value) {
            return Broadcast.MonthEndDate(value);
        }

        /// <summary>
        /// Null stays null; otherwise the decimal text of the number is handed to
        /// DateAndTime.ParseLength.
        /// </summary>
        public static string ToTimeString(int? value) {
            return value == null ? null : DateAndTime.ParseLength(value.ToString());
        }

        public static string ToTimeString(int value) {
            return DateAndTime.ParseLength(value.ToString());
        }

        /// <summary>
        /// Maps a 0 to 23 hour to the 12-hour dial: 0 gives 12, 12 stays 12, 15 gives 3. Values
        /// outside the range throw ArgumentException.
        /// </summary>
        public static int ToTwelveHourClock(int value) {
            if (!Between(value, 0, 23))
                throw new ArgumentException($"Allowed range of {nameof(value)} between 0 and 23.", nameof(value));

            int val;

            switch (value) {
                case 0:
                    val = 12;

                    break;

                default:
                    val = value > 12 ? value - 12 : value;

                    break;
            }

            return val;
        }

        /// <summary>
        /// Returns a deferred LINQ query, so the filter runs only when the result is enumerated.
        /// With inclusive off, both endpoints are excluded.
        /// </summary>
        public static IEnumerable<T> Between<T>(IEnumerable<T> listToQuery, T start, T end, bool inclusive = true) where T : IComparable {
            IEnumerable<T> data;

            if (inclusive) {
                data = listToQuery.Where(x => x.CompareTo(start) >= 0 && x.CompareTo(end) <= 0);
            }
            else {
                data = listToQuery.Where(x => x.CompareTo(start) > 0 && x.CompareTo(end) < 0);
            }

            return data;
        }

        /// <summary>
        /// Operators.CompareString with false uses binary (ordinal) comparison, not culture-aware
        /// text comparison.
        /// </summary>
        public static bool Between(string value, string min, string max) {
            return Operators.CompareString(value, min, false) >= 0 && Operators.CompareString(value, max, false) <= 0;
        }

        public static bool Between(char value, char min, char max) {
            return value >= min && value <= max;
        }

        internal static bool Between(short value, short min, short max) {
            return value >= min && value <= max;
        }

        public static bool Between(this int value, int min, int max) {
            return value >= min && value <= max;
        }

        /// <summary>
        /// A null value makes both lifted comparisons false, so the result is false.
        /// </summary>
        public static bool Between(int? value, int min, int max) {
            return value >= min && value <= max;
        }

        public static bool Between(long value, long min, long max) {
            return value >= min && value <= max;
        }

        public static bool Between(float value, float min, float max) {
            return value >= min && value <= max;
        }

        public static bool Between(double value, double min, double max) {
            return value >= min && value <= max;
        }

        public static bool Between(this System.DateTime value, System.DateTime min, System.DateTime max) {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }

        public static bool Between(TimeSpan value, TimeSpan min, TimeSpan max) {
            return value >= min && value <= max;
        }

        /// <summary>
        /// Null is compared as MinValue against min and as MaxValue against max, so it passes only
        /// when min is MinValue and max is MaxValue.
        /// </summary>
        public static bool Between(System.DateTime? value, System.DateTime min, System.DateTime max) {
            return (value ?? System.DateTime.MinValue) >= min && (value ?? System.DateTime.MaxValue) <= max;
        }

        /// <summary>
        /// Rounds half away from zero to the given number of decimals by adding ±0.5 at the scaled
        /// position and truncating. Example: 2.345 with 2 decimals gives 234.5 + 0.5 = 235, then
        /// 2.35; -2.345 gives -2.35. Zero returns 0 directly.
        /// </summary>
        public static decimal RoundSql(decimal value, int decimals) {
            return decimal.Compare(value, 0M) == 0 ? default : Conversion.Fix(value * (decimal) Math.Pow(10, decimals) + 0.5M * Math.Sign(value)) / (decimal) Math.Pow(10, decimals);
        }

        /// <summary>
        /// Wraps the value in single quotes, doubling embedded ones; a null value throws.
        /// </summary>
        public static string ToSql(string value) {
            return $"\'{value.Replace("\'", "\'\'")}\'";
        }

        public static string ToSql(System.DateTime value) {
            // A date of 0001-01-01 is treated as a time-only value and gives just "HH:mm:ss.000".
            // Milliseconds are always written as .000.
            return value.Year == 1 && value.Month == 1 && value.Day == 1 ? $"{value.Hour:d2}:{value.Minute:d2}:{value.Second:d2}.000" : $"{value.Year:d4}-{value.Month:d2}-{value.Day:d2} {value.Hour:d2}:{value.Minute:d2}:{value.Second:d2}.000";
        }

        /// <summary>
        /// Moves the time of day onto 1900-01-01, dropping milliseconds.
        /// </summary>
        public static System.DateTime ToSqlTime(System.DateTime value) {
            return new System.DateTime(1900, 1, 1, value.Hour, value.Minute, value.Second);
        }

        public static string ToExcelDateTime(System.DateTime value) {
            // A date of 0001-01-01 or 1899-12-30 is written as a time on 1899-12-31; other values
            // are written as full ISO-style date and time with .000 milliseconds.
            return value is { Year: 1, Month: 1, Day: 1 } or { Year: 1899, Month: 12, Day: 30 } ? $"1899-12-31T{value.Hour:d2}:{value.Minute:d2}:{value.Second:d2}.000" : $"{value.Year:d4}-{value.Month:d2}-{value.Day:d2}T{value.Hour:d2}:{value.Minute:d2}:{value.Second:d2}.000";
        }

        public static void Print(string text) {
            Console.WriteLine(text);
        }

        public static string DoubleApostrophe(string text) {
            return text?.Replace("'", "\'\'");
        }

        public static string WrapApostrophe(string text) {
            return $"{'\''}{text}{'\''}";
        }

        public static string Quote(string text) {
            // Embedded double quotes become single quotes so the result contains quotes only at
            // its ends.
            if (text.IndexOf('\"') > -1){ text = text.Replace("\"", "\'"); }

            return $"{'\"'}{text}{'\"'}";
        }

        public static string TrimWithMaxLength(string text, int length) {
            // Truncates before trimming, so "  abc  " with length 4 becomes "  ab" and then "ab";
            // null stays null.
            return text?.Length > length ? text[..length].Trim() : text?.Trim();
        }

        public static string RemoveCrLf(string text) {
            // Only CRLF pairs are replaced; a lone CR or LF is left in place.
            return text?.IndexOf("\r\n") > -1 ? text.Replace("\r\n", " ") : text;
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of the value with Triple DES and returns Base64.
        /// TripleDESDecode recovers the text only when given the same key string, because both
        /// derive the cipher key the same way.
        /// </summary>
        public static string TripleDESEncode(string value, string key) {
            if (!OperatingSystem.IsWindows()){ throw new InvalidOperationException("Only works on Windows."); }

            string val;
            TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider(){IV = new byte[8]};

            using (DES) {
                using PasswordDeriveBytes PDB = new PasswordDeriveBytes(key, Array.Empty<byte>());

                // The key string is turned into a 128-bit cipher key by CryptDeriveKey with the
                // algorithm and hash names shown.
                DES.Key = PDB.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);

                using (MemoryStream ms = new MemoryStream(value.Length * 2)){
                    using (CryptoStream encStream = new CryptoStream(ms, DES.CreateEncryptor(), CryptoStreamMode.Write)){
                        var plainTextBytes = Encoding.UTF8.GetBytes(value);
                        
                        encStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                        // FlushFinalBlock writes the last padded block into ms; the stream length
                        // read next would be short without it.
                        encStream.FlushFinalBlock();
                        
                        var encryptedBytes = new byte[ms.Length];
                        
                        // The stream must be rewound to position 0 before reading back what the
                        // encryptor wrote.
                        ms.Position = 0L;
                        ms.Read(encryptedBytes, 0, (int) ms.Length);
                        encStream.Close();
                        
                        val = Convert.ToBase64String(encryptedBytes);

                        return val;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of TripleDESEncode: Base64 text in, decrypted bytes read as UTF-8 out. A wrong
        /// key or damaged input makes the decryptor throw or return garbled text.
        /// </summary>
        public static string TripleDESDecode(string value, string key) {
            if (!OperatingSystem.IsWindows()){ throw new InvalidOperationException("Only works on Windows."); }

            string val;
            TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider(){IV = new byte[8]};

            using (DES) {
                using PasswordDeriveBytes PDB = new PasswordDeriveBytes(key, Array.Empty<byte>());

                DES.Key = PDB.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);

                using (MemoryStream ms = new MemoryStream(value.Length)){
                    using (var encStream = new CryptoStream(ms, DES.CreateDecryptor(), CryptoStreamMode.Write)){
                        var enc = Convert.FromBase64String(value);
                        
                        encStream.Write(enc, 0, enc.Length);
                        encStream.FlushFinalBlock();
                        
                        var decryptedBytes = new byte[ms.Length];
                        
                        ms.Position = 0L;
                        ms.Read(decryptedBytes, 0, (int) ms.Length);
                        encStream.Close();
                        
                        val = Encoding.UTF8.GetString(decryptedBytes);

                        return val;
                    }
                }
            }
        }

        /// <summary>
        /// Lowercases the input and strips punctuation, spaces, "ext", "/" and "or" only to test
        /// whether a number remains; the returned text is built from the lowercased original.
        /// Returns null when nothing remains.
        /// </summary>
        public static string FixPhoneNumber(string value) {
            value = value.ToLower();

            var phone = value.Replace("(", "").Replace(")", "").Replace("-", "").Replace("ext", "").Replace(" ", "").Replace("/", "").Replace("or", "");
            if (phone.Length == 0){ return null; }

            if (Versioned.IsNumeric(phone)){
                // A trailing "ext" with no digits after it is dropped and the result capped at 14
                // characters; otherwise "ext" becomes "x".
                if (Strings.Right(value, 3) == "ext"){
                    value = Strings.Trim(Strings.Left(value, Strings.Len(value) - 3));
                    if (Strings.Len(value) > 14){ value = Strings.Left(value, 14); }
                }
                else { value = value.Replace("ext", "x"); }

                // InStr is 1-based, so Left(value, at - 1) keeps everything before the first "/"
                // (and, below, before the first "or").
                var at = Strings.InStr(value, "/");
                if (at > 0){ value = Strings.Left(value, at - 1); }

                at = Strings.InStr(value, "or");
                if (at > 0){ value = Strings.Left(value, at - 1); }

                return value;
            }
            else { return value; }
        }

        public static string FilterFilenameChars(string path) {
            return FilterFilenameChars(path, null);
        }

        /// <summary>
        /// Replaces each invalid path character and then each invalid file-name character with the
        /// substitute; a null substitute removes them.
        /// </summary>
        public static string FilterFilenameChars(string path, string substitute) {
            if (path == null) return null;

            if (substitute == null) { substitute = ""; }

            foreach (var ch in Path.GetInvalidPathChars()){
                if (path.IndexOf(ch) > -1){ path = path.Replace(ch.ToString(), substitute); }
            }

            foreach (var ch in Path.GetInvalidFileNameChars()){
                if (path.IndexOf(ch) > -1){ path = path.Replace(ch.ToString(), substitute); }
            }

            return path;
        }

// NOTE: not compatible to osx/linux datasets.
        public static string ToProperCase(string text) {
            return !OperatingSystem.IsWindows() ? text : (text != null ? Strings.StrConv(text, VbStrConv.ProperCase) : null);
        }

        /// <summary>
        /// Keeps only the text before the first NUL, trims it, and returns null when nothing but
        /// whitespace is left.
        /// </summary>
        public static string TrimZ(string text) {
            if (text == null) return null;

            var strIndex = text.IndexOf('\0');
            if      (strIndex == 0) { text = ""; }
            else if (strIndex > 0) { text = text[..text.IndexOf('\0')]; }

            text = text.Trim();

            return string.IsNullOrWhiteSpace(text) ? null : text;
        }
    }
}
