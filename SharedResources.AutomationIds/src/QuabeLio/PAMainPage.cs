/*
 * Ids for the personal assistance main page. It does not derive from AbstractPAPage but declares
 * the same OpenTimesheetsButton value itself. ClientItem is forwarded from DalviDexShared on each
 * read.
 */
using SharedResources.AutomationIds;
using SharedResources.AutomationIds.VelriVex;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class PAMainPage
    {
        public string Page { get; } = "com.renrito.Id.PAMainPage";
        public string OpenTimesheetsButton { get; } = "com.renrito.Id.OpenTimesheetsButton";
        public string StartWorkshiftButton { get; } = "com.renrito.Id.StartPAWorkshiftButton";
        public ClientItem ClientItem { get => AutomationIds.HomeCare.DalviDexShared.ClientItem; }
        public string ChangeSegmentController { get; } = "com.renrito.Id.ChangePASegment";
        public string ClientsListLayout { get; } = "com.renrito.Id.ClientsListLayout";
        public string LatestClientsListLayout { get; } = "com.renrito.Id.LatestClientsListLayout";
    }
}
