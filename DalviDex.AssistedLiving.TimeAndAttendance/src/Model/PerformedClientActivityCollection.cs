/*
 * Typed collection of performed client activities, used by the per-workshift lookup.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PerformedClientActivityCollection : SharedCore.Model.IdentifiableObjectCollection<PerformedClientActivity>
    {
    }
}
