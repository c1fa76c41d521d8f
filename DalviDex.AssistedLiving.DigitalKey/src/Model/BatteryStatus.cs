/*
 * Battery levels from Normal (0) to Discharged (4), with Unknown set to -1.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum BatteryStatus
    { 
        Unknown = -1,
        Normal = 0,
        Low = 1,
        Critical = 2,
        Acute = 3,
        Discharged = 4
    }
}
