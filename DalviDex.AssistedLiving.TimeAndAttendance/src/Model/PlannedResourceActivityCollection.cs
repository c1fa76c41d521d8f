/*
 * Typed collection of planned resource activities for one planned workshift.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PlannedResourceActivityCollection : SharedCore.Model.IdentifiableObjectCollection<PlannedResourceActivity>
    {
    }
}
