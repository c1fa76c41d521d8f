/*
 * Lock report carrying the hardware version as a string, empty by default.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    class HardwareVersionLockReport : LockReport
    {
        public string HardwareVersion { get; set; } = string.Empty;
    }
}
