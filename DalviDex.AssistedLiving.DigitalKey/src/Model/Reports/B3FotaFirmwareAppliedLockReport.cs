/*
 * Lock report carrying a sync id and an integer firmware-applied status code.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    class B3FotaFirmwareAppliedLockReport : LockReport
    {
        public string SyncId { get; set; } = string.Empty;

        public int FirmwareAppliedStatus { get; set; }
    }
}
