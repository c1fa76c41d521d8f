/*
 * Shows the signed-in user's planned and pre-planned performed workshifts, split into a today list
 * and a future list, and lets the user open one or start an unplanned shift. Init fetches both
 * kinds through core requests, sorts them and replaces the bound lists. Later model insert, update
 * and delete events change single entries through RefreshWorkshifts, which a one-slot semaphore
 * keeps to one call at a time. When both lists are empty, the empty-state image and texts follow
 * the server connection state. Both commands are disabled while either action has IsBusy set.
 */
using SharedCore.Logging;
using SharedCore.Model;
using EventManager = SharedCore.Model.EventManager;
using SharedCore.Time;
using SharedResources.Resources;
using SharedUI;
using SharedUI.Navigation;
using SharedUI.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using TellaRen;
using QuabeLio.Appearance;
using QuabeLio.Pages.TimeAndAttendance;
using Xamarin.Forms;
using static SharedUI.ViewModels.BaseViewModel<TellaRen.RenritoPhoneCoreApi>;
using SharedCore.Server;
using QuabeLio.CustomControls.Repeaters.Workshifts;
using VelriVex.Appearance;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    /// <summary>
    /// View model behind the workshift selection page. Its constructor subscribes to model, cache
    /// and connection events, and Dispose removes those subscriptions again.
    /// </summary>
    internal class WorkshiftSelectorViewModel : HomeCareViewModel
    {

        /// <summary>
        /// Tag passed to every Logger call in this class.
        /// </summary>
        private readonly string DEBUG_TAG;

        /// <summary>
        /// Created with a count of 1, so only one RefreshWorkshifts call edits the lists at a time;
        /// Init does not take it.
        /// </summary>
        private readonly SemaphoreSlim refreshMutex;

        public Command SelectWorkshiftCommand { get; }

        public Command StartUnplannedWorksfhitCommand { get; }

        /// <summary>
        /// Entries that start today, ordered by Time. Init and every refresh replace the whole
        /// list.
        /// </summary>
        public ConcurrentObservableList<WorkshiftItem> TodaysWorkshifts { get; }

        /// <summary>
        /// Entries that start after today, ordered by StartDate and then by Time.
        /// </summary>
        public ConcurrentObservableList<WorkshiftItem> FutureWorkshifts { get; }

        /// <summary>
        /// Computed from the list, so it raises no change notification of its own; Init and
        /// RefreshWorkshifts raise it by name after they replace the lists.
        /// </summary>
        public bool ShowTodaysWorkshifts { get { return TodaysWorkshifts.Any(); } }

        public bool ShowFutureWorkshifts { get { return FutureWorkshifts.Any(); } }

        /// <summary>
        /// This image and the header and description below are shown when both lists are empty;
        /// UpdateNoWorkshiftValues sets all three together.
        /// </summary>
        private ImageSource noWorkshiftImageSource;
        public ImageSource NoWorkshiftImageSource
        {
            get
            {
                return this.noWorkshiftImageSource;
            }
            set
            {
                this.SetProperty(ref this.noWorkshiftImageSource, value);
            }
        }

        private string noWorkshiftHeader;
        public string NoWorkshiftHeader
        {
            get
            {
                return this.noWorkshiftHeader;
            }
            set
            {
                this.SetProperty(ref this.noWorkshiftHeader, value);
            }
        }

        private string noWorkshiftDescription;
        public string NoWorkshiftDescription
        {
            get
            {
                return this.noWorkshiftDescription;
            }
            set
            {
                this.SetProperty(ref this.noWorkshiftDescription, value);
            }
        }

        /// <summary>
        /// Read from the current permissions on each access. When it is false, Init leaves both
        /// lists untouched and only the empty-state texts are set.
        /// </summary>
        public bool IsPlannedTimeAndAttendanceEnabled
        {
            get
            {
                return this.core.TimeAndAttendance.Authorization.Permissions.IsPlannedTimeAndAttendanceEnabled;
            }
        }

        /// <summary>
        /// Receives the ready active-workshift page after an unplanned shift has started. This
        /// class never pushes that page itself.
        /// </summary>
        public event AsyncEventHandler<AbstractRenritoPage> OnUnplannedWorkshiftStarted;

        public WorkshiftSelectorViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : 
            base(navigation, core, coreToken)
        {
            this.DEBUG_TAG = "WorkshiftSelectorViewModel";
            this.refreshMutex = new SemaphoreSlim(1);
            // These fields are set directly, so no change notification is raised before the view
            // binds.
            this.noWorkshiftImageSource = SharedControls.LoadImageSource(DalviDexImages.EmptyStateImage);
            this.noWorkshiftHeader = string.Empty;
            this.noWorkshiftDescription = string.Empty;

            this.Title = string.Format(SharedResource.HelloResource, core.AssistedLivingManager.Authorization.CurrentLoggedInResourceName);

            this.TodaysWorkshifts = new ConcurrentObservableList<WorkshiftItem>();
            this.FutureWorkshifts = new ConcurrentObservableList<WorkshiftItem>();

            // Both can-execute checks read IsBusy; OnIsBusyChanged asks the commands to run them
            // again.
            this.SelectWorkshiftCommand = new Command<WorkshiftItem>((WorkshiftItem item) => this.SelectWorkshift(item), (WorkshiftItem item) => !this.IsBusy);
            this.StartUnplannedWorksfhitCommand = new Command(() => this.StartUnplannedWorkshift(), () => !this.IsBusy);

            // Insert and update events for a performed shift fetch it again by id, while delete
            // events only drop its entry; the planned-shift listeners below follow the same split.
            core.TimeAndAttendance.Model.EventManager.ListenFor<PerformedWorkshift>(this, EventManager.EventType.Inserted, string.Empty, this.OnWorkshiftChanged);
            core.TimeAndAttendance.Model.EventManager.ListenFor<PerformedWorkshift>(this, EventManager.EventType.Updated, string.Empty, this.OnWorkshiftChanged);
            core.TimeAndAttendance.Model.EventManager.ListenFor<PerformedWorkshift>(this, EventManager.EventType.Deleted, string.Empty, this.OnWorkshiftRemoved);

            core.TimeAndAttendance.Model.EventManager.ListenFor<PlannedWorkshift>(this, EventManager.EventType.Inserted, string.Empty, this.OnPlannedWorkshiftChanged);
            core.TimeAndAttendance.Model.EventManager.ListenFor<PlannedWorkshift>(this, EventManager.EventType.Updated, string.Empty, this.OnPlannedWorkshiftChanged);
            core.TimeAndAttendance.Model.EventManager.ListenFor<PlannedWorkshift>(this, EventManager.EventType.Deleted, string.Empty, this.OnPlannedWorkshiftRemoved);

            // A sync empties the cache without per-row events, so its end rebuilds both lists.
            core.AssistedLivingManager.Cache.OnCacheSynchronizeCompleted += this.Init;

            // The handler acts only while both lists are empty.
            this.core.ConnectionStatus.InternetConnectionChanged += this.ConnectionStatus_InternetConnectionChanged;
        }

        public override async Task Init()
        {
            await base.Init();

            if (this.IsPlannedTimeAndAttendanceEnabled)
            {

                // Items are built into local lists first and the bound lists are swapped only at
                // the end. If a request or item creation throws, the previous entries stay visible
                // and the exception leaves Init.
                GetPlannedWorkshiftsResponse plannedWorkshiftResponse = await this.core.ProcessRequest<GetAllPlannedWorkshiftsRequest, GetPlannedWorkshiftsResponse>(new GetAllPlannedWorkshiftsRequest
                {
                    Token = this.coreToken
                });

                List<WorkshiftItem> todaysWorkshifts = new List<WorkshiftItem>();
                List<WorkshiftItem> futureWorkshifts = new List<WorkshiftItem>();

                foreach (PlannedWorkshift workshift in plannedWorkshiftResponse.PlannedWorkshifts)
                {
                    // A planned shift is kept if it starts today or later by the UTC date and is
                    // not completed; today's UTC date decides which list it joins.
                    if (workshift.StartTime.Date >= TimeManager.GetTimeUTC().Date && !workshift.IsCompleted)
                    {
                        if (workshift.StartTime.Date == TimeManager.GetTimeUTC().Date)
                        {
                            todaysWorkshifts.Add(await WorkshiftItem.CreateWorkshiftItem(workshift, this.core.TimeAndAttendance.Model));
                        } else
                        {
                            futureWorkshifts.Add(await WorkshiftItem.CreateWorkshiftItem(workshift, this.core.TimeAndAttendance.Model));
                        }
                    }
                }

                GetWorkshiftsResponse workshiftsResponse = await this.core.ProcessRequest<GetAllWorkshiftsRequest, GetWorkshiftsResponse>(new GetAllWorkshiftsRequest
                {
                    Token = this.coreToken
                });

                foreach (PerformedWorkshift workshift in workshiftsResponse.Workshifts)
                {
                    // A performed shift is kept only if it is pre-planned, not deleted and starts
                    // today or later. Here the comparison uses the local date, not UTC.
                    if (workshift.StartTime.Date >= TimeManager.GetTimeLocal().Date && workshift.IsPrePlanned && workshift.State != WorkshiftState.Deleted)
                    {
                        if (workshift.StartTime.Date == TimeManager.GetTimeLocal().Date)
                        {
                            todaysWorkshifts.Add(await WorkshiftItem.CreateWorkshiftItem(workshift, this.core.TimeAndAttendance.Model));
                        } else
                        {
                            futureWorkshifts.Add(await WorkshiftItem.CreateWorkshiftItem(workshift, this.core.TimeAndAttendance.Model));
                        }
                    }
                }

                this.TodaysWorkshifts.Clear();
                this.FutureWorkshifts.Clear();

                this.TodaysWorkshifts.AddRange(todaysWorkshifts.OrderBy(item => item.Time));
                // Example: future shifts at one day ahead 14:00, two days ahead 08:00 and one day
                // ahead 09:00 come out as one day 09:00, one day 14:00, two days 08:00.
                this.FutureWorkshifts.AddRange(futureWorkshifts.OrderBy(item => item.StartDate).ThenBy(item => item.Time));
            }

            // This runs even when planned time and attendance is off, so the empty state still
            // reflects the connection status.
            await this.UpdateNoWorkshiftValues();

            // Init runs again at the end of a sync, when the view is bound already.
            this.OnPropertyChanged(nameof(this.ShowTodaysWorkshifts));
            this.OnPropertyChanged(nameof(this.ShowFutureWorkshifts));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Each StopListen matches a ListenFor from the constructor, with the same model type,
            // event type and string argument.
            this.core.TimeAndAttendance.Model.EventManager.StopListen<PerformedWorkshift>(this, EventManager.EventType.Inserted, string.Empty);
            this.core.TimeAndAttendance.Model.EventManager.StopListen<PerformedWorkshift>(this, EventManager.EventType.Updated, string.Empty);
            this.core.TimeAndAttendance.Model.EventManager.StopListen<PerformedWorkshift>(this, EventManager.EventType.Deleted, string.Empty);

            this.core.TimeAndAttendance.Model.EventManager.StopListen<PlannedWorkshift>(this, EventManager.EventType.Inserted, string.Empty);
            this.core.TimeAndAttendance.Model.EventManager.StopListen<PlannedWorkshift>(this, EventManager.EventType.Updated, string.Empty);
            this.core.TimeAndAttendance.Model.EventManager.StopListen<PlannedWorkshift>(this, EventManager.EventType.Deleted, string.Empty);

            // Uses the same method group as the subscription, so the same handler is removed.
            this.core.AssistedLivingManager.Cache.OnCacheSynchronizeCompleted -= this.Init;
            this.core.ConnectionStatus.InternetConnectionChanged -= this.ConnectionStatus_InternetConnectionChanged;

            // Drops every subscriber, so the view model keeps no reference to them after disposal.
            this.OnUnplannedWorkshiftStarted = null;
        }

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            // Makes the commands run their !IsBusy checks again, so controls bound to them turn
            // off during an action and back on after it.
            this.SelectWorkshiftCommand.ChangeCanExecute();
            this.StartUnplannedWorksfhitCommand.ChangeCanExecute();
        }

        private async Task UpdateNoWorkshiftValues()
        {
            // The connection state picks one of three sets: no care server, no internet, or any
            // other state with the generic empty texts.
            switch (await this.core.ConnectionStatus.GetConnectionStatus<DalviDex.AssistedLiving.TimeAndAttendance.Server.ServerConnection>(true))
            {
                case ServerConnectionState.RenritoCareNotAvailable:

                    this.NoWorkshiftImageSource = SharedControls.LoadImageSource(DalviDexImages.WorkshiftNoCareImage);
                    this.NoWorkshiftHeader = SharedResource.TextWorkshiftNoRenritoCareConnection;
                    this.NoWorkshiftDescription = SharedResource.TextWorkshiftNoRenritoCareConnectionDescription;

                    break;
                case ServerConnectionState.NoInternet:

                    this.NoWorkshiftImageSource = SharedControls.LoadImageSource(DalviDexSharedImages.NoInternet);
                    this.NoWorkshiftHeader = SharedResource.TextWorkshiftNoInternetConnection;
                    this.NoWorkshiftDescription = SharedResource.TextWorkshiftNoInternetConnectionDescription;

                    break;
                default:

                    this.NoWorkshiftImageSource = SharedControls.LoadImageSource(DalviDexImages.EmptyStateImage);
                    this.NoWorkshiftHeader = SharedResource.TextItWasEmpty;
                    // With planned time and attendance on, the text speaks of planned shifts,
                    // which matches what Init loads.
                    this.NoWorkshiftDescription = this.IsPlannedTimeAndAttendanceEnabled ? SharedResource.TextNoPlannedWorkshiftsFound : SharedResource.TextNoWorkshiftsFound;
                    break;
            }
        }

        /// <summary>
        /// Opens details of given workshift
        /// </summary>
        private async Task SelectWorkshift(WorkshiftItem selectedWorkshift)
        {
            try
            { 
                // Set inside the outer try, so the finally clears it even if logging or showing
                // progress throws.
                this.IsBusy = true;

                Logger.Info(this.DEBUG_TAG, "User selected planned or performed workshift in list");

                // An error is held here and shown only after the progress indicator has been
                // hidden in the finally below.
                Exception delayedException = null;

                try
                {
                    await this.navigation.ShowProgress();

                    AbstractRenritoPage page;

                    // The item wraps either kind of shift. Each kind gets its own view model,
                    // which is initialised before its page is built.
                    if (selectedWorkshift.Item is PlannedWorkshift plannedWorkshift)
                    {
                        ViewPlannedWorkshiftViewModel viewModel = new ViewPlannedWorkshiftViewModel(
                            plannedWorkshift,
                            this.navigation,
                            this.core,
                            this.coreToken);

                        await viewModel.Init();

                        page = new ViewPlannedWorkshiftPage(this.navigation, viewModel);
                    }
                    else if (selectedWorkshift.Item is PerformedWorkshift performedWorkshift)
                    {
                        ViewPerformedWorkshiftViewModel viewModel = new ViewPerformedWorkshiftViewModel(
                            performedWorkshift,
                            this.navigation,
                            this.core,
                            this.coreToken);

                        await viewModel.Init();

                        page = new ViewPerformedWorkshiftPage(this.navigation, viewModel);
                    } else
                    {
                        // Any other item type lands in the catch below and is shown as an unknown
                        // time and attendance error.
                        throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.Unknown);
                    }

                    // The page is initialised before it is pushed onto the navigation stack.
                    await page.InitializePage();

                    await this.navigation.PushAsync(page);
                }
                catch (Exception error)
                {
                    delayedException = error;
                }
                finally
                {
                    await this.navigation.HideProgress();
                }

                if (delayedException != null)
                {
                    this.navigation.ShowErrorAlert(delayedException);
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Starts an unplanned workshift
        /// </summary>
        private async Task StartUnplannedWorkshift()
        {
            try
            {
                this.IsBusy = true;

                Logger.Info(this.DEBUG_TAG, "User selected start unplanned workshift");

                Exception delayedException = null;

                try
                {
                    await this.navigation.ShowProgress(SharedResource.TextStartingWorkshift);

                    // The shift is started in the core first. The active page is built only after
                    // this request returns, so a failure here shows an error and builds no page.
                    await this.core.ProcessRequest<StartWorkshiftRequest, StartWorkshiftResponse>(new StartWorkshiftRequest
                    {
                        Token = this.coreToken
                    });
                    
                    ActiveWorkshiftViewModel viewModel = new ActiveWorkshiftViewModel(
                        this.navigation,
                        this.core,
                        this.coreToken);
                    
                    await viewModel.Init();
                    
                    ActiveWorkshiftPage page= new ActiveWorkshiftPage(this.navigation, viewModel);

                    await page.InitializePage();

                    // The page goes to the subscribers, which decide how to show it. With no
                    // subscriber the shift is still started, but no navigation happens.
                    if (this.OnUnplannedWorkshiftStarted != null)
                    {
                        await this.OnUnplannedWorkshiftStarted(this, page);
                    }

                }
                catch (TellaRen.Exceptions.TellaRenException coreException)
                {
                    delayedException = coreException;

                    Logger.Error(this.DEBUG_TAG, string.Format("RenritoSharedCoreException when starting unplanned workshift. Message: {0}", delayedException), coreException); 
                }
                catch (Exception error)
                {
                    delayedException = error;

                    Logger.Error(this.DEBUG_TAG, string.Format("Exception when starting unplanned workshift. Exception: {0}", delayedException), error);
                }
                finally
                {
                    await this.navigation.HideProgress();
                }

                if (delayedException != null)
                {
                    // The alert is awaited, so IsBusy stays set until the returned task completes.
                    await this.navigation.ShowErrorAlert(delayedException);
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Updates UX Cell with given Id on UI
        /// </summary>
        private async Task OnWorkshiftChanged(Type modelType, EventManager.EventType eventType, string workshiftId)
        {
            try
            {
                // The shift is read again by id rather than taken from the event, so the new entry
                // reflects the current model state.
                GetWorkshiftsResponse response = await this.core.ProcessRequest<GetWorkshiftRequest, GetWorkshiftsResponse>(new GetWorkshiftRequest
                {
                    WorkshiftId = workshiftId,
                    Token = this.coreToken
                });

                PerformedWorkshift workshift = response.Workshifts.FirstOrDefault();

                // Only pre-planned, non-deleted performed shifts are refreshed. Any other result,
                // including no shift at all, leaves the lists as they are, and an existing entry
                // for this id stays.
                if (workshift?.IsPrePlanned == true && workshift != null && workshift.State != WorkshiftState.Deleted)
                {
                    await this.RefreshWorkshifts(workshift, workshiftId);
                }
            }
            catch (Exception error)
            {
                // Errors are logged and not rethrown to the event source.
                Logger.Error(this.DEBUG_TAG, string.Format("Exception when updating UI: {0}", error), error);
            }
        }

        /// <summary>
        /// Updates UX Cell with given Id on UI
        /// </summary>
        private async Task OnPlannedWorkshiftChanged(Type modelType, EventManager.EventType eventType, string plannedWorkshiftId)
        {
            try
            {
                GetPlannedWorkshiftsResponse response = await this.core.ProcessRequest<GetPlannedWorkshiftByIdRequest, GetPlannedWorkshiftsResponse>(new GetPlannedWorkshiftByIdRequest
                {
                    PlannedWorkshiftId = plannedWorkshiftId,
                    Token = this.coreToken
                });

                // If no shift comes back for the id, neither branch below runs and the lists stay
                // as they are.
                PlannedWorkshift plannedWorkshift = response.PlannedWorkshifts.FirstOrDefault();

                // Completed or deleted planned shifts are not refreshed. Any entry already listed
                // for this id is removed.
                if(plannedWorkshift != null && !plannedWorkshift.IsCompleted && plannedWorkshift.State != WorkshiftState.Deleted)
                {
                    await this.RefreshWorkshifts(plannedWorkshift, plannedWorkshiftId);
                }
                else if (plannedWorkshift != null)
                {
                    // Passing null removes the listed entry without adding a new one.
                    await this.RefreshWorkshifts(null, plannedWorkshiftId);
                }

            }
            catch (Exception error)
            {
                Logger.Error(this.DEBUG_TAG, string.Format("Exception when updating UI: {0}", error), error);
            }
        }

        private Task OnWorkshiftRemoved(Type modelType, EventManager.EventType eventType, string workshiftId)
        {
            // Delete events need no fetch: a null shift makes RefreshWorkshifts just drop the
            // entry with this id.
            return this.RefreshWorkshifts(null, workshiftId);
        }

        private Task OnPlannedWorkshiftRemoved(Type modelType, EventManager.EventType eventType, string plannedWorkshiftId)
        {
            return this.RefreshWorkshifts(null, plannedWorkshiftId);
        }

        private async Task RefreshWorkshifts(Workshift workshift, string workshiftId)
        {
            // Acquired before the lists are copied, so two events that arrive together cannot both
            // copy the same old lists and have the later write lose the earlier change.
            await this.refreshMutex.WaitAsync();

            try
            {
                // Works on copies, then replaces the bound lists with one Clear and AddRange each
                // instead of editing them entry by entry.
                List<WorkshiftItem> todaysWorkshifts = this.TodaysWorkshifts.ToList();
                List<WorkshiftItem> futureWorkshifts = this.FutureWorkshifts.ToList();

                // Find returns the first match, so at most one entry per list is removed for the
                // id.
                if (todaysWorkshifts.Exists(workshiftItem => workshiftItem.Item.ObjectId == workshiftId)) {
                    WorkshiftItem item = todaysWorkshifts.Find(workshiftItem => workshiftItem.Item.ObjectId == workshiftId);
                    todaysWorkshifts.Remove(item);
                }

                if (futureWorkshifts.Exists(workshiftItem => workshiftItem.Item.ObjectId == workshiftId))
                {
                    WorkshiftItem item = futureWorkshifts.Find(workshiftItem => workshiftItem.Item.ObjectId == workshiftId);
                    futureWorkshifts.Remove(item);
                }

                // Callers pass null to remove only. Otherwise a new item is inserted, so an update
                // is a removal followed by an addition.
                if(workshift != null)
                {
                    // Both shift kinds are placed by the UTC date here, and a shift that starts
                    // before today is dropped. Example: a shift that moves to start tomorrow
                    // leaves the today list and joins the future list.
                    if (workshift.StartTime.Date >= TimeManager.GetTimeUTC().Date)
                    {
                        if (workshift.StartTime.Date == TimeManager.GetTimeUTC().Date)
                        {
                            todaysWorkshifts.Add(await WorkshiftItem.CreateWorkshiftItem(workshift, this.core.TimeAndAttendance.Model));
                        }
                        else
                        {
                            futureWorkshifts.Add(await WorkshiftItem.CreateWorkshiftItem(workshift, this.core.TimeAndAttendance.Model));
                        }
                    }
                }

                // Sorted again with the same keys as Init, so a moved shift lands in order.
                todaysWorkshifts = todaysWorkshifts.OrderBy(item => item.Time).ToList();
                futureWorkshifts = futureWorkshifts.OrderBy(item => item.StartDate).ThenBy(item => item.Time).ToList();

                this.TodaysWorkshifts.Clear();
                this.FutureWorkshifts.Clear();

                this.TodaysWorkshifts.AddRange(todaysWorkshifts);
                this.FutureWorkshifts.AddRange(futureWorkshifts);

                // The empty-state texts are refreshed only when this refresh leaves both lists
                // empty.
                if(!this.ShowTodaysWorkshifts && !this.ShowFutureWorkshifts)
                {
                    await this.UpdateNoWorkshiftValues();
                }

                this.OnPropertyChanged(nameof(this.ShowTodaysWorkshifts));
                this.OnPropertyChanged(nameof(this.ShowFutureWorkshifts));
            }
            finally
            {
                // Released in finally, so a failed item creation or connection check does not
                // block later refreshes.
                this.refreshMutex.Release();
            }
        }

        private void ConnectionStatus_InternetConnectionChanged(object sender, ConnectionStateEventArgs e)
        {
            // While any entries are showing, the connection change is ignored here.
            if(!this.ShowTodaysWorkshifts && !this.ShowFutureWorkshifts)
            {
                // The returned task is not awaited, so this handler returns before the texts
                // change.
                this.UpdateNoWorkshiftValues();
            }
        }
    }
}
