using System;

namespace Nokia.SpamFilter.DataAccess
{
    /// <summary>
    /// Picks the time label of a list row; both compare local calendar days.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static bool WithinToday(this DateTime dateTime)
        {
            return dateTime.Date == DateTime.Today;
        }

        /// <summary>
        /// Today or one of the six days before it, so the weekday name is unambiguous.
        /// </summary>
        public static bool WithinWeek(this DateTime dateTime)
        {
            return dateTime.Date <= DateTime.Today && dateTime.Date > DateTime.Today.AddDays(-7);
        }
    }
}
