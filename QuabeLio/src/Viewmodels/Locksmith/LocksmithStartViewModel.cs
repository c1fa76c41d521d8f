/*
 * Keeps a list of the locks that the server reports as disconnected, and opens a detail page when
 * one of them is tapped. Init loads the list once and then subscribes to two sources of change. A
 * completed cache sync reloads the whole list. A lock update event refetches that single lock.
 * Dispose removes both subscriptions. IsBusy is shared state: loading and navigation set it, and a
 * PropertyChanged handler re-evaluates the tap command so that taps are refused while busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Model.EventManager;
using SharedCore.Request;
using SharedResources.Resources;
using SharedUI.ViewModels;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using TellaRen;
using SharedUI.Navigation;
using TellaRen.Exceptions;
using VelriVex.Helpers;
using QuabeLio.Pages.LockSmith;

using Xamarin.Forms;

namespace QuabeLio.Viewmodels.Locksmith
{
    using Common = VelriVex.Helpers.Common;
    public class LocksmithStartViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = nameof(LocksmithStartViewModel);

        /// <summary>
        /// This collection contains all locks that are in eyes-on disconnected state.
        /// </summary>
        public ConcurrentObservableList<Lock> DisconnectedLocks { get; }

        #region ICommand

        /// <summary>
        /// The command expects a Lock as its parameter, and it can run only while IsBusy is false.
        /// </summary>
        public Command DisconnectedLockTappedCommand { get; }
        #endregion

        public LocksmithStartViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken)
        {
            // The canExecute predicate reads IsBusy, but the UI sees a change only because the
            // PropertyChanged handler attached below calls ChangeCanExecute.
            DisconnectedLockTappedCommand = new Command(parameter => OpenLocksmithDetailPage(parameter).ForgetOrThrow(), parameter => !IsBusy);
            DisconnectedLocks = new ConcurrentObservableList<Lock>();
            PropertyChanged += ExecuteDisconnectedLockTappedCommand;
        }

        private int selectedSegmentIndex = 0;
        public int SelectedSegmentIndex
        {
            get => selectedSegmentIndex;
            set
            {
                // SetProperty stores the value and raises the change notification for the bound
                // view.
                SetProperty(ref selectedSegmentIndex, value);
            }
        }

        public int DisconnectedLocksLayoutIndex { get; set; } = -1;
        public int SearchLocksLayoutIndex { get; set; } = -1;

        public override async Task Init()
        {
            await base.Init();

            // Both subscriptions are made after base.Init, and Dispose undoes them.
            core.AssistedLivingManager.Cache.OnCacheSynchronizeCompleted += Cache_OnCacheSynchronizeCompleted;
            // Update events for Lock objects are routed to OnLockUpdated with the id of the
            // changed object.
            core.DigitalKeyManager.Model.EventManager.ListenFor<Lock>(this, EventType.Updated, string.Empty, OnLockUpdated, true);

            // Unlike the event handlers, a failure here is not caught, so it propagates out of
            // Init.
            await LoadDisconnectedLocks();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The handlers are detached on dispose so that a later cache sync or lock update does not
            // reload into a disposed view model.
            core.AssistedLivingManager.Cache.OnCacheSynchronizeCompleted -= Cache_OnCacheSynchronizeCompleted;
            core.DigitalKeyManager.Model.EventManager.StopListen<Lock>(this, EventType.Updated, string.Empty);
        }

        private async Task LoadDisconnectedLocks()
        {
            // IsBusy is reset in the finally block, so a request that throws does not leave the tap
            // command disabled.
            IsBusy = true;
            try
            {
                Logger.Info(DEBUG_TAG, "Loading disconnected locks", nameof(LoadDisconnectedLocks));

                var request = new GetDisconnectedLocksRequest {Token = coreToken};

                var response = await core.ProcessRequest<GetDisconnectedLocksRequest, GetLocksResponse>(request);
                var loadedDisconnectedLocks = response.Locks;

                // Except compares by Lock equality. For example, if the list holds A and B and the
                // server returns B and C, then C is added, A is removed, and the existing B
                // instance stays. Both queries are lazy, so they are evaluated when counted and
                // again when enumerated.
                var newlyDisconnectedLocks = loadedDisconnectedLocks.Except(DisconnectedLocks);
                var newlyConnectedLocks = DisconnectedLocks.Except(loadedDisconnectedLocks);

                Logger.Info(DEBUG_TAG, $"Adding {newlyDisconnectedLocks.Count()} new disconnected locks", nameof(LoadDisconnectedLocks));
                DisconnectedLocks.AddRange(newlyDisconnectedLocks);

                Logger.Info(DEBUG_TAG, $"Removing {newlyConnectedLocks.Count()} old disconnected locks", nameof(LoadDisconnectedLocks));
                foreach (var lck in newlyConnectedLocks)
                {
                    DisconnectedLocks.Remove(lck);
                }

                Logger.Info(DEBUG_TAG, "Completed loading disconnected locks", nameof(LoadDisconnectedLocks));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Refetches the one lock named by the event, rather than reloading the whole list. If no
        /// lock comes back, the list is left unchanged.
        /// </summary>
        private async Task OnLockUpdated(Type modelType, EventType eventType, string objectId)
        {
            try
            {
                var request = new GetLockByObjectIdRequest {Token = coreToken, LockId = objectId};
                var response = await core.ProcessRequest<GetLockByObjectIdRequest, GetLocksResponse>(request);

                var lck = response.Locks.FirstOrDefault();
                if (lck != null)
                {
                    // Removing first and then re-adding replaces the old instance with the fresh
                    // one when the lock is still disconnected. If it has reconnected, the lock is
                    // simply dropped.
                    DisconnectedLocks.Remove(lck);
                    if (lck.Disconnected)
                    {
                        DisconnectedLocks.Add(lck);
                    }
                }
            }
            catch (TellaRenException e)
            {
                Logger.Error(DEBUG_TAG, $"RenritoSharedCoreException when reloading DisconnectedLocks after LockUpdate, Message: {e}", e);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when reloading DisconnectedLocks after LockUpdate, Exception: {e}", e);
            }
        }

        //LOCKSMITH OPEN DETAIL PAGE
        private async Task OpenLocksmithDetailPage(object parameter)
        {
            // A null or non-Lock parameter does nothing.
            if ((parameter as Lock) != null)
            {
                IsBusy = true;
                // The lock is looked up again by its ObjectId instead of using the tapped
                // instance. A null result shows an unknown-lock alert instead of navigating.
                var lck = await Common.FindLockByLockId(core, coreToken, (parameter as Lock)?.ObjectId);
                if (lck != null)
                {
                    var locksmithDetailViewModel = new LocksmithDetailViewModel(lck, string.Empty, navigation, core, coreToken);
                    // The detail view model and then the page are fully initialized before the
                    // page is pushed.
                    await locksmithDetailViewModel.Init();

                    var locksmithDetailedPage = new LockSmithDetailPage(navigation, locksmithDetailViewModel);
                    await locksmithDetailedPage.InitializePage();

                    await navigation.PushAsync(locksmithDetailedPage);
                }
                else
                {
                    await navigation.ShowErrorAlert(SharedResource.TextUnknownLock, null);
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// A completed cache sync triggers a full reload of the list. Failures are logged here so
        /// that they do not escape the event.
        /// </summary>
        private async Task Cache_OnCacheSynchronizeCompleted()
        {
            try
            {
                await LoadDisconnectedLocks();
            }
            catch (TellaRenException e)
            {
                Logger.Error(DEBUG_TAG, $"RenritoSharedCoreException when reloading DisconnectedLocks after CacheUpdate, Message: {e}", e);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when reloading DisconnectedLocks after CacheUpdate, Exception: {e}", e);
            }
        }

        private void ExecuteDisconnectedLockTappedCommand(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsBusy affects whether the command can run, so every other property change is
            // ignored.
            if (e.PropertyName == nameof(IsBusy))
            {
                DisconnectedLockTappedCommand.ChangeCanExecute();
            }
        }
    }
}
