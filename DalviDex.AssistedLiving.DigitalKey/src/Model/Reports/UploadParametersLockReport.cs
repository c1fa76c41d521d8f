/*
 * Lock report carrying its parameter data as a string, empty by default.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class UploadParametersLockReport : LockReport
    {
        internal string ParameterData { get; set; } = string.Empty;
    }
}
