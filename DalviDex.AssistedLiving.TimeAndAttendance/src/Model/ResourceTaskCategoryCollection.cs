/*
 * Typed collection of resource task categories.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ResourceTaskCategoryCollection : SharedCore.Model.IdentifiableObjectCollection<ResourceTaskCategory>
    {
    }
}
