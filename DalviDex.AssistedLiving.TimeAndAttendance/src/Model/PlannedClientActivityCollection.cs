/*
 * Typed collection of planned client activities for one planned workshift.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PlannedClientActivityCollection : SharedCore.Model.IdentifiableObjectCollection<PlannedClientActivity>
    {
    }
}
