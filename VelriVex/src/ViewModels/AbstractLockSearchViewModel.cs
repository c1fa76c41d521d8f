/*
 * Runs a lock discovery request and turns each discovered lock into a row in a shared observable
 * list that subclasses show and react to. SearchLocks marks the view model busy, connects the
 * request's discovery event and the progress dialog's cancel event, clears the old results and
 * processes the request. It then disconnects both events, hides the progress, reports any error
 * and calls OnSearchCompleted. Each discovered lock is resolved by category into client, location,
 * medicine-cabinet or unknown rows. Both commands are disabled while IsBusy is true.
 */
using System.Linq;
using SharedCore.Helpers;

namespace VelriVex.Viewmodels
{
    /// <summary>
    /// Subclasses must supply OnLockTapped and can override OnLockFound and OnSearchCompleted to
    /// change how results are built or what happens after a search.
    /// </summary>
    public abstract class AbstractLockSearchViewModel : SharedUI.ViewModels.BaseViewModel<TellaRen.RenritoPhoneCoreApi>
    {
        private const string DEBUG_TAG = "AbstractLockSearchViewModel";

        /// <summary>
        /// Holds the request of the latest search so that CancelSearch can reach it; it is replaced
        /// by each new search and not cleared afterwards.
        /// </summary>
        private DalviDex.AssistedLiving.DigitalKey.Request.DiscoverLocksRequest discoverLocksRequest;

        public AbstractLockSearchViewModel(SharedUI.Navigation.INavigationService navigation, TellaRen.RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken)
        {
            this.Title = SharedResources.Resources.SharedResource.TabSearch;

            // Both commands can run only while IsBusy is false, and OnIsBusyChanged re-queries
            // them. The async work is handed to ForgetOrThrow, so the command call does not wait
            // for the search.
            this.SearchLocksCommand = new Xamarin.Forms.Command(() => SearchLocks().ForgetOrThrow(), () => !this.IsBusy);
            this.LockTappedCommand = new Xamarin.Forms.Command(parameter => this.OnLockTapped(parameter).ForgetOrThrow(), parameter => !this.IsBusy);

            // Created once and kept for the view model's lifetime; each search clears it rather
            // than replacing it, so bindings to the list stay valid.
            this.SearchResult = new SharedCore.Model.ConcurrentObservableList<VelriVex.CustomControls.RenritoMixedListItem>();
        }

        public Xamarin.Forms.Command SearchLocksCommand { get; }

        public Xamarin.Forms.Command LockTappedCommand { get; }

        public SharedCore.Model.ConcurrentObservableList<VelriVex.CustomControls.RenritoMixedListItem> SearchResult { get; }

        protected abstract System.Threading.Tasks.Task OnLockTapped(object parameter);

