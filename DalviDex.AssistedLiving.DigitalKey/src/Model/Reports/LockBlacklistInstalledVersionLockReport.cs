/*
 * Lock report with the installed blacklist version as a long, an update flag and the blacklist id.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class LockBlacklistInstalledVersionLockReport : LockReport
    {
        internal long InstalledVersion { get; set; }

        internal bool DidUpdateLock { get; set; }
        
        internal string BlacklistId { get; set; } = string.Empty;
    }
}
