/*
 * Page id and a back button id with the generic value com.renrito.Id.BackButton.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class PATimesheetSigningDonePage
    {
        public string Page { get; } = "com.renrito.Id.PATimesheetSigningDonePage";
        public string BackButton { get; } = "com.renrito.Id.BackButton";
    }
}
