/*
 * Typed collection of performed specified times for one activity.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PerformedSpecifiedTimeCollection : SharedCore.Model.IdentifiableObjectCollection<PerformedSpecifiedTime>
    {
    }
}
