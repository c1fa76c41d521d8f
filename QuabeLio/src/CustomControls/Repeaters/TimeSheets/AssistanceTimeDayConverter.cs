using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.TimeSheets
{
    /// <summary>
    /// Converter to converter the DayValue between zero and one based index
    /// </summary>
    internal class AssistanceTimeDayConverter : IValueConverter
    {
        /// <summary>
        /// Shifts the day value down by one, so a stored day of 1 maps to picker index 0 and 7 maps
        /// to 6; ConvertBack adds the one back.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-integer value throws here, so the bound property must always hold an
            // int.
            int dayvalue = (int)value;
            return dayvalue - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int dayvalue = (int)value;
            return dayvalue + 1;
        }
    }
}
