/*
 * Lock report holding a single latchbolt flag, false by default.
 */
using Newtonsoft.Json;


namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class LatchboltLockReport : LockReport
    {
        internal bool Latchbolt { get; set; }
    }
}
