/*
 * Lock report holding a single B3Fota support flag, false by default.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class B3FotaSupportedLockReport : LockReport
    {
        internal bool IsB3FotaSupported { get; set; }
    }
}
