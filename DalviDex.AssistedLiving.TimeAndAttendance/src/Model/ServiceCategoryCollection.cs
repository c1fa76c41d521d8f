/*
 * Typed collection of service categories.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ServiceCategoryCollection : SharedCore.Model.IdentifiableObjectCollection<ServiceCategory>
    {
    }
}
