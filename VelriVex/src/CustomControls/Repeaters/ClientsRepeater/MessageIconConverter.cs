/*
 * Chooses the messages icon from a bound AnyMessageUnread flag: true gives one glyph in
 * BlueMonday, and false or null gives another glyph in PidgeonGray.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VelriVex.CustomControls.Repeaters.ClientsRepeater
{
    public class MessageIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is treated like false and gets the same gray glyph.
            if (value == null)
            {
                return SharedUI.SharedControls.LoadIconAsSource("\uE947", SharedResources.Styles.SharedStyles.PidgeonGray, 24);
            }
            // This is an unboxing cast, so any non-null value that is not a bool throws
            // InvalidCastException.
            bool anyUnreadMessages = (bool)value;
            if (anyUnreadMessages)
            {
                return SharedUI.SharedControls.LoadIconAsSource("\uE946", SharedResources.Styles.SharedStyles.BlueMonday, 24);
            }
            else
            {
                return SharedUI.SharedControls.LoadIconAsSource("\uE947", SharedResources.Styles.SharedStyles.PidgeonGray, 24);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
