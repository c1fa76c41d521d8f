/*
 * Backs a client's lock screen. Init loads the client's own locks and the locks held by its key
 * safes, medicine cabinets and locations into four observable lists, raising the matching Show
 * flags after each section so the view can show or hide it. Tap handlers from the repeaters run
 * lock, unlock, arrive and depart operations behind an IsBusy guard, showing progress first and
 * hiding it with the outcome. After Init subscribes to the workspace battery event, battery
 * updates refresh matching items in place until Dispose unsubscribes. ManageLocksCommand opens a
 * lock selection page and is enabled only while not busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedUI.Pages;
using SharedUI.ViewModels;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Workspace;
using DalviDex.AssistedLiving.Model;
using TellaRen;
using VelriVex.CustomControls.Repeaters.ClientsRepeater;
using VelriVex.CustomControls.Repeaters.DeviceControlRepeater;
using VelriVex.Helpers;
using VelriVex.Pages;
using VelriVex.ViewModels;
using SharedUI.Navigation;
using DalviDex.AssistedLiving.DigitalKey.Extensions;
using Xamarin.Forms;

namespace QuabeLio.Viewmodels.Common
{
    public class LockViewModel : HomeCareViewModel
    {
        #region public properties
        /// <summary>
        /// Runs ManageLocks without awaiting it, through ForgetOrThrow; its can-execute is !IsBusy,
        /// which is re-evaluated in OnIsBusyChanged.
        /// </summary>
        public Command ManageLocksCommand { get; }

        /// <summary>
        /// Each item pairs a lock with the ObjectId of the object holding it: the client here, and
        /// a key safe, medicine cabinet or location in the lists below.
        /// </summary>
        public ConcurrentObservableList<DeviceControlItem> ClientLocks { get; }
        public ConcurrentObservableList<DeviceControlItem> Keysafes { get; }
        public ConcurrentObservableList<DeviceControlItem> MedicineCabinets { get; }
        public ConcurrentObservableList<DeviceControlItem> LocationLocks { get; }
        public Client Client
        {
            get => this.client;
            set => this.SetProperty(ref this.client, value);
        }
        public ClientItem ClientItem
        {
            get => this.clientItem;
            set => this.SetProperty(ref this.clientItem, value);
        }
        /// <summary>
        /// These flags are computed from the list counts and not stored, so the view only sees a
        /// new value when PropertyChanged is raised for the name, which Init does after filling
        /// each list.
        /// </summary>
        public bool ShowClientLocks => this.ClientLocks.Count > 0;
        public bool ShowKeysafes => this.Keysafes.Count > 0;
        public bool ShowMedicineCabinets => this.MedicineCabinets.Count > 0;
        public bool ShowLocationLocks => this.LocationLocks.Count > 0;
        /// <summary>
        /// True only when all four lists are empty; one key safe lock alone is enough to make it
        /// false.
        /// </summary>
        public bool ShowEmptyState => !this.ShowClientLocks && !this.ShowKeysafes && !this.ShowMedicineCabinets && !this.ShowLocationLocks;
        /// <summary>
        /// The manage button stays visible on an empty screen when Fenraren signing is enabled, so
        /// locks can still be configured for a client who has none listed.
        /// </summary>
        public bool ShowManageLocks => !this.ShowEmptyState || this.core.AssistedLivingManager.Authorization.Permissions.EnableFenrarenSigning;
        #endregion

        #region private fields
        /// <summary>
        /// Tag passed to Logger so entries from this view model can be told apart.
        /// </summary>
        private const string DEBUG_TAG = "LockViewModel";

        private Client client;
        private ClientItem clientItem;
        #endregion

        #region ctor
        /// <summary>
        /// The client is assigned to the field, not the property, so no change notification is
        /// raised during construction.
        /// </summary>
        public LockViewModel(Client client, SharedUI.Navigation.INavigationService navigation, TellaRen.RenritoPhoneCoreApi core, string coreToken = "")
            : base(navigation, core, coreToken)
        {
            this.client = client;
            this.ClientLocks = new ConcurrentObservableList<DeviceControlItem>();
            this.Keysafes = new ConcurrentObservableList<DeviceControlItem>();
            this.MedicineCabinets = new ConcurrentObservableList<DeviceControlItem>();
            this.LocationLocks = new ConcurrentObservableList<DeviceControlItem>();
            this.ManageLocksCommand = new Command(() => ManageLocks().ForgetOrThrow(), () => !this.IsBusy);
        }
        #endregion
        #region methods
        /// <summary>
        /// All four collections are fetched with doRefresh false before any list is filled, and the
        /// battery event is subscribed only at the end. A battery change raised while loading is
        /// not applied to items added before the subscription.
        /// </summary>
        public override async Task Init()
        {
            Logger.Info(DEBUG_TAG, "ViewModel is initializing");
            await base.Init();

            this.ClientItem = await ClientItem.CreateClientItem(this.core, this.client);

            var clientKeySafes = await this.client.ClientKeySafes(this.core.DigitalKeyManager.Model, doRefresh: false);
            KeySafeCollection keySafes = clientKeySafes;
            var clientLocations = await this.client.ClientLocations(this.core.DigitalKeyManager.Model, doRefresh: false);
            LocationCollection locations = clientLocations;
            var clientLocks = await this.client.GetLocks(this.core.DigitalKeyManager.Model, false);
            LockCollection clientLockCollection = clientLocks;
            var clientMedicineCabinets = await this.client.ClientMedicineCabinets(this.core.DigitalKeyManager.Model, doRefresh: false);
            MedicineCabinetCollection mediCabinets = clientMedicineCabinets;

            foreach (var lck in clientLockCollection)
            {
                // The serial number is shown only when the client has more than one lock, to tell
                // them apart; one lock gets an empty description, two locks each show their own
                // serial.
                var desc = clientLockCollection.Count > 1 ? lck.SerialNumber : string.Empty;
                this.ClientLocks.Add(DeviceControlItem.CreateDeviceControlItem(lck, client.ObjectId, showWakeUpInfo: true, description: desc));
            }
            OnPropertyChanged(nameof(this.ShowClientLocks));

            foreach (var ks in keySafes)
            {
                // Locks are fetched one key safe at a time and each item is headed by that key
                // safe's description.
                var ksLocks = await ks.GetLocks(this.core.DigitalKeyManager.Model, false);
                foreach (var lck in ksLocks)
                {
                    // The count is per key safe, so a key safe with one lock shows no serial even
                    // if another key safe holds three.
                    var desc = ksLocks.Count > 1 ? lck.SerialNumber : string.Empty;
                    this.Keysafes.Add(DeviceControlItem.CreateDeviceControlItem(lck, ks.ObjectId, showWakeUpInfo: true, header: ks.Description, description: desc));
                }
            }
            OnPropertyChanged(nameof(this.ShowKeysafes));

            foreach (var mc in mediCabinets)
            {
                var mediCabLocks = await mc.GetLocks(this.core.DigitalKeyManager.Model, false);
                foreach (var lck in mediCabLocks)
                {
                    var desc = mediCabLocks.Count > 1 ? lck.SerialNumber : string.Empty;
                    this.MedicineCabinets.Add(DeviceControlItem.CreateDeviceControlItem(lck, mc.ObjectId, showWakeUpInfo: true, header: mc.Description, description: desc));
                }
            }
            OnPropertyChanged(nameof(this.ShowMedicineCabinets));
            
            // Location locks use the location's description rather than a serial number, whatever
            // the number of locks.
            foreach (var loc in locations)
            {
                var locksAtLoc = await loc.GetLocks(this.core.DigitalKeyManager.Model, false);
                foreach (var lck in locksAtLoc)
                {
                    this.LocationLocks.Add(DeviceControlItem.CreateDeviceControlItem(lck,
                        loc.ObjectId,
                        showWakeUpInfo: true,
                        header: !this.client.IsConfidentialityFlagged
                            ? loc.Fullname
                            : loc.LockPlacement,
                        description: loc.Description));
                }
            }
            OnPropertyChanged(nameof(this.ShowLocationLocks));

            // This subscription is removed in Dispose; without that, the workspace would keep
            // calling into this instance after it is gone.
            this.core.DigitalKeyManager.CurrentWorkspace.LockBatteryStatusChanged += this.ActiveWorkspace_LockBatteryStatusChanged;
        }

        /// <summary>
        /// Does nothing unless digital key management is enabled and CoreInfo reports that a
        /// critical battery denies lock communication; a null CoreInfo counts as false.
        /// </summary>
        public async Task CheckAndShowDischargedBatteryPopup()
        {
            if (core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled)
            {
                if (this.core.CoreInfo?.IsCriticalBatteryDenyLockCommunication ?? false)
                {
                    // The client is added first as a lock holder, followed by its key safes,
                    // locations and medicine cabinets, so the helper can check every device shown
                    // on this screen.
                    var clientLocksWithHolders = new List<RenritoObjectHolder> { client };
                    var keySafes = await client.ClientKeySafes(core.DigitalKeyManager.Model, doRefresh: false);
                    clientLocksWithHolders.AddRange(keySafes);
                    var clientLocations = await client.ClientLocations(core.DigitalKeyManager.Model, doRefresh: false);
                    clientLocksWithHolders.AddRange(clientLocations);
                    var clientMedCabinets = await client.ClientMedicineCabinets(core.DigitalKeyManager.Model, doRefresh: false);
                    clientLocksWithHolders.AddRange(clientMedCabinets);
                    await VelriVex.Helpers.Common.CheckAndShowDischargedBatteryPopup(this.core.DigitalKeyManager.Model, this.core.Settings, clientLocksWithHolders);
                }
            }
        }

        /// <summary>
        /// The base is disposed first, then the handler added at the end of Init is removed from
        /// the current workspace.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            core.DigitalKeyManager.CurrentWorkspace.LockBatteryStatusChanged -= this.ActiveWorkspace_LockBatteryStatusChanged;
        }

        /// <summary>
        /// Re-evaluates the manage command so its button turns off as soon as any operation sets
        /// IsBusy, and back on when it is cleared.
        /// </summary>
        protected override Task OnIsBusyChanged()
        {
            base.OnIsBusyChanged();
            this.ManageLocksCommand.ChangeCanExecute();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Setting IsBusy disables ManageLocksCommand through OnIsBusyChanged and blocks the tap
        /// handlers. The selection view model and its page are both initialised before the push, so
        /// the page opens already populated while the progress indicator is showing.
        /// </summary>
        private async Task ManageLocks()
        {
            this.IsBusy = true;

            await navigation.ShowProgress(string.Empty, caller: nameof(ManageLocks));
            var viewModel = new SelectLockToManageViewModel(this.navigation, this.core, this.coreToken, this.Client)
            {
                EnableFenrarenConfiguration = true
            };

            await viewModel.Init();

            var page = new SelectLockToManagePage(this.navigation, viewModel, this.client);
            await page.InitializePage();

            await navigation.PushAsync(page);

            await navigation.HideProgress(false, nameof(ManageLocks));

            this.IsBusy = false;
        }

        /// <summary>
        /// Handlers are async void because they are wired to repeater events. A tap that arrives
        /// while another operation is busy is dropped.
        /// </summary>
        public async void ClientLocksRepeater_DepartureEvent(object sender, ItemTappedEventArgs e)
        {
            if (this.IsBusy)
                return;
            this.IsBusy = true;
            
            // The repeater passes the tapped DeviceControlItem; its Item is the Lock built in
            // Init.
            var lockItem = (DeviceControlItem)e.Item;
            await navigation.ShowProgress($"{SharedResources.Resources.SharedResource.TextClientLeaveInProgress} {client.Fullname}", caller: nameof(this.ClientLocksRepeater_DepartureEvent));

            // The progress shown above is hidden inside DoClientLockOperation's finally, so it is
            // closed on success and on failure.
            await this.DoClientLockOperation(lockItem.Item, LockControlRequestType.Depart).ConfigureAwait(true);
            this.IsBusy = false;
        }

        public async void ClientLocksRepeater_ArrivalEvent(object sender, ItemTappedEventArgs e)
        {
            if (this.IsBusy)
                return;
            this.IsBusy = true;
            
            var lockItem = (DeviceControlItem)e.Item;
            await navigation.ShowProgress($"{SharedResources.Resources.SharedResource.TextClientArriveInProgress} {client.Fullname}", caller: nameof(this.ClientLocksRepeater_ArrivalEvent));

            await this.DoClientLockOperation(lockItem.Item, LockControlRequestType.Arrive).ConfigureAwait(true);
            this.IsBusy = false;
        }

        /// <summary>
        /// Unlike the client lock handlers, this one handles its own errors and hides progress
        /// here, passing the success flag.
        /// </summary>
        public async void ClientLocationsRepeater_LockEvent(object sender, ItemTappedEventArgs e)
        {
            if (this.IsBusy)
                return;
            this.IsBusy = true;

            bool operationSuccess = false;

            var lockItem = (DeviceControlItem)e.Item;
            await navigation.ShowProgress($"{SharedResources.Resources.SharedResource.TextLocationLockingInProgress} {lockItem.Description}", caller: nameof(this.ClientLocationsRepeater_LockEvent));

            try
            {
                // The lock call is made only when an AbstractRenritoPage is on the stack. The
                // matched page is not used further; without one, the throw sends the user to the
                // error alert path.
                if (this.navigation.NavigationStack.LastOrDefault(page => page is AbstractRenritoPage) is AbstractRenritoPage currentActivePage)
                {
                    // The client's ObjectId goes as a one-element list, together with the item's
                    // current device owner.
                    operationSuccess = await VelriVex.Helpers.Common.DoLocationLockOperation(this.navigation, this.core, this.coreToken, lockItem.Item, new List<string>() { this.client.ObjectId }, lockItem.CurrentDeviceOwner, LockControlRequestType.Lock).ConfigureAwait(true);
                }
                else
                {
                    throw new ArgumentException("Wrong page type");
                }
            }
            catch (Exception ex)
            {
                await navigation.ShowErrorAlert(ex);
            }
            finally
            {
                await navigation.HideProgress(operationSuccess, nameof(this.ClientLocationsRepeater_LockEvent));
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Same flow as the location lock handler, with Unlock as the request type.
        /// </summary>
        public async void ClientLocationsRepeater_UnlockEvent(object sender, ItemTappedEventArgs e)
        {
            if (this.IsBusy)
                return;
            this.IsBusy = true;

            bool operationSuccess = false;

            var lockItem = (DeviceControlItem)e.Item;
            await navigation.ShowProgress($"{SharedResources.Resources.SharedResource.TextLocationUnlockingInProgress} {lockItem.Description}", caller: nameof(this.ClientLocationsRepeater_UnlockEvent));

            try
            {
                if (this.navigation.NavigationStack.LastOrDefault(page => page is AbstractRenritoPage) is AbstractRenritoPage currentActivePage)
                {
                    operationSuccess = await VelriVex.Helpers.Common.DoLocationLockOperation(this.navigation, this.core, this.coreToken, lockItem.Item, new List<string>() { this.client.ObjectId }, lockItem.CurrentDeviceOwner, LockControlRequestType.Unlock).ConfigureAwait(true);
                }
                else
                {
                    throw new ArgumentException("Wrong page type");
                }
            }
            catch (Exception ex)
            {
                await navigation.ShowErrorAlert(ex);
            }
            finally
            {
                await navigation.HideProgress(operationSuccess, nameof(this.ClientLocationsRepeater_UnlockEvent));
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Same flow as the arrival and departure handlers, with Lock as the request type.
        /// </summary>
        public async void ClientLocksRepeater_LockEvent(object sender, ItemTappedEventArgs e)
        {
            if (this.IsBusy)
                return;
            this.IsBusy = true;

            var lockItem = (DeviceControlItem)e.Item;
            await navigation.ShowProgress($"{SharedResources.Resources.SharedResource.TextClientLockingInProgress} {client.Fullname}", caller: nameof(this.ClientLocksRepeater_LockEvent));

            await this.DoClientLockOperation(lockItem.Item, LockControlRequestType.Lock).ConfigureAwait(true);
            this.IsBusy = false;
        }

        /// <summary>
        /// Same flow again, with Unlock as the request type.
        /// </summary>
        public async void ClientLocksRepeater_UnlockEvent(object sender, ItemTappedEventArgs e)
        {
            if (this.IsBusy)
                return;
            this.IsBusy = true;

            var lockItem = (DeviceControlItem)e.Item;
            await navigation.ShowProgress($"{SharedResources.Resources.SharedResource.TextClientUnlockingInProgress} {client.Fullname}", caller: nameof(this.ClientLocksRepeater_UnlockEvent));

            await this.DoClientLockOperation(lockItem.Item, LockControlRequestType.Unlock).ConfigureAwait(true);
            this.IsBusy = false;
        }

        /// <summary>
        /// The core request timer is paused for the whole operation and resumed in finally,
        /// including when an exception is thrown. Any exception is logged and shown as an alert,
        /// and progress is always hidden with the computed result.
        /// </summary>
        private async Task DoClientLockOperation(Lock lockDevice, LockControlRequestType op)
        {
            bool lockOperationSuccess = false;
            try
            {
                this.core.RequestTimerPause();

                // The active page is the last AbstractRenritoPage on the stack. If there is none,
                // it falls back to the current tab of the last tabbed page, provided that tab is
                // an AbstractRenritoPage.
                var currentActivePage = this.navigation.NavigationStack.LastOrDefault(page => page is AbstractRenritoPage) as AbstractRenritoPage;

                if (currentActivePage is null &&
                    this.navigation.NavigationStack.LastOrDefault(page => page is RenritoCustomTabbedPage) is RenritoCustomTabbedPage tabbedPage)
                {
                    currentActivePage = tabbedPage.CurrentPage as AbstractRenritoPage;
                }

                if (currentActivePage is not null)
                {
                    var lockControlResponse = await VelriVex.Helpers.Common.DoClientLockOperation(this.navigation, this.core, this.coreToken, lockDevice, new List<string>() { this.client.ObjectId }, op).ConfigureAwait(true);
                    // All three conditions must hold: a cancelled response counts as a failure
                    // even if the lock engine reported success, and a null response counts as a
                    // failure.
                    lockOperationSuccess = lockControlResponse is not null
                        && !lockControlResponse.HasBeenCancelled
                        && lockControlResponse.LockEngineControlSuccessfull;
                }
                else
                {
                    // Reached when neither the stack nor a tab yields an AbstractRenritoPage; the
                    // catch below turns it into an error alert.
                    throw new ArgumentException("Wrong page type");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Error during DoClientLockOperation. Ex: {ex}", ex);
                await this.navigation.ShowErrorAlert(ex);
            }
            finally
            {
                await this.navigation.HideProgress(lockOperationSuccess, nameof(this.DoClientLockOperation));

                this.core.RequestTimerResume();
            }
        }
        #endregion

        /// <summary>
        /// The updated lock is searched for in all four lists, since the same lock can appear in
        /// more than one section.
        /// </summary>
        private void ActiveWorkspace_LockBatteryStatusChanged(object sender, LockBatteryStatusChangedEventArgs e)
        {
            FindAndRefreshLock(this.ClientLocks, e.UpdatedLock);
            FindAndRefreshLock(this.Keysafes, e.UpdatedLock);
            FindAndRefreshLock(this.MedicineCabinets, e.UpdatedLock);
            FindAndRefreshLock(this.LocationLocks, e.UpdatedLock);
        }

        /// <summary>
        /// Locks are matched by ObjectId, and every matching item is refreshed, not just the first.
        /// </summary>
        private void FindAndRefreshLock(IEnumerable<DeviceControlItem> locks, Lock updatedLock)
        {
            foreach (var lckCntrlItem in locks)
            {
                if (lckCntrlItem.Item.ObjectId == updatedLock.ObjectId)
                {
                    lckCntrlItem.RefreshLock(updatedLock);
                }
            }
        }
    }
}
