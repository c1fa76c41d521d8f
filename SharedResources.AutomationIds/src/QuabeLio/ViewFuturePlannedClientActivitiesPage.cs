/*
 * Holds the ids for the page that lists future planned client activities. Its id strings use the
 * ShowAllFutureClientActivities name, and the planned activity item comes from the common HomeCare
 * holder.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class ViewFuturePlannedClientActivitiesPage
    {
        public string Page => "com.renrito.Id.ShowAllFutureClientActivitiesPage";
        public string ShowDetailsButton => "com.renrito.Id.ShowAllFutureClientActivitiesDetailsButton";
        public PlannedActivityItem PlannedActivityItem => AutomationIds.HomeCare.CommonHomeCare.PlannedActivityItem;
    }
}
