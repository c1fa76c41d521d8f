/*
 * Holds the ids for a planned workshift page: its page id, its start button, and the activity item
 * ids from the common HomeCare holder.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class ViewPlannedWorkshiftPage
    {
        public string Page => "com.renrito.Id.ViewPlannedWorkshiftPage";
        public string StartWorkshiftButton => "com.renrito.Id.StartPlannedWorkshiftButton";
        public ActivityItem ActivityItem => AutomationIds.HomeCare.CommonHomeCare.ActivityItem;
    }
}
