using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace SharedUI.ValueConveters
{
    /// <summary>
    /// For a MultiBinding: true when at least one bound value is true.
    /// </summary>
    public class OrValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values != null && values.Any(value => value is bool boolValue && boolValue);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
