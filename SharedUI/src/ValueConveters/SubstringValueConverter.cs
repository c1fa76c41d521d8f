using System;
using System.Globalization;
using Xamarin.Forms;

namespace SharedUI.ValueConveters
{
    /// <summary>
    /// Shortens a text to the number of characters given as the converter parameter; a shorter text,
    /// or no length, leaves it whole.
    /// </summary>
    public class SubstringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value?.ToString();
            if (text == null || parameter == null)
            {
                return text;
            }

            int length = System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);
            return text.Length > length ? text.Substring(0, length) : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
