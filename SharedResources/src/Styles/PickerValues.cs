using System.Collections.Generic;
using System.Linq;

namespace SharedResources.Styles
{
    /// <summary>
    /// Item lists for pickers. The hour, minute and quantity lists start at 0, so an item's index
    /// is its value; the day list starts at 1, so index 0 is day 1.
    /// </summary>
    public static class PickerValues
    {
        /// <summary>
        /// Days of a month, "1" to "31".
        /// </summary>
        public static IEnumerable<string> DayValues => Enumerable.Range(1, 31).Select(day => day.ToString());

        /// <summary>
        /// Hours of a day, "00 h" to "23 h".
        /// </summary>
        public static IEnumerable<string> HourValues => Enumerable.Range(0, 24).Select(hour => $"{hour:00} h");

        /// <summary>
        /// Minutes of an hour, "00 m" to "59 m".
        /// </summary>
        public static IEnumerable<string> MinValues => Enumerable.Range(0, 60).Select(minute => $"{minute:00} m");

        /// <summary>
        /// Quantities "0" to "99".
        /// </summary>
        public static IEnumerable<string> QuantityValues => Enumerable.Range(0, 100).Select(quantity => quantity.ToString());
    }
}
