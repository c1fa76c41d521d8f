/*
 * Lock report carrying the software version as separate major, minor and revision integers.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class SoftwareVersionLockReport : LockReport
    {
        internal int SoftwareVersionMajor { get; set; }

        internal int SoftwareVersionMinor { get; set; }

        internal int SoftwareVersionRevision { get; set; }
    }
}
