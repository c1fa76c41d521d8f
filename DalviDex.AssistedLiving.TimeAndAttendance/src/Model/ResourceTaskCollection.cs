/*
 * Typed collection of resource tasks.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ResourceTaskCollection : SharedCore.Model.IdentifiableObjectCollection<ResourceTask>
    {
    }
}
