/*
 * Lock report holding one resistor support flag, false by default.
 */
using Newtonsoft.Json;


namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class BatteryResistorSupportedLockReport : LockReport
    {
        internal bool IsResistorSupported { get; set; }
    }
}
