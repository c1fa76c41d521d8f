/*
 * Lock report carrying the bootloader version as separate major, minor and revision integers.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;


namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class BootloaderVersionLockReport : LockReport
    {
        internal int Major { get; set; }

        internal int Minor { get; set; }

        internal int Revision { get; set; }
    }
}
