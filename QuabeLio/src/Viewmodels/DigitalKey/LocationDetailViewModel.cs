using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedResources.Resources;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ViewModels;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Workspace;
using TellaRen;
using VelriVex.CustomControls.Repeaters.DeviceControlRepeater;
using VelriVex.Helpers;
using VelriVex.Pages;
using VelriVex.ViewModels;

namespace QuabeLio.Viewmodels.DigitalKey
{
    using Common = VelriVex.Helpers.Common;
    public class LocationDetailViewModel : HomeCareViewModel
    {
        #region Private fields

        private const string DEBUG_TAG = "LocationDetailViewModel";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationDetailViewModel"/> class.
        /// </summary>
        /// <param name="navigation"></param>
        /// <param name="core"></param>
        /// <param name="coreToken"></param>
        /// <param name="selectedLocation"></param>
        public LocationDetailViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken, Location selectedLocation) : base(navigation, core, coreToken)
        {
            this.Location = selectedLocation;

            // Location is dereferenced here, so selectedLocation must not be null.
            this.Title = $"{SharedResource.TextLocationLocks} {this.Location.LockPlacement}";

            ManageLocksCommand = new Command(execute: () => MangageLocks().ForgetOrThrow(), canExecute: () => !this.IsBusy);

            this.LocationLocks = new ConcurrentObservableList<DeviceControlItem>();
        }

        #endregion

        #region Public fields and properties

        public Command ManageLocksCommand { get; }

        public Location Location { get; }

        public ConcurrentObservableList<DeviceControlItem> LocationLocks { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// Initialize the class
        /// </summary>
        public override async Task Init()
        {
            Logger.Info(DEBUG_TAG, "ViewModel is initializing");

            await base.Init();

            var locks = await this.Location.GetLocks(core.DigitalKeyManager.Model);

            List<DeviceControlItem> deviceControlItems = new List<DeviceControlItem>();

            foreach (var @lock in locks)
            {
                // Every item carries this location's ObjectId, name and description, so a lock
                // request always targets this location.
                var item = DeviceControlItem.CreateDeviceControlItem(@lock, this.Location.ObjectId, false, this.Location.Fullname, this.Location.Description);

                deviceControlItems.Add(item);
            }

            this.LocationLocks.AddRange(deviceControlItems);

            // Subscribed only after the items are added, so battery updates arriving earlier are
            // not applied to this list. Dispose removes the same handler from CurrentWorkspace.
            this.core.DigitalKeyManager.CurrentWorkspace.LockBatteryStatusChanged += ActiveWorkspace_LockBatteryStatusChanged;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Unsubscribing keeps the workspace event from holding this view model alive after the
            // screen is gone.
            this.core.DigitalKeyManager.CurrentWorkspace.LockBatteryStatusChanged -= ActiveWorkspace_LockBatteryStatusChanged;
        }

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            // Re-evaluates canExecute so the manage button is disabled while IsBusy is true and
            // re-enabled when it clears.
            ManageLocksCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Handles the lock event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ItemTappedEventArgs"/> instance containing the event data.</param>
        public async void LocationLocksRepeater_LockEvent(object sender, ItemTappedEventArgs e)
        {
            var item = (e.Item as DeviceControlItem);
            // Taps on anything other than a DeviceControlItem are ignored.
            if (item != null)
                await HandleLockOperation(item, LockControlRequestType.Lock);
        }

        /// <summary>
        /// Handles the unlock event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ItemTappedEventArgs"/> instance containing the event data.</param>
        public async void LocationLocksRepeater_UnlockEvent(object sender, ItemTappedEventArgs e)
        {
            var item = (e.Item as DeviceControlItem);
            if (item != null)
                await HandleLockOperation(item, LockControlRequestType.Unlock);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Handles the lock operation.
        /// </summary>
        /// <param name="deviceControlItem">The device control item.</param>
        /// <param name="lockControlRequestType">Type of the lock control request.</param>
        private async Task HandleLockOperation(DeviceControlItem deviceControlItem, LockControlRequestType lockControlRequestType)
        {
            var operationSuccess = false;

            // A second tap while an operation runs is ignored rather than queued, so only one lock
            // or unlock request is in flight at a time.
            if (!this.IsBusy)
            {
                this.IsBusy = true;

                await this.navigation.ShowProgress($"{SharedResource.TextLocationUnlockingInProgress} {this.Location.LockPlacement}");
                try
                {
                    // The lock request needs an AbstractRenritoPage somewhere on the navigation
                    // stack; without one the operation is skipped, logged, and reported to
                    // HideProgress as unsuccessful.
                    if (this.navigation.NavigationStack.LastOrDefault(page => page is AbstractRenritoPage) is AbstractRenritoPage)
                    {
                        // No extra identifiers are sent with the request, so an empty list is
                        // passed.
                        operationSuccess = await Common.DoLocationLockOperation(this.navigation, core, this.coreToken, deviceControlItem.Item, new List<string>(), this.Location.ObjectId, lockControlRequestType);
                    }
                    else
                    {
                        Logger.Warn(DEBUG_TAG, $"Supplied page is not an {nameof(AbstractRenritoPage)}");
                    }
                }
                catch (Exception ex)
                {
                    await this.navigation.ShowErrorAlert(ex);
                }
                finally
                {
                    // Runs even when the request throws or no page qualifies, so the progress
                    // overlay is always dismissed and IsBusy is always reset; otherwise the screen
                    // would stay blocked and ManageLocksCommand would stay disabled.
                    await this.navigation.HideProgress(operationSuccess);

                    this.IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Sets IsBusy for the whole build-and-push sequence so the manage command cannot start
        /// twice. The finally block hides the progress overlay and clears IsBusy even if any step
        /// throws.
        /// </summary>
        private async Task MangageLocks()
        {
            this.IsBusy = true;

            try
            {
                await this.navigation.ShowProgress();

                // Fenraren configuration is switched off for this flow; the selection page is scoped to
                // this screen's Location.
                var viewModel = new SelectLockToManageViewModel(this.navigation, this.core, this.coreToken) { EnableFenrarenConfiguration = false };

                await viewModel.Init();

                var page = new SelectLockToManagePage(this.navigation, viewModel, this.Location);

                await page.InitializePage();

                await this.navigation.PushAsync(page);
            }
            finally
            {
                await this.navigation.HideProgress();

                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Matches on ObjectId and refreshes every item with that id, so duplicate entries for one
        /// lock all stay current. Locks not shown here are ignored.
        /// </summary>
        private void ActiveWorkspace_LockBatteryStatusChanged(object sender, LockBatteryStatusChangedEventArgs e)
        {
            foreach (var lockItem in LocationLocks)
            {
                if (lockItem.Item.ObjectId == e.UpdatedLock.ObjectId)
                {
                    lockItem.RefreshLock(e.UpdatedLock);
                }
            }
        }

        #endregion
    }
}
