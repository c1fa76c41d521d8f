/*
 * Collects the identifier strings that UI automation matches against elements on the digital key
 * management screens, with one read-only holder per page. Some pages hold their own literal ids.
 * Others return ids or item holders read from AutomationIds.HomeCare and AutomationIds.PI, so
 * their values come from those holders. Ids containing {0} must be filled with string.Format
 * before they are used.
 */
namespace SharedResources.AutomationIds.DalviDexPIUI
{
    /// <summary>
    /// Each page holder is created once, when this object is built, and the getter then returns it,
    /// so repeated reads give the same instance.
    /// </summary>
    public class DigitalKeyManagementPI
    {
        public AbstractDalviDexPIBasePage AbstractDalviDexPIBasePage { get; } = new AbstractDalviDexPIBasePage();
        public ClientsListPage ClientsListPage { get; } = new ClientsListPage();
        public LocationDetailPage LocationDetailPage { get; } = new LocationDetailPage();
        public MainPage MainPage { get; } = new MainPage();
        public LoadingPage LoadingPage { get; } = new LoadingPage();
        public SearchDevicePage SearchDevicePage { get; } = new SearchDevicePage();
        public SelectedClientPage SelectedClientPage { get; } = new SelectedClientPage();
        public SplashPage SplashPage { get; } = new SplashPage();
    }

    /// <summary>
    /// Declares no members, so it yields no ids even though the holder above creates one.
    /// </summary>
    public class AbstractDalviDexPIBasePage
    {
    }

    public class ClientsListPage
    {
        /// <summary>
        /// These getters use =&gt;, so each read goes to the HomeCare clients page holder at that
        /// moment rather than keeping a copy.
        /// </summary>
        public string SearchAllClientsBar => AutomationIds.HomeCare.DigitalKeyManagement.ClientsPage.SearchAllClientsBar;
        public string SearchLatestClientsBar => AutomationIds.HomeCare.DigitalKeyManagement.ClientsPage.SearchLatestClientsBar;
        /// <summary>
        /// Returns a VelriVex.ClientItem taken from AutomationIds.PI.DalviDexShared. Its Item and
        /// icon ids need string.Format arguments.
        /// </summary>
        public SharedResources.AutomationIds.VelriVex.ClientItem ClientItem => AutomationIds.PI.DalviDexShared.ClientItem;
        public string PageId => "com.renrito.Id.ClientsListPage";
        public string ChangeSegmentController => AutomationIds.HomeCare.DigitalKeyManagement.ClientsPage.ChangeSegmentController;
        public string BackButton => "com.renrito.Id.ClientsListPage.BackButton";
    }

    public class LocationDetailPage
    {
        public SharedResources.AutomationIds.VelriVex.DeviceControlItem DeviceControlItem => AutomationIds.HomeCare.DalviDexShared.DeviceControlItem;
    }

    public class MainPage
    {
        public string PageId => "com.renrito.Id.MainPage";
    }

    public class LoadingPage
    {
        public string PageId => "com.renrito.Id.LoadingPage";
    }

    public class SearchDevicePage
    {
        public string PageId => "com.renrito.Id.SearchDevicePage";
        public string SearchDevicesButton => AutomationIds.HomeCare.DigitalKeyManagement.ClientsPage.SearchDevicesButton;
    }

    public class SelectedClientPage
    {
        /// <summary>
        /// Needs one argument; for example, 3 gives "com.renrito.Id.SelectedClientPage_3".
        /// </summary>
        public string PageId => "com.renrito.Id.SelectedClientPage_{0}";
        public string BluetoothTagArrivalButton => "com.renrito.Id.BluetoothTagArrivalButton";
        public string BluetoothTagDepartureButton => "com.renrito.Id.BluetoothTagDepartureButton";
        public string ClientNoDevices => "com.renrito.Id.ClientNoDevicesLayout";
        /// <summary>
        /// LocationDetailPage reads this from the same source,
        /// AutomationIds.HomeCare.DalviDexShared, so both pages give the same device control ids.
        /// </summary>
        public SharedResources.AutomationIds.VelriVex.DeviceControlItem DeviceControlItem => AutomationIds.HomeCare.DalviDexShared.DeviceControlItem;
        public string ManageLocksButton => AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.ManageLocksButton;
        public string BackButton => "com.renrito.Id.SelectedClientPage.BackButton";
    }

    public class SplashPage
    {
        public string PageId => "com.renrito.Id.SplashPage";
    }
}
