using System;
using System.Globalization;
using Xamarin.Forms;

namespace SharedUI.ValueConveters
{
    /// <summary>
    /// Inverts a bool, both ways; a value that is not a bool counts as false.
    /// </summary>
    public class NotValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool boolValue && boolValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool boolValue && boolValue);
        }
    }
}
