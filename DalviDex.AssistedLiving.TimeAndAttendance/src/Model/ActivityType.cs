/*
 * Tells client activities from resource activities by numeric value.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public enum ActivityType
    {
        ClientActivity = 0,
        ResourceActivity = 1
    }
}
