using System;
using System.Globalization;
using SharedUI;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace VelriVex.CustomControls.BindingConverters
{
    public class BatteryStatusImageConverter : IValueConverter
    {
        private readonly Color color;

        public BatteryStatusImageConverter(Color iconColor)
        {
            color = iconColor;
        }

        /// <summary>
        /// The Discharged glyph is different from the one shared by Acute and Critical. Any other
        /// status, or a value that is not a BatteryStatus, returns null and leaves the image empty.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BatteryStatus)
            {
                var status = (BatteryStatus)value;

                if (status == BatteryStatus.Discharged)
                    return SharedControls.LoadIconAsSource("\uE950", color, 24);
                if (status == BatteryStatus.Acute || status == BatteryStatus.Critical)
                    return SharedControls.LoadIconAsSource("\uE90C", color, 24);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