        /// <summary>
        /// Called once for each discovered lock. A null Object skips the lock entirely, and
        /// categories not handled below add no row. Each row is built from the lock it was found
        /// through.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task OnLockFound(DalviDex.AssistedLiving.DigitalKey.Request.DiscoveredObjectEventArgs<DalviDex.AssistedLiving.DigitalKey.Model.Lock> e)
        {
            DalviDex.AssistedLiving.DigitalKey.Model.Lock lockObject = e.Object;

            if (lockObject != null)
            {
                SharedCore.Logging.Logger.Debug(AbstractLockSearchViewModel.DEBUG_TAG, "Known lock found in discovery: " + e.SerialNumber);

                // Clients
                if (lockObject.Category == DalviDex.AssistedLiving.DigitalKey.Model.LockCategoryType.ClientLock || lockObject.Category == DalviDex.AssistedLiving.DigitalKey.Model.LockCategoryType.KeySafeLock)
                {
                    SharedCore.Logging.Logger.Debug(AbstractLockSearchViewModel.DEBUG_TAG, "This is a Client lock/keysafe, adding as a Client to list");

                    DalviDex.AssistedLiving.Model.ClientCollection clients = await Helpers.Common.FindClientsForLock(this.core, this.coreToken, lockObject.ObjectId);

                    if (clients != null)
                    {
                        foreach (DalviDex.AssistedLiving.Model.Client client in clients)
                        {
                            // Rows are unique by item type and Id. For example, a client reachable
                            // through both a ClientLock and a KeySafeLock gets one row, and it
                            // keeps the lock that was handled first.
                            if (!this.SearchResult.Any(x => x.ItemType == VelriVex.Enums.MixedItemType.Client && x.Id == client.ObjectId))
                            {
                                SharedCore.Logging.Logger.Debug(AbstractLockSearchViewModel.DEBUG_TAG, "Adding Client: " + client.Fullname.MaskWithStars() + " to list");

                                this.SearchResult.Add(new VelriVex.CustomControls.RenritoMixedListItem(lockObject)
                                {
                                    Id = client.ObjectId,
                                    DisplayName = client.Fullname,
                                    ItemType = VelriVex.Enums.MixedItemType.Client
                                });
                            }
                        }
                    }
                }
                else if (lockObject.Category == DalviDex.AssistedLiving.DigitalKey.Model.LockCategoryType.LocationLock)
                {
                    SharedCore.Logging.Logger.Debug(AbstractLockSearchViewModel.DEBUG_TAG, "This is a Location lock, adding as a Location to list");

                    DalviDex.AssistedLiving.DigitalKey.Model.LocationCollection locations = await Helpers.Common.FindLocationsForLock(this.core, this.coreToken, lockObject.ObjectId);

                    if (locations != null)
                    {
                        foreach (DalviDex.AssistedLiving.DigitalKey.Model.Location location in locations)
                        {
                            // The type is part of the key, so a Location and a Client with the
                            // same ObjectId still get separate rows.
                            if (!this.SearchResult.Any(x => x.ItemType == VelriVex.Enums.MixedItemType.Location && x.Id == location.ObjectId))
                            {
                                SharedCore.Logging.Logger.Debug(AbstractLockSearchViewModel.DEBUG_TAG, $"Adding Location: {location.Fullname.MaskWithStars()} to list");

                                this.SearchResult.Add(new VelriVex.CustomControls.RenritoMixedListItem(lockObject)
                                {
                                    DisplayName = location.Fullname,
                                    Id = location.ObjectId,
                                    ItemType = VelriVex.Enums.MixedItemType.Location
                                });
                            }
                        }
                    }
                }
                else if (lockObject.Category == DalviDex.AssistedLiving.DigitalKey.Model.LockCategoryType.MedicineCabinetLock)
                {
                    SharedCore.Logging.Logger.Debug(AbstractLockSearchViewModel.DEBUG_TAG, "This is a MedicineCabinet lock, adding as a MedicinCabinet to list");

                    DalviDex.AssistedLiving.DigitalKey.Model.MedicineCabinetCollection medicineCabinets = await Helpers.Common.FindMedicineCabinetsForLock(this.core, this.coreToken, lockObject.ObjectId);

                    if (medicineCabinets != null)
                    {
                        // Cabinet rows have no duplicate check, so a cabinet returned by two
                        // lookups appears twice.
                        foreach (DalviDex.AssistedLiving.DigitalKey.Model.MedicineCabinet cabinet in medicineCabinets)
                        {
                            SharedCore.Logging.Logger.Debug(AbstractLockSearchViewModel.DEBUG_TAG, "Addning MedicineCabinet: " + cabinet.Fullname.MaskWithStars() + " to list");

                            string displayName = cabinet.Fullname;

                            // A cabinet without a name is shown by the serial number of its first
                            // lock; if the cabinet has no locks, displayName stays null or empty.
                            if (string.IsNullOrEmpty(displayName))
                            {
                                DalviDex.AssistedLiving.DigitalKey.Model.LockCollection cabinetLocks = await cabinet.GetLocks(this.core.DigitalKeyManager.Model, false);

                                DalviDex.AssistedLiving.DigitalKey.Model.Lock cabinetLock = cabinetLocks.FirstOrDefault();

                                if (cabinetLock != null)
                                    displayName = cabinetLock.SerialNumber;
                            }

                            this.SearchResult.Add(new VelriVex.CustomControls.RenritoMixedListItem(lockObject)
                            {
                                Id = cabinet.ObjectId,
                                DisplayName = displayName,
                                ItemType = VelriVex.Enums.MixedItemType.MedicineCabinet
                            });
                        }
                    }
                }
                else if (lockObject.Category == DalviDex.AssistedLiving.DigitalKey.Model.LockCategoryType.Unknown)
                {
                    // Unknown locks need no lookup: the lock's own ObjectId and SerialNumber make
                    // the row, with no duplicate check.
                    this.SearchResult.Add(new VelriVex.CustomControls.RenritoMixedListItem(lockObject)
                    {
                        Id = lockObject.ObjectId,
                        DisplayName = lockObject.SerialNumber,
                        ItemType = VelriVex.Enums.MixedItemType.Unknown
                    });
                }
            }
        }

