/*
 * Ids for the clients list page, with its segment switch and two search bars, and ClientItem
 * forwarded from DalviDexShared.
 */
using SharedResources.AutomationIds.VelriVex;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class ClientsPage
    {
        public string Page { get; } = "com.renrito.Id.ClientsPage";
        public string ChangeSegmentController { get; } = "com.renrito.Id.ChangeClientsSegment";
        public string SearchAllClientsBar { get; } = "com.renrito.Id.SearchAllClientsBar";
        public string SearchLatestClientsBar { get; } = "com.renrito.Id.SearchLatestClientsBar";
        /// <summary>
        /// The value is com.renrito.Id.SearchLocksButton, the same as
        /// LocksmithStartPage.SearchButton, so both properties locate the same element id.
        /// </summary>
        public string SearchDevicesButton { get; } = "com.renrito.Id.SearchLocksButton";
        /// <summary>
        /// Same ClientItem ids as ClientDetailPage, read from DalviDexShared each time.
        /// </summary>
        public ClientItem ClientItem { get => AutomationIds.HomeCare.DalviDexShared.ClientItem; }
    }
}
