/*
 * Turns locks found during discovery into rows of SearchResult and opens the locksmith detail page
 * when a row is tapped. OnLockFound decides each row's ItemType and Id from the lock's connection
 * state and category, and OnLockTapped later uses that ItemType to choose the holder id for
 * LocksmithDetailViewModel. A tap looks up the lock again by its ObjectId, then builds the view
 * model, then the page, and pushes the page. Rows for locks that discovery could not match are
 * kept only to show a name and cannot be opened.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Model;
using SharedResources.Resources;
using SharedUI.Navigation;
using DalviDex.AssistedLiving.DigitalKey.Request;
using TellaRen;
using VelriVex.CustomControls;
using VelriVex.Enums;
using VelriVex.Helpers;
using VelriVex.Viewmodels;
using QuabeLio.Pages.LockSmith;

namespace QuabeLio.Viewmodels.Locksmith {
    using Common = VelriVex.Helpers.Common;
    public class LocksmithLockSearchViewModel : AbstractLockSearchViewModel {
        private const string DEBUG_TAG = nameof(LocksmithLockSearchViewModel);

        public LocksmithLockSearchViewModel(INavigationService navigation, RenritoPhoneCoreApi core,
            string coreToken = "") :
            base(navigation, core, coreToken) {
        }

        /// <summary>
        /// The order of checks matters: a disconnected lock always gets a single serial-number row,
        /// whatever its category. Only connected locks are split by category, and any other
        /// category goes to the base class.
        /// </summary>
        protected override async Task OnLockFound(DiscoveredObjectEventArgs<DalviDex.AssistedLiving.DigitalKey.Model.Lock> e) {
            DalviDex.AssistedLiving.DigitalKey.Model.Lock? lockObject = e.Object;
            if(lockObject != null) {
                if(lockObject.Disconnected) { // If the lock is disconnected, then always show the serial number
                    SearchResult.Add(new RenritoMixedListItem(lockObject) {
                        DisplayName = lockObject.SerialNumber,
                        Id = lockObject.ObjectId,
                        ItemType = MixedItemType.DisconnectedLock
                    });
                }
                // If this is a keysafe, find them by keysafe
                else if(lockObject.Category == DalviDex.AssistedLiving.DigitalKey.Model.LockCategoryType.KeySafeLock) {
                    // A key safe gets one row per client of the lock, all sharing the key safe's
                    // ObjectId, or an empty Id when no key safe is found. Two clients therefore
                    // give two rows with the same Id, and no clients give no row at all.
                    DalviDex.AssistedLiving.DigitalKey.Model.KeySafe? keySafe =
                        await Common.FindKeySafeByLockId(core, coreToken, lockObject.ObjectId);
                    DalviDex.AssistedLiving.Model.ClientCollection? clients
                        = await Common.FindClientsForLock(core, coreToken, lockObject.ObjectId);
                    foreach(DalviDex.AssistedLiving.Model.Client client in clients) {
                        // When a client has no full name, the row falls back to the serial number
                        // reported by discovery.
                        string displayName = string.IsNullOrEmpty(client.Fullname)
                            ? e.SerialNumber
                            : client.Fullname;
                        SearchResult.Add(new RenritoMixedListItem(lockObject) {
                            DisplayName = displayName,
                            Id = keySafe?.ObjectId ?? string.Empty,
                            ItemType = MixedItemType.KeySafe,
                        });
                    }
                } else if(lockObject.Category == DalviDex.AssistedLiving.DigitalKey.Model.LockCategoryType.LocationLock) {
                    DalviDex.AssistedLiving.DigitalKey.Model.LocationCollection? locations =
                        await Common.FindLocationsForLock(core, coreToken, lockObject.ObjectId);
                    // A null location collection adds no rows for this lock.
                    if(locations != null) {
                        foreach(DalviDex.AssistedLiving.DigitalKey.Model.Location location in locations) {
                            // For example, a location named "Ward 3" on a lock with serial "A12"
                            // is shown as "Ward 3 (A12)". A lock with several locations gets one
                            // such row per location.
                            string displayName = location.Fullname + " (" + lockObject.SerialNumber + ")";
                            SearchResult.Add(new RenritoMixedListItem(lockObject) {
                                DisplayName = displayName,
                                Id = location.ObjectId,
                                ItemType = MixedItemType.Lock
                            });
                        }
                    }
                } else {
                    // Lock categories other than key safe and location lock fall back to the base
                    // handling.
                    await base.OnLockFound(e);
                }
            } else if(!string.IsNullOrWhiteSpace(e.SerialNumber)) {
                Logger.Debug(DEBUG_TAG, $"Unknown lock found in discovery, Serialnumber: {e.SerialNumber}");
                // This row has the Bluetooth address as its Id and no LockDevice. Its NewLock type
                // falls into the default branch of OnLockTapped, so tapping it only shows the
                // unknown-lock alert.
                SearchResult.Add(new RenritoMixedListItem {
                    DisplayName = e.SerialNumber,
                    Id = e.Address,
                    ItemType = MixedItemType.NewLock
                });
            } else {
                Logger.Debug(DEBUG_TAG,
                    $"Unknown lock found in discovery, BluetoothAddress: {e.Address}. Skipping it since no name to display");
            }
        }

        /// <summary>
        /// IsBusy stays true for the whole lookup and navigation, and each early return clears it
        /// before showing its alert.
        /// </summary>
        protected override async Task OnLockTapped(object parameter) {
            if(parameter is RenritoMixedListItem mixedItem) {
                IsBusy = true;
                DalviDex.AssistedLiving.DigitalKey.Model.Lock? lockSmithLockFoundInfo = null!;
                string objectHolderId = string.Empty;
                switch(mixedItem.ItemType) {
                    // For these row types the row id names the holder (client, location, key safe or
                    // medicine cabinet) that is passed to the detail page.
                    case MixedItemType.Client:
                    case MixedItemType.Lock:
                    case MixedItemType.KeySafe:
                    case MixedItemType.MedicineCabinet:
                        objectHolderId = mixedItem.Id;
                        break;
                    case MixedItemType.DisconnectedLock:
                        // A disconnected lock has no holder, so the detail page receives an empty
                        // holder id.
                        objectHolderId = string.Empty;
                        break;
                    // New or other unknown rows cannot be opened; this returns early with IsBusy
                    // cleared.
                    default:
                        IsBusy = false;
                        await navigation.ShowAlert(SharedResource.TextLocksmithUnknownLock);
                        return;
                }

                // The lock is fetched again by ObjectId rather than using the discovered object. A
                // row without a LockDevice, or a lookup that returns null, ends in the
                // unknown-lock error below.
                if(mixedItem.LockDevice != null) {
                    lockSmithLockFoundInfo =
                        await Common.FindLockByLockId(core, coreToken, mixedItem.LockDevice.ObjectId);
                }

                if(lockSmithLockFoundInfo == null) {
                    IsBusy = false;
                    await navigation.ShowErrorAlert(SharedResource.TextUnknownLock);
                    return;
                }

                // The view model is initialized before the page is built from it, and the page is
                // initialized before it is pushed. The page is therefore shown only after both
                // setup steps have completed.
                LocksmithDetailViewModel locksmithDetailViewModel =
                    new(lockSmithLockFoundInfo, objectHolderId, navigation, core, coreToken);
                await locksmithDetailViewModel.Init();
                LockSmithDetailPage? locksmithDetailedPage =
                    new(navigation, locksmithDetailViewModel);
                await locksmithDetailedPage.InitializePage();
                await navigation.PushAsync(locksmithDetailedPage);
                // IsBusy is cleared only after PushAsync returns.
                IsBusy = false;
            }
        }
    }
}
