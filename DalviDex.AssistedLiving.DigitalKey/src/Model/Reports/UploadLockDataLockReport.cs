/*
 * Lock report carrying its lock data as a string, empty by default.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class UploadLockDataLockReport : LockReport
    {
        internal string LockData { get; set; } = string.Empty;
    }
}
