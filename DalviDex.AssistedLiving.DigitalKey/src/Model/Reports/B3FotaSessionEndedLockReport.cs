/*
 * Lock report carrying a sync id, a firmware length and offset, and an integer distribution
 * status, all empty or zero until set.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    class B3FotaSessionEndedLockReport : LockReport
    {
        public string SyncId { get; set; } = string.Empty;

        public int FirmwareLength { get; set; }

        public int FirmwareOffset { get; set; }

        public int FirmwareDistributionStatus { get; set; }
    }
}
