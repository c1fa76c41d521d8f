/*
 * The context a service is used in, numbered 0 to 2.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public enum ServiceUsage
    {
        Generic = 0,
        AssistanceService = 1,
        AssistanceNightWatch = 2
    }
}
