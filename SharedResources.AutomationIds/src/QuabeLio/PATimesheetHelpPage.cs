/*
 * Holds only the page id of the timesheet help page.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class PATimesheetHelpPage
    {
        public string Page { get; } = "com.renrito.Id.PATimesheetHelpPage";
    }
}
