/*
 * A specified-time category that performed time entries are created from.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class SpecifiedTimeCategory : SpecifiedTime
    {
    }
}
