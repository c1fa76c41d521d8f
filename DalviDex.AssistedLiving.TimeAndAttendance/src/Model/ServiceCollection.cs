/*
 * Typed collection of services, used as the planned services cache.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ServiceCollection : SharedCore.Model.IdentifiableObjectCollection<Service>
    {
    }
}
