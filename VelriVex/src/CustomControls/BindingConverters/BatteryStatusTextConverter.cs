/*
 * Turns a bound BatteryStatus into warning text from the shared resources. The TextMode given to
 * the constructor picks the wording: Lock mode uses the lock strings and Client mode the client
 * strings. There are two warnings, one for Discharged and one shared by Acute and Critical.
 */
using System;
using System.Globalization;
using SharedResources.Resources;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace VelriVex.CustomControls.BindingConverters
{
    public class BatteryStatusTextConverter : IValueConverter
    {
        /// <summary>
        /// Set once in the constructor and never changed, so one instance always produces a single
        /// wording; showing both wordings takes two instances.
        /// </summary>
        private readonly BatteryStatusTextConverter.TextMode currentTextMode;
        public enum TextMode
        {
            Client,
            Lock,
        }

        public BatteryStatusTextConverter(TextMode textMode)
        {
            currentTextMode = textMode;
        }

        /// <summary>
        /// Only Discharged and Acute/Critical produce text. Null or any other status gives an
        /// empty string. A non-null value that is not a BatteryStatus throws on the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            var batteryStatus = ((BatteryStatus)value);

            if (batteryStatus == BatteryStatus.Discharged)
            {
                // If the mode is neither Lock nor Client, as with an int cast to TextMode, both
                // branches are skipped and the call falls through to the empty string at the end.
                if (currentTextMode == TextMode.Lock)
                {
                    return SharedResource.TextLockBatteryIsDischarged;
                }
                else if (currentTextMode == TextMode.Client)
                {
                    return SharedResource.TextClientLockBatteryIsDischarged;
                }
            }
            else if (batteryStatus == BatteryStatus.Acute || batteryStatus == BatteryStatus.Critical)
            {
                if (currentTextMode == TextMode.Lock)
                {
                    return SharedResource.TextLockBatteryStatusCritical;
                }
                else if (currentTextMode == TextMode.Client)
                {
                    return SharedResource.TextClientLockBatteryStatusCritical;
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
