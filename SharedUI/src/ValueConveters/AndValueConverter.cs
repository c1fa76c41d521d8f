using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace SharedUI.ValueConveters
{
    /// <summary>
    /// For a MultiBinding: true only when every bound value is true.
    /// </summary>
    public class AndValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values != null && values.Length > 0 && values.All(value => value is bool boolValue && boolValue);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
