/*
 * Lock report carrying its seeds as a string, empty by default.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class UploadSeedsLockReport : LockReport
    {
        internal string Seeds { get; set; } = string.Empty;
    }
}