        /// <summary>
        /// The exception is null when the request finished without throwing. The default only logs
        /// the row count at this moment, which counts rows rather than distinct locks.
        /// </summary>
        protected virtual System.Threading.Tasks.Task OnSearchCompleted(System.Exception exception)
        {
            SharedCore.Logging.Logger.Info(AbstractLockSearchViewModel.DEBUG_TAG, $"Search completed. Found {this.SearchResult.Count} locks");

            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Re-evaluates both commands' can-execute checks so bound controls enable or disable as
        /// IsBusy changes.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            this.SearchLocksCommand.ChangeCanExecute();
            this.LockTappedCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Adapts the request's synchronous event to the async virtual handler; the += and -= in
        /// SearchLocks pick this overload because its signature matches the event.
        /// </summary>
        private void OnLockFound(object sender, DalviDex.AssistedLiving.DigitalKey.Request.DiscoveredObjectEventArgs<DalviDex.AssistedLiving.DigitalKey.Model.Lock> e)
        {
            this.OnLockFound(e).ForgetOrThrow(nameof(this.OnLockFound));
        }

        private async System.Threading.Tasks.Task SearchLocks()
        {
            // Set before any await, so both commands' can-execute checks fail for the whole
            // search, including cleanup.
            this.IsBusy = true;
            System.Exception exception = null;

            this.discoverLocksRequest = new DalviDex.AssistedLiving.DigitalKey.Request.DiscoverLocksRequest
            {
                Token = this.coreToken
            };
            // Subscribed before the request is processed, so no discovery is missed.
            this.discoverLocksRequest.DiscoveredObject += this.OnLockFound;

            try
            {
                // Connected before the progress dialog appears, so cancelling the dialog reaches
                // CancelSearch and cancels the running request.
                this.navigation.ProgressCanceled += this.CancelSearch;

                await this.navigation.ShowProgress(SharedResources.Resources.SharedResource.TextSearchForLocks, false, true, null, nameof(this.SearchLocks));

                // Old rows are removed only after the progress is showing and before any new
                // discovery can arrive.
                this.SearchResult.Clear();

                await this.core.ProcessRequest<DalviDex.AssistedLiving.DigitalKey.Request.DiscoverLocksRequest, DalviDex.AssistedLiving.DigitalKey.Response.DiscoverLocksResponse>(this.discoverLocksRequest);
            }
            catch (System.Exception ex)
            {
                // The error is kept rather than rethrown, so the cleanup below always runs and
                // callers of the command see no exception.
                exception = ex;
            }
            finally
            {
                // Both handlers are removed on success and on failure, so a finished request or a
                // later progress dialog cannot call back into this search.
                this.discoverLocksRequest.DiscoveredObject -= this.OnLockFound;
                this.navigation.ProgressCanceled -= this.CancelSearch;

                // Progress is hidden before the error alert, so the alert does not appear under
                // the progress overlay.
                await this.navigation.HideProgress(false, nameof(this.SearchLocks));

                if (exception != null)
                    await this.navigation.ShowErrorAlert(exception);

                await this.OnSearchCompleted(exception);

                // Cleared last, so the commands stay disabled while OnSearchCompleted runs,
                // including any override.
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Does nothing if no search has created a request yet; otherwise asks the current request
        /// to cancel.
        /// </summary>
        private async System.Threading.Tasks.Task CancelSearch()
        {
            if (this.discoverLocksRequest != null)
                await this.discoverLocksRequest.CancelAsync();
        }
    }
}
