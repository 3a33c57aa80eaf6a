/*
 * Shows the library on three jobs and prints each result to the console: the broadcast month
 * around today, lengths and clock times parsed into normalised text, and values read from INI
 * text.
 */
using System;
using DALSATIX;
using DALSATIX.Data;

namespace DALSATIX.Example
{
    public static class Program
    {
        public static void Main()
        {
            // the broadcast month that holds today
            DateTime today = DateTime.Today;
            // The month name and year come from the broadcast calendar, so on the last days of
            // December this can print January of the next year.
            Console.WriteLine($"Broadcast {Broadcast.MonthName(today)} {Broadcast.Year(today)}: {Broadcast.MonthStartDate(today):yyyy-MM-dd} to {Broadcast.MonthEndDate(today):yyyy-MM-dd}");

            // lengths and clock times
            Console.WriteLine($"\"90m\" is {DateAndTime.ParseLength("90m")}, \"1:30\" is {DateAndTime.ParseLengthValue("1:30")} seconds, \"230p\" is {DateAndTime.ParseTime("230p")}");

            // an INI read
            var ini = new Ini("[Show]\r\nName=Morning News ; the title\r\nLength=30:00");
            // Ini lookups ignore case, so lowercase "show" and "name" find [Show] and Name, and
            // the inline ';' comment is dropped from the value; "30:00" is read as minutes and
            // seconds, 1800.
            Console.WriteLine($"{ini.Read("show", "name")} runs {DateAndTime.ParseLengthValue(ini.Read("show", "length"))} seconds");
        }
    }
}
