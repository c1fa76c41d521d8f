/*
 * Typed collection of planned workshifts.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PlannedWorkshiftCollection : SharedCore.Model.IdentifiableObjectCollection<PlannedWorkshift>
    {
    }
}
