/*
 * Orders firmware files by model in ascending order and, within one model, by firmware version in
 * descending order, so the newest version of each model sorts first.
 */
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Comparers
{
    class FirmwareFileNameComparer : IComparer<FirmwareFile>
    {
        public int Compare(FirmwareFile x, FirmwareFile y)
        {
            int compareValue = Helpers.FirmwareHelpers.ExtractModel(x).CompareTo(Helpers.FirmwareHelpers.ExtractModel(y));

            if (compareValue == 0)
            {
                SharedCore.Model.SoftwareVersion xVersion = Helpers.FirmwareHelpers.ExtractFirmwareVersion(x);
                SharedCore.Model.SoftwareVersion yVersion = Helpers.FirmwareHelpers.ExtractFirmwareVersion(y);

                // The order is inverted here: if x is higher than y, x returns -1 and comes first,
                // and equal versions return 0.
                if (xVersion.IsHigher(yVersion))
                {
                    return -1;
                }
                else if (xVersion.Equals(yVersion))
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }

            return compareValue;
        }
    }
}
