/*
 * Lists the locks a user can manage, grouped into client locks, key safe locks, medicine cabinet
 * locks and location locks. The page is built for either a client or a location, and whichever
 * field stays null decides which sections can ever fill. CreateMainView builds every header and
 * repeater up front, mostly hidden, and InitializePage, which must be awaited after construction,
 * loads locks from the digital key model and reveals only the sections that turned out non-empty.
 * Tapping a lock builds and initializes a ManageLock page for it and pushes it, passing the client
 * or a looked-up location as the lock's holder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Extensions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Model;
using TellaRen;
using VelriVex.CustomControls.Repeaters.Locks;
using SharedCore.Logging;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.Controls.Repeaters.RepeaterView;
using Xamarin.Forms;
using SharedUI.Helpers;
using SharedResources;
using VelriVex.ViewModels;
using SharedUI.Controls.InformationSegments;

namespace VelriVex.Pages
{
    public class SelectLockToManagePage : AbstractRenritoPage
    {
        /// <summary>
        /// Tag passed to Logger so this page's entries can be told apart.
        /// </summary>
        private const string DEBUG_TAG = "SelectLockToManage";

        /// <summary>
        /// Each constructor sets either client or location, never both; InitializePage and the tap
        /// handlers branch on which of the two is null.
        /// </summary>
        readonly SelectLockToManageViewModel viewModel;
        readonly Client client;
        readonly Location location;
        /// <summary>
        /// Kept as fields because CreateMainView creates these controls while InitializePage later
        /// fills them and toggles their visibility.
        /// </summary>
        LockRepeater clientLocationLockList;
        LockRepeater clientLockList;
        LockRepeater clientKeysafeLockList;
        LockRepeater clientMedicineCabinetLockList;
        Label headerClientLocks;
        Label headerLocationLocks;
        Label headerKeysafeLocks;
        Label headerMedicineCabinetLocks;

        /// <summary>
        /// Client-based page: all four sections may fill, and location locks come from every
        /// location of the client.
        /// </summary>
        public SelectLockToManagePage(INavigationService navigation, SelectLockToManageViewModel viewModel, Client selectedClient)
            : base(navigation, viewModel, true, true)
        {
            this.SetAutomationId(SharedResources.AutomationIds.AutomationIds.DalviDexShared.SelectLockToManagePage.Page);

            this.viewModel = viewModel;
            client = selectedClient;

            Title = SharedResources.Resources.SharedResource.TextManageLocksPageTitle;
            IconImageSource = SharedControls.LoadIconAsSource("\uE955", SharedStyles.RenritoBlue, 24);
            
            var scrollView = CreateMainView();
            Content = scrollView;
        }

        /// <summary>
        /// Location-based page: client stays null, so InitializePage fills only the location
        /// section for this single location.
        /// </summary>
        public SelectLockToManagePage(INavigationService navigation, SelectLockToManageViewModel viewModel, Location selectedLocation)
            : base(navigation, viewModel, true, true)
        {
            this.viewModel = viewModel;
            location = selectedLocation;

            Title = SharedResources.Resources.SharedResource.TextManageLocksPageTitle;
            IconImageSource = SharedControls.LoadIconAsSource("\uE955", SharedStyles.RenritoBlue, 24);
            
            var scrollView = CreateMainView();
            Content = scrollView;
        }

        /// <summary>
        /// Children are added in display order: spacer, client locks, key safes, medicine cabinets,
        /// the Fenraren link, then location locks. The whole layout sits in a ScrollView because
        /// the combined lists can be taller than the screen.
        /// </summary>
        private ScrollView CreateMainView()
        {
            var mainLayout = SharedControls.GetMainLayout();
            mainLayout.Children.Add(SharedControls.GetSpacer(SharedStyles.BackgroundGrayColor, 24));

            // Headers and lists start hidden so empty sections never show; InitializePage reveals
            // them in pairs once items exist.
            headerClientLocks = SharedControls.GetHeaderLabel(SharedResources.Resources.SharedResource.TextClientLocks.ToUpper());
            headerClientLocks.IsVisible = false;
            mainLayout.Children.Add(headerClientLocks);

            clientLockList = new CustomControls.Repeaters.Locks.LockRepeater();
            clientLockList.IsVisible = false;
            // The client, key safe and medicine cabinet lists share one handler, which uses the
            // client as the lock holder.
            clientLockList.ItemTapped += GenericClientLock_ItemTapped;
            mainLayout.Children.Add(clientLockList);

            headerKeysafeLocks = SharedControls.GetHeaderLabel(SharedResources.Resources.SharedResource.TextKeySafe.ToUpper());
            headerKeysafeLocks.IsVisible = false;
            mainLayout.Children.Add(headerKeysafeLocks);

            clientKeysafeLockList = new CustomControls.Repeaters.Locks.LockRepeater();
            clientKeysafeLockList.IsVisible = false;
            clientKeysafeLockList.ItemTapped += GenericClientLock_ItemTapped;
            mainLayout.Children.Add(clientKeysafeLockList);

            headerMedicineCabinetLocks = SharedControls.GetHeaderLabel(SharedResources.Resources.SharedResource.TextMedicineCabinets.ToUpper());
            // The medicine cabinet header follows ShowFenrarenConfiguration so it can head the Fenraren
            // link even when no cabinet locks exist; InitializePage still forces it visible once
            // cabinet locks are found.
            headerMedicineCabinetLocks.IsVisible = viewModel.ShowFenrarenConfiguration;
            mainLayout.Children.Add(headerMedicineCabinetLocks);

            clientMedicineCabinetLockList = new CustomControls.Repeaters.Locks.LockRepeater();
            clientMedicineCabinetLockList.IsVisible = false;
            clientMedicineCabinetLockList.ItemTapped += GenericClientLock_ItemTapped;
            mainLayout.Children.Add(clientMedicineCabinetLockList);

            // The Fenraren connection segment sits directly under the medicine cabinet list and
            // shares its visibility flag with that header.
            var fenrarenManager = new InformationSegmentWithIcons(SharedResources.Resources.SharedResource.TextFenrarenMcssHandleConnection,
                                                                 SharedControls.LoadImage2(Appearance.DalviDexSharedImages.FenrarenMcss, 24, 24),
                                                                  SharedControls.LoadIconAsSource("\uE90B", null, 24))
            {
                Command = viewModel.OpenFenrarenConfigurationCommand,
                IsVisible = viewModel.ShowFenrarenConfiguration
            };
            mainLayout.Children.Add(fenrarenManager);

            headerLocationLocks = SharedControls.GetHeaderLabel(SharedResources.Resources.SharedResource.TextLocationLocks.ToUpper());
            headerLocationLocks.IsVisible = false;
            mainLayout.Children.Add(headerLocationLocks);
            
            clientLocationLockList = new CustomControls.Repeaters.Locks.LockRepeater();
            clientLocationLockList.IsVisible = false;
            // Location locks use their own handler because the holder id has to be looked up from
            // the lock rather than taken from the client.
            clientLocationLockList.ItemTapped += clientLocationLockList_ItemTapped;
            mainLayout.Children.Add(clientLocationLockList);

            var ScrollView = new ScrollView
            {
                Content = mainLayout
            };

            return ScrollView;
        }

        /// <summary>
        /// Finds the locations that hold the tapped lock and uses the first one's ObjectId as
        /// holder; if the lookup returns null or an empty list, an empty string is passed instead.
        /// For example, a lock found in two locations is opened with the first location's id.
        /// </summary>
        private async void clientLocationLockList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var clientLockItem = (LockItem)e.Item;
            var locations = await Helpers.Common.FindLocationsForLock(AbstractVelriVex.Core, await SharedAppUI.AppToken(), clientLockItem.LockDevice.ObjectId);
            string objectHoldeId = string.Empty;
            if (locations != null && locations.Count > 0)
            {
                objectHoldeId = locations[0].ObjectId;
            }

            // The view model's Init and the page's InitializePage are both awaited before the
            // push, so the manage page appears with its data already loaded.
            var settingsViewModel = new ManageLockViewModel(navigation, AbstractVelriVex.Core, await SharedAppUI.AppToken());
            await settingsViewModel.Init();
            var settingsPage = new ManageLock(navigation, settingsViewModel, clientLockItem.LockDevice, objectHoldeId);
            await settingsPage.InitializePage();
            await navigation.PushAsync(settingsPage);
        }

        /// <summary>
        /// Opens the manage page with the client's ObjectId as holder; on a location-based page
        /// client is null and the tap is ignored.
        /// </summary>
        private async void GenericClientLock_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if(client == null)
            {
                return;
            }

            var clientLockItem = (LockItem)e.Item;
            var settingsViewModel = new ManageLockViewModel(navigation, AbstractVelriVex.Core, await SharedAppUI.AppToken());
            await settingsViewModel.Init();
            var settingsPage = new ManageLock(navigation, settingsViewModel, clientLockItem.LockDevice, client.ObjectId);
            await settingsPage.InitializePage();
            await navigation.PushAsync(settingsPage);
        }

        /// <summary>
        /// All loads run one after another on the awaiting caller; each section is revealed only
        /// when its list has at least one item, otherwise it keeps the hidden state from
        /// CreateMainView.
        /// </summary>
        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            if (client != null)
            {
                var clientLockItems = new List<LockItem>();
                // Direct client locks use the CreateLockItem overload without a container, while
                // key safe, cabinet and location locks pass their container along with the lock.
                foreach (var @lock in await client.GetLocks(AbstractVelriVex.Core.DigitalKeyManager.Model, false))
                {
                    clientLockItems.Add(await LockItem.CreateLockItem(@lock));
                }
                if (clientLockItems.Count > 0)
                {
                    clientLockList.ItemsSource = clientLockItems;
                    headerClientLocks.IsVisible = true;
                    clientLockList.IsVisible = true;
                }

                var clientKeysafes = new List<LockItem>();
                // Key safe locks are flattened across all of the client's key safes into one list,
                // one item per lock.
                foreach (var keysafe in await client.ClientKeySafes(AbstractVelriVex.Core.DigitalKeyManager.Model, false))
                {
                    foreach (var @lock in await keysafe.GetLocks(AbstractVelriVex.Core.DigitalKeyManager.Model, false))
                    {
                        clientKeysafes.Add(await LockItem.CreateLockItem(keysafe, @lock));
                    }
                }
                if (clientKeysafes.Count > 0)
                {
                    clientKeysafeLockList.ItemsSource = clientKeysafes;
                    headerKeysafeLocks.IsVisible = true;
                    clientKeysafeLockList.IsVisible = true;
                }

                var clientMedicalCabinets = new List<LockItem>();
                foreach (var medicineCabinet in await client.ClientMedicineCabinets(AbstractVelriVex.Core.DigitalKeyManager.Model, false))
                {
                    foreach(var @lock in await medicineCabinet.GetLocks(AbstractVelriVex.Core.DigitalKeyManager.Model, false))
                    {
                        clientMedicalCabinets.Add(await LockItem.CreateLockItem(medicineCabinet, @lock));
                    }
                }
                // Found cabinet locks force the cabinet header visible even when
                // ShowFenrarenConfiguration left it hidden.
                if (clientMedicalCabinets.Count > 0)
                {
                    clientMedicineCabinetLockList.ItemsSource = clientMedicalCabinets;
                    headerMedicineCabinetLocks.IsVisible = true;
                    clientMedicineCabinetLockList.IsVisible = true;
                }
            }

            // Collects the locations to scan: all client locations on a client page, the single
            // given location on a location page, and none if both are null.
            var locations = new LocationCollection();
            if(client != null)
            {
                locations.AddRange(await client.ClientLocations(AbstractVelriVex.Core.DigitalKeyManager.Model, false));
            }
            else if (this.location != null)
            {
                locations.Add(this.location);
            }

            var clientLocations = new List<LockItem>();
            foreach (var location in locations)
            {
                foreach (var @lock in await location.GetLocks(AbstractVelriVex.Core.DigitalKeyManager.Model, false))
                {
                    var locklockItem = await LockItem.CreateLockItem(location, @lock);
                    // For a confidentiality-flagged client the item title is replaced with the
                    // location's LockPlacement; on a location-based page client is null, the check
                    // yields false and the default title stays.
                    if(client?.IsConfidentialityFlagged??false)
                    {
                        locklockItem.Title = location.LockPlacement;
                    }
                    clientLocations.Add(locklockItem);
                }
            }
            // Location locks from every scanned location share one list, so a client with two
            // locations shows all their locks under the single location header.
            if (clientLocations.Count > 0)
            {
                clientLocationLockList.ItemsSource = clientLocations;
                headerLocationLocks.IsVisible = true;
                clientLocationLockList.IsVisible = true;
            }
        }
    }
}
