namespace Utility
{
    /// <summary>
    /// Day counts from one scheduled scan to the next, used to skip a monthly scan.
    /// </summary>
    public static class CalendarUtility
    {
        /// <summary>
        /// Days from the date to the same day of the next month. A day that the next month lacks
        /// becomes its last day: from January 31 it is 28 or 29 days.
        /// </summary>
        public static int CalculateDaysToNextMonth(DateTime baseDate)
        {
            return (baseDate.Date.AddMonths(1) - baseDate.Date).Days;
        }

        /// <summary>
        /// Days from the date to the given weekday of the next month, in the given week of that month
        /// (1 to 5; weekday 0 to 6 from Sunday, 7 also Sunday). The fifth week means the last such
        /// weekday when the month has only four. Returns 0 for a week ordinal outside 1 to 5.
        /// </summary>
        public static int CalculateDaysToNextMonthlyDate(DateTime baseDate, int weekOrdinalOfMonth, int weekdayOfMonth)
        {
            if (weekOrdinalOfMonth < 1 || weekOrdinalOfMonth > 5)
            {
                return 0;
            }

            var firstOfNextMonth = new DateTime(baseDate.Year, baseDate.Month, 1).AddMonths(1);
            var weekday = (DayOfWeek)(weekdayOfMonth % 7);
            int daysToFirstWeekday = ((int)weekday - (int)firstOfNextMonth.DayOfWeek + 7) % 7;
            var target = firstOfNextMonth.AddDays(daysToFirstWeekday + 7 * (weekOrdinalOfMonth - 1));
            if (target.Month != firstOfNextMonth.Month)
            {
                target = target.AddDays(-7);
            }

            return (target - baseDate.Date).Days;
        }
    }
}
