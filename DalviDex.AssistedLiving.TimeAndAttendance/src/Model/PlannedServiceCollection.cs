/*
 * Typed collection of planned service link records.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    class PlannedServiceCollection : SharedCore.Model.IdentifiableObjectCollection<PlannedService>
    {
    }
}
