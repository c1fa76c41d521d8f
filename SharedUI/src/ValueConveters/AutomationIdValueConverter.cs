/*
 * Picks one of three paths by which constructor built it: a single converter for one binding, a
 * multi converter for a MultiBinding, or a format string filled with the bound values,
 * concatenating them if none was given. Each path ends in ToAutomationId, so every result is a
 * string with spaces turned into dashes, or null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SharedUI.ValueConveters
{
    /// <summary>
    /// Turns bound values into an AutomationId the way SetAutomationId writes ids (spaces become
    /// dashes). A single value first goes through the given converter; several values (a
    /// MultiBinding) go through the given multi converter, or else fill the automation id as a
    /// format string.
    /// </summary>
    public class AutomationIdValueConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Null when built from the string constructor; single-value Convert then passes the value
        /// on unchanged.
        /// </summary>
        private readonly IValueConverter valueConverter;

        private readonly IMultiValueConverter multiValueConverter;

        private readonly string automationId;

        public AutomationIdValueConverter(IValueConverter valueConverter)
        {
            this.valueConverter = valueConverter;
        }

        public AutomationIdValueConverter(string automationId, IMultiValueConverter multiValueConverter = null)
        {
            this.automationId = automationId;
            this.multiValueConverter = multiValueConverter;
        }

        /// <summary>
        /// Same as the string constructor, with the arguments in the other order.
        /// </summary>
        public AutomationIdValueConverter(IMultiValueConverter multiValueConverter, string automationId) : this(automationId, multiValueConverter)
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object converted = this.valueConverter != null ? this.valueConverter.Convert(value, targetType, parameter, culture) : value;
            return ToAutomationId(converted);
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (this.multiValueConverter != null)
            {
                return ToAutomationId(this.multiValueConverter.Convert(values, targetType, parameter, culture));
            }

            // The multi converter wins over the format string when both were given.
            if (!string.IsNullOrEmpty(this.automationId))
            {
                // For example, "Row {0} {1}" with values 3 and "a" gives "Row 3 a", then
                // "Row-3-a"; a placeholder index past the last value makes string.Format throw
                // FormatException.
                return ToAutomationId(string.Format(culture, this.automationId, values ?? Array.Empty<object>()));
            }

            // Null elements add nothing to the concatenation; a null array gives null.
            return ToAutomationId(values == null ? null : string.Concat(values));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static string ToAutomationId(object value)
        {
            // Only plain spaces are replaced; tabs and other whitespace stay as they are.
            return value?.ToString()?.Replace(" ", "-");
        }
    }
}
