using System;
using System.Globalization;
using Xamarin.Forms;

namespace SharedUI.ValueConveters
{
    /// <summary>
    /// True when the bound value equals the converter parameter, for example a selected segment
    /// index against the index of the layout to show. Values of different types are compared by
    /// their text.
    /// </summary>
    public class EqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return AreEqual(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        internal static bool AreEqual(object value, object parameter)
        {
            if (Equals(value, parameter))
            {
                return true;
            }

            if (value == null || parameter == null)
            {
                return false;
            }

            return string.Equals(System.Convert.ToString(value, CultureInfo.InvariantCulture), System.Convert.ToString(parameter, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }
    }
}
