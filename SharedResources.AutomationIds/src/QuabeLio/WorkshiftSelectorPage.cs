/*
 * Holds the ids for the workshift selector page: its page id, the button for an unplanned
 * workshift, and the workshift item ids from the common HomeCare holder.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class WorkshiftSelectorPage
    {
        public string Page => "com.renrito.Id.WorkshiftSelectorPage";
        public string StartUnplannedWorkshiftButton => "com.renrito.Id.StartUnplannedWorkshiftButton";

        public WorkshiftItem WorkshiftItem => AutomationIds.HomeCare.CommonHomeCare.WorkshiftItem;
    }
}
