/*
 * Groups ids for the active resource activity page. PageId takes one value through string.Format,
 * and ResourceTaskItem is fetched from CommonHomeCare on each read instead of being stored.
 */
using SharedResources.AutomationIds;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class ActiveResourceActivityPage
    {
        public string Page { get; } = "com.renrito.Id.ActiveResourceActivityPage";
        public string PageId { get; } = "com.renrito.Id.ActiveResourceActivityPage_{0}";
        public string EndButton { get; } = "com.renrito.Id.ActiveResourceActivityEndButton";
        public string RemoveResourceActivityIcon { get; } = "com.renrito.Id.RemoveResourceActivityIcon";
        public ResourceTaskItem ResourceTaskItem { get => AutomationIds.HomeCare.CommonHomeCare.ResourceTaskItem; }
    }
}
