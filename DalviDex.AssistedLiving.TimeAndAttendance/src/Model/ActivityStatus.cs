/*
 * Whether an activity is normal, extra or denied; stored as 0 to 2.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public enum ActivityStatus
    {
        Normal = 0,
        Extra = 1,
        Denied = 2
    }
}
