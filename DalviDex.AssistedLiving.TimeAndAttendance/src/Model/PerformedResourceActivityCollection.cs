/*
 * Typed collection of performed resource activities, used by the per-workshift lookup.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PerformedResourceActivityCollection : SharedCore.Model.IdentifiableObjectCollection<PerformedResourceActivity>
    {
    }
}
