// Stand-in for the maker's framework: the date helpers the program uses.
using System;

namespace JalvaTor.Framework.util
{
    public static class DateUtil
    {
        public static DateTime Get3YearsAgo()
        {
            return DateTime.Today.AddYears(-3);
        }

        /// <summary>The last day of the current quarter, 23:59:59.</summary>
        public static DateTime GetEndOfCurrentQuarter()
        {
            DateTime today = DateTime.Today;
            DateTime quarterStart = new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1);
            return quarterStart.AddMonths(3).AddSeconds(-1);
        }

        public static DateTime BeginOfDay(DateTime date)
        {
            return date.Date;
        }

        /// <summary>The last digit of the current year, the year digit of reference numbers.</summary>
        public static string GetLastNumOfYear()
        {
            return (DateTime.Today.Year % 10).ToString();
        }
    }
}
