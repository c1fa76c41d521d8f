/*
 * Which services to show: all, granted only, grouped, or none.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Settings
{
    public enum ServicesDisplayMode
    {
        All,
        Granted,
        Grouped,
        None,
    }
}
