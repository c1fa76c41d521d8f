/*
 * Lock report carrying its counters data as a string, empty by default.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;


namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class UploadCountersLockReport : LockReport
    {
        internal string CountersData { get; set; } = string.Empty;
    }
}
