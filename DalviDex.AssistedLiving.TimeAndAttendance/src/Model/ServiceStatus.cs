/*
 * Service status: accepted, declined or extra, numbered 0 to 2.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public enum ServiceStatus
    {
        Accepted = 0,
        Declined = 1,
        Extra = 2
    }
}
