/*
 * Typed collection of services provided during client activities.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ProvidedServiceCollection : SharedCore.Model.IdentifiableObjectCollection<ProvidedService>
    {
    }
}
