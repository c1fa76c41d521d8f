/*
 * A task a resource can be assigned, with a sort order, a selectability flag for resource
 * activities and an optional numeric category id.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ResourceTask : SharedCore.Model.IdentifiableObject
    {
        public string Name { get; set; } = string.Empty;
        public int SortOrder { get; set; } = 0;
        public bool ResourceActivitySelectable { get; set; } = false;
        public int? ResourceTaskCategoryId { get; set; } = null;
    }
}
