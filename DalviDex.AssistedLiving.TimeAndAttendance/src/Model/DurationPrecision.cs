/*
 * Duration precision: whole minutes (0) or seconds (1).
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public enum DurationPrecision
    {
        Minute = 0,
        Second = 1
    }
}
