/*
 * Lock report holding one flag for whether measuring energy cost is supported.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class MeasuringEnergyCostSupportedLockReport : LockReport
    {
        internal bool IsMeasuringEnergyCostSupported { get; set; }
    }
}
