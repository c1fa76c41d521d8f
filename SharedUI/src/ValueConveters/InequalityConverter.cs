using System;
using System.Globalization;
using Xamarin.Forms;

namespace SharedUI.ValueConveters
{
    /// <summary>
    /// True when the bound value differs from the converter parameter, for example a count that is
    /// not 0.
    /// </summary>
    public class InequalityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !EqualityConverter.AreEqual(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
