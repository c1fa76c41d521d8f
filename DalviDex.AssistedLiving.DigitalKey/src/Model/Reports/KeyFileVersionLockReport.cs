/*
 * Lock report with the installed key file version and a flag for whether the lock was updated.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class KeyFileVersionLockReport : LockReport
    {
        internal int InstalledVersion { get; set; }

        internal bool DidUpdateLock { get; set; }
    }
}
