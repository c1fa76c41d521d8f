/*
 * Converts a bound BatteryStatus into the color of a battery indicator stripe: red for a
 * discharged battery, otherwise the background color, so the stripe blends into the cell.
 */
using System;
using System.Globalization;
using SharedResources.Styles;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace VelriVex.CustomControls.BindingConverters
{
    public class BatteryStatusFrameColorConverter : IValueConverter
    {
        public BatteryStatusFrameColorConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing status is treated like a healthy one.
            if (value == null)
                return SharedStyles.BackgroundColor;

            // This is an unboxing cast, so a non-null value that is not a BatteryStatus throws
            // InvalidCastException.
            var batteryStatus = (BatteryStatus)value;

            // Only Discharged turns the stripe red. Acute and Critical still leave it
            // background-colored.
            if (batteryStatus == BatteryStatus.Discharged)
                return SharedStyles.TomatoRed;

            return SharedStyles.BackgroundColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
