/*
 * Turns a message timestamp into short display text based on the local calendar day: the clock
 * time for today, the shared yesterday text for the day before, and day plus short month
 * otherwise. Values that are not DateTime pass through unchanged.
 */
using System;
using System.Globalization;
using SharedResources.Resources;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.BindingConverters
{
    public class AdministrationMessageWritteAtValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime time)
            {
                string written;
                // Compares local calendar dates, not elapsed hours, so a message from 23:50 read
                // at 00:10 counts as one day old. A future date gives a negative count and falls
                // to the day-month format.
                var days = DateTime.Now.Date - time.ToLocalTime().Date;

                if (days.Days == 0)
                {
                    written =
                        time.ToLocalTime().ToString("HH:mm");
                }
                else if (days.Days == 1)
                {
                    written = SharedResource.TextYesterday;
                }
                else
                {
                    written =  time.ToLocalTime().ToString("d MMM");
                }
                return written;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
