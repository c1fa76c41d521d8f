/*
 * Lock report carrying its log file as a string, empty by default.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class UploadLogFileLockReport : LockReport
    {
        internal string LogFile { get; set; } = string.Empty;
    }
}
