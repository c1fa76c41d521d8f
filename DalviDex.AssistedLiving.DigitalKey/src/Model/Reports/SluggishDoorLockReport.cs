/*
 * Lock report holding a single sluggish door flag, false by default.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class SluggishDoorLockReport : LockReport
    {
        internal bool SluggishDoor { get; set; }
    }
}
