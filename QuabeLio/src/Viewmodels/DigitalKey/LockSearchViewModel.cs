/*
 * Narrows lock search results to what this app shows and turns a tap on a result into the matching
 * detail page. OnLockFound forwards only known, connected locks to the base search, and logs other
 * discoveries. OnLockTapped branches on the item type: a client or medicine cabinet leads to the
 * client detail page, a location leads to the location detail page, and any other type shows an
 * alert. The client detail page gets two view models, one for the lock and one for the client, and
 * both are initialized before the page is built and pushed under a progress indicator.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using SharedCore.Logging;
using SharedResources.Resources;
using SharedUI.ViewModels;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Model;
using TellaRen;
using VelriVex.CustomControls;
using VelriVex.Enums;
using VelriVex.Helpers;
using VelriVex.Viewmodels;
using QuabeLio.Pages.DigitalKey;
using QuabeLio.Viewmodels.Common;
using Location = DalviDex.AssistedLiving.DigitalKey.Model.Location;
using Client = DalviDex.AssistedLiving.Model.Client;
using Lock = DalviDex.AssistedLiving.DigitalKey.Model.Lock;
using SharedUI.Navigation;

namespace QuabeLio.Viewmodels.DigitalKey
{
    public class LockSearchViewModel : AbstractLockSearchViewModel
    {
        private const string DEBUG_TAG = "LockSearchViewModel";

        #region Life cycle
        public LockSearchViewModel(
            INavigationService navigation,
            RenritoPhoneCoreApi core,
            string coreToken = "")
            : base(navigation, core, coreToken)
        {
        }
        #endregion

        #region Member functions
        protected override async Task OnLockFound(DalviDex.AssistedLiving.DigitalKey.Request.DiscoveredObjectEventArgs<Lock> e)
        {
            // A null Object means the discovered device matched no known lock; it is only logged
            // with its serial number and address.
            if (e.Object != null)
            {
                // Disconnected locks are not forwarded, so the base search never lists them.
                if (e.Object.Disconnected)
                {
                    Logger.Debug(DEBUG_TAG, "Known but disconnected lock, this should not be displayed for non-locksmith");
                }
                else
                    await base.OnLockFound(e);
            }
            else
            {
                Logger.Debug(DEBUG_TAG, "Unknown device found Serial:" + e.SerialNumber + " BluetoothAddress: " + e.Address);
            }
        }

        protected override async Task OnLockTapped(object parameter)
        {
            // A parameter that is not a RenritoMixedListItem does nothing and leaves IsBusy
            // unchanged.
            if (parameter is RenritoMixedListItem item)
            {
                // IsBusy stays set for the whole lookup, so every early return below must clear it
                // itself.
                IsBusy = true;
                if (item.ItemType == MixedItemType.Client)
                {
                    Client client = await VelriVex.Helpers.Common.FindClientByClientId(core, coreToken, item.Id);
                    // A client id that resolves to nothing shows an alert instead of a page.
                    if (client == null)
                    {
                        Logger.Warn(DEBUG_TAG, "Unable to find to client when attemping to open detail page!");
                        await navigation.ShowAlert(SharedResource.TextUnknownClient);
                        IsBusy = false;
                        return;
                    }
                    await OpenClientDetailPage(client);
                }
                else if (item.ItemType == MixedItemType.Location)
                {
                    Location location = await VelriVex.Helpers.Common.FindLocationByLocationId(core, coreToken, item.Id);
                    if (location == null)
                    {
                        Logger.Warn(DEBUG_TAG, "Unable to find to location,µ90  when attemping to open detail page!");
                        await navigation.ShowAlert(SharedResource.TextLocationNotFound);
                        IsBusy = false;
                        return;
                    }

                    LocationDetailViewModel viewModel = new LocationDetailViewModel(navigation, core, coreToken, location);
                    await viewModel.Init();

                    LocationDetailPage page = new LocationDetailPage(navigation, viewModel);
                    await page.InitializePage();
                    await navigation.PushAsync(page);
                }
                else if (item.ItemType == MixedItemType.MedicineCabinet)
                {
                    DalviDex.AssistedLiving.Model.ClientCollection clients = await VelriVex.Helpers.Common.FindClientsByMedicineCabinetId(core, coreToken, item.Id);
                    // With several clients on one cabinet, only the first is opened; with none,
                    // nothing opens and no alert is shown.
                    if (clients.Count >= 1)
                    {
                        await OpenClientDetailPage(clients[0]);
                    }
                }
                else
                    await navigation.ShowAlert(SharedResource.TextUnknownLock);
                // Reached by every branch that did not return early, including the unknown-type
                // alert.
                IsBusy = false;
            }
        }

        private async Task OpenClientDetailPage(Client client)
        {
            // The progress indicator is tagged with this method's name, and the HideProgress call
            // at the end uses the same tag so the two stay paired.
            await navigation.ShowProgress(string.Empty, false, true, null, nameof(OpenClientDetailPage));
            //LOCK
            LockViewModel lockViewModel = new LockViewModel(client, navigation, core, coreToken);
            // The lock view model is initialized before the page is built, because the page
            // receives it ready alongside the client view model.
            await lockViewModel.Init();

            //CLIENT
            ClientDetailViewModel clientDetailViewModel = new ClientDetailViewModel(
                navigation,
                core,
                coreToken,
                client,
                ClientDetailTab.ClientInformation);

            // The client view model is created with ClientDetailTab.ClientInformation and must
            // also be initialized before the page is constructed.
            await clientDetailViewModel.Init();

            ClientDetailPage page = new ClientDetailPage(
                navigation,
                core,
                clientDetailViewModel,
                lockViewModel);

            await page.InitializePage();
            await navigation.PushAsync(page);

            // The indicator is hidden only after the page has been pushed, so it covers the whole
            // page setup.
            await navigation.HideProgress(false, nameof(OpenClientDetailPage));
        }
        #endregion
    }
}
