/*
 * Lock report holding one flag for whether it is battery powered.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class IsBatteryPoweredLockReport : LockReport
    {
        internal bool IsBatteryPowered { get; set; }
    }
}
