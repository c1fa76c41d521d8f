/*
 * Returns the first value from a multi-binding that is a non-empty string, checked in binding
 * order, as a message signature. If no value qualifies, including when every value is null or not
 * a string, it returns an empty string.
 */
using System;
using System.Globalization;

namespace QuabeLio.CustomControls.BindingConverters
{
    public class AdministrationMessageSignatureValueConverter: Xamarin.Forms.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var s in values)
            {
                if (s is string name && !string.IsNullOrEmpty(name))
                {
                    return name;
                }
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
