/*
 * Turns a firmware value into display text for one category fixed at construction. A string is
 * parsed with ExtractFirmwareVersion, while a SoftwareVersion is used as it is. Invalid versions
 * map to "missing" text on the string path and to "unknown" text on the SoftwareVersion path,
 * separately for Application and Bootloader. Conversion back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using SharedResources.Resources;
using static DalviDex.AssistedLiving.DigitalKey.Helpers.FirmwareHelpers;
using SharedCore.Model;

namespace QuabeLio.ValueConverters
{
    public class FirmwareVersionValueConverter : IValueConverter
    {
        /// <summary>
        /// Selects which firmware part is parsed and which fallback text is returned.
        /// </summary>
        readonly FirmwareHelpers.FirmwareVersionCategory firmwareVersionCategory;

        public FirmwareVersionValueConverter(FirmwareHelpers.FirmwareVersionCategory category)
        {
            firmwareVersionCategory = category;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SoftwareVersion version = null;
            if (value is string)
            {
                // The category is also passed to the parser, so the same string can yield
                // different versions for Application and Bootloader.
                version = FirmwareHelpers.ExtractFirmwareVersion(value as string, firmwareVersionCategory);
                if (firmwareVersionCategory == FirmwareVersionCategory.Application)
                {
                    if (version.IsValid)
                    {
                        return version.ToString();
                    }
                    return SharedResource.TextLocksmithSoftwareVersionMissing;
                }
                else if (firmwareVersionCategory == FirmwareVersionCategory.Bootloader)
                {
                    if (version.IsValid)
                    {
                        return version.ToString();
                    }
                    return SharedResource.TextLocksmithBootloaderVersionMissing;
                }
            }
            else if (value is SoftwareVersion)
            {
                version = (SoftwareVersion)value;
                if (firmwareVersionCategory == FirmwareVersionCategory.Application)
                {
                    // A version that prints as "0.0.0" counts as unknown even when IsValid is
                    // true. The string path has no such check and shows a valid "0.0.0" as it is.
                    if (!version.IsValid || version.ToString() == "0.0.0")
                    {
                        return SharedResource.TextLocksmithSoftwareVersionUnknown;
                    }
                    return version.ToString();
                }
                else if (firmwareVersionCategory == FirmwareVersionCategory.Bootloader)
                {
                    if (!version.IsValid || version.ToString() == "0.0.0")
                    {
                        return SharedResource.TextLocksmithBootloaderVersionUnknown;
                    }
                    return version.ToString();
                }
            }
            // Reached for null, for values that are neither string nor SoftwareVersion, and for
            // any category other than Application or Bootloader.
            return string.Empty;          
        }

        /// <summary>
        /// The converter works in one direction only; any two-way binding that writes back through
        /// it throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

    }
}
