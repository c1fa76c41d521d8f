/*
 * Backs the screen shown while a personal-assistance workshift is active for one client. It shows
 * the client's details, the activity's note, the workshift's breaks and a choice between
 * nightwatch and assistance service, and it offers commands to change them. After construction,
 * Init must be called. It throws when no workshift is active, then loads timesheets, the note, the
 * breaks and the client's services in that order. Core model events keep the note and the
 * BreakItems list current: the handlers query the server again rather than trusting the event
 * payload. Each break time a user picks passes through CheckTimeAndDate before it is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SharedCore.Logging;
using SharedCore.Model;
using EventManager = SharedCore.Model.EventManager;
using SharedCore.Request;
using SharedCore.Time;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Request;
using DalviDex.AssistedLiving.PersonalAssistance.Response;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using BreakRepeaters = QuabeLio.CustomControls.Repeaters.BreakRepeaters;
using QuabeLio.Helpers;
using QuabeLio.Pages.Common;
using QuabeLio.Pages.PersonalAssistance;
using QuabeLio.Pages.TimeAndAttendance;
using QuabeLio.Viewmodels.Common;
using QuabeLio.Viewmodels.TimeAndAttendance;
using VelriVex;
using VelriVex.Helpers;
using TellaRen.Exceptions;
using SharedUI;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using SharedResources.Resources;
using DalviDex.AssistedLiving.PersonalAssistance.Server;
using SharedCore.Server;
using SharedUI.Popup;
using SharedCore.Helpers;

namespace QuabeLio.Viewmodels.PersonalAssistance
{
    /// <summary>
    /// Receives navigation, core and coreToken through the base constructor. Every server call in
    /// this class goes through core.ProcessRequest with coreToken, except EndWorkshift, which
    /// builds its next view model from the app-wide core and a freshly fetched app token.
    /// </summary>
    public class PaActiveWorkshiftViewModel : PAViewModel
    {
        #region Constants and fields

        /// <summary>
        /// Tag used for the debug, warning and error log entries written by Init and the event
        /// handlers. The button actions log under a different literal tag.
        /// </summary>
        private const string DEBUG_TAG = "PaActiveWorkshiftViewModel";

        /// <summary>
        /// Backing field for ActivityNote. Null means the activity has no note yet, which shows the
        /// create button instead of the note.
        /// </summary>
        private ActivityNote activityNote;

        /// <summary>
        /// Backing field for IsNightwatch. Inside this class it is set to true only by Init.
        /// SetProvidedService reads it to pick a service, and EndWorkshift passes it to the
        /// verification page.
        /// </summary>
        private bool isNightwatch;

        /// <summary>
        /// Backing field for ShowServices. Init sets it to true whenever the client has a
        /// nightwatch service ordered, and nothing here sets it back to false.
        /// </summary>
        private bool showServices;
        #endregion

        #region Constructors

        /// <summary>
        /// Stores the client and activity, creates the break list and subscribes to model events
        /// before any command exists. No data is loaded until Init runs.
        /// </summary>
        public PaActiveWorkshiftViewModel(Client client, PerformedClientActivity performedClientActivity, INavigationService navigation, TellaRen.RenritoPhoneCoreApi core, string coreToken = "")
            : base(navigation, core, coreToken)
        {
            Client = client;
            PerformedClientActivity = performedClientActivity;

            BreakItems = new ConcurrentObservableList<BreakRepeaters.BreakItem>(new BreakRepeaters.BreakComparer());

            // Client Activity Notes
            core.TimeAndAttendance.Model.EventManager.ListenFor<ActivityNote>(this, EventManager.EventType.Inserted, string.Empty, OnActivityNoteChanged, false);
            // Inserted, Updated, Deleted and Cleared note events all go to the same handler. That
            // handler ignores the event type and id and simply reads the activity's comments
            // again.
            core.TimeAndAttendance.Model.EventManager.ListenFor<ActivityNote>(this, EventManager.EventType.Updated, string.Empty, OnActivityNoteChanged, false);
            core.TimeAndAttendance.Model.EventManager.ListenFor<ActivityNote>(this, EventManager.EventType.Deleted, string.Empty, OnActivityNoteChanged, false);
            core.TimeAndAttendance.Model.EventManager.ListenFor<ActivityNote>(this, EventManager.EventType.Cleared, string.Empty, OnActivityNoteChanged, false);

            // Breaks
            core.PersonalAssistanceManager.Model.EventManager.ListenFor<Break>(this, EventManager.EventType.Inserted, string.Empty, OnBreakInserted, true);
            // Breaks are listened for on the personal-assistance model rather than the
            // time-and-attendance model used for notes. Each break event type has its own handler
            // because each one patches BreakItems differently. Insert and update pass true as the
            // last argument, while delete and clear pass false.
            core.PersonalAssistanceManager.Model.EventManager.ListenFor<Break>(this, EventManager.EventType.Updated, string.Empty, OnBreakUpdated, true);
            core.PersonalAssistanceManager.Model.EventManager.ListenFor<Break>(this, EventManager.EventType.Deleted, string.Empty, OnBreakRemoved, false);
            core.PersonalAssistanceManager.Model.EventManager.ListenFor<Break>(this, EventManager.EventType.Cleared, string.Empty, OnBreaksCleared, false);

            // Commands
            CreateBreakCommand = new Command(() => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(CreateBreak()),
                () => !IsBusy);
            // Each command hands its async action to ForgetOrThrow, so execution returns at once.
            // Each can-execute check is only !IsBusy, which is why OnIsBusyChanged must re-query
            // every command after IsBusy changes.
            EditBreakTimeAndDateCommand = new Command((parameter) => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(EditBreakTimeAndDate(parameter)),
                (parameter) => !IsBusy);
            DeleteBreakCommand = new Command((parameter) => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(DeleteBreak(parameter)),
                (parameter) => !IsBusy);
            CreateNoteCommand = new Command(() => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(CreateNote()),
                 () => !IsBusy);
            EditNoteCommand = new Command(() => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(EditNote()),
              () => !IsBusy);
            OpenDocumentationCommand = new Command(() => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(OpenDocumentation()),
              () => !IsBusy);
            EndWorkshiftCommand = new Command(() => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(EndWorkshift()),
                () => !IsBusy);
            LogoutCommand = new Command(() => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(Logout()),
                () => !IsBusy);

            // Runs SetProvidedService, which reads IsNightwatch as it stands at that moment. This
            // command does not flip the flag itself, so the flag must already hold the wanted
            // choice when it runs.
            ToggleNightwatchCommand = new Command(() => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(SetProvidedService()),
                () => !IsBusy);

        }
        #endregion

        #region Properties

        public Command CreateBreakCommand { get; }
        public Command EditBreakTimeAndDateCommand { get; }
        public Command DeleteBreakCommand { get; }
        public Command CreateNoteCommand { get; }
        public Command EditNoteCommand { get; }
        public Command OpenDocumentationCommand { get; }
        public Command EndWorkshiftCommand { get; }
        public Command LogoutCommand { get; }

        public Command ToggleNightwatchCommand { get; }

        /// <summary>
        /// Bound list of break rows, holding breaks with their times converted to local time.
        /// CheckTimeAndDate passes its current contents as the collection a candidate interval is
        /// verified against.
        /// </summary>
        public ConcurrentObservableList<BreakRepeaters.BreakItem> BreakItems { get; }

        public Client Client { get; }

        public PerformedClientActivity PerformedClientActivity { get; }

        /// <summary>
        /// The setter also raises ShowCreateNoteButton and ShowNote. Both are computed from this
        /// field, and bindings would otherwise not refresh. Only Init and OnActivityNoteChanged
        /// assign it.
        /// </summary>
        public ActivityNote ActivityNote
        {
            get => activityNote;
            private set
            {
                activityNote = value;
                OnPropertyChanged(nameof(ActivityNote));
                OnPropertyChanged(nameof(ShowCreateNoteButton));
                OnPropertyChanged(nameof(ShowNote));
            }
        }

        public Service NightwatchService { get; private set; }
        public Service AssistanceService { get; private set; }

        public string ClientName => Client.Fullname;

        public string ClientSocialSecurityNumber => Client.NationalIdNumber;
        public string ClientNumber => Client.ClientNumber;

        /// <summary>
        /// Returns End when ClientSocialSecurityNumber is non-blank and Start otherwise. For
        /// example, a national id of only spaces gives Start, because
        /// ShowClientSocialSecurityNumber uses IsNullOrWhiteSpace.
        /// </summary>
        public TextAlignment ClientNumberTextAlignment => ShowClientSocialSecurityNumber ? TextAlignment.End : TextAlignment.Start;

        /// <summary>
        /// Falls back to an empty string when CoreInfo or its resource is null, so bindings never
        /// receive null.
        /// </summary>
        public string LoggedInResource => core.CoreInfo?.LoggedinResource ?? string.Empty;

        /// <summary>
        /// The setter is public, so it can be changed from outside this class; within it, only Init
        /// writes it. SetProperty stores the value and raises the change notification.
        /// </summary>
        public bool IsNightwatch
        {
            get => isNightwatch;
            set
            {
                SetProperty(ref isNightwatch, value);
            }
        }

        public bool ShowServices
        {
            get => showServices;
            set
            {
                SetProperty(ref showServices, value);
            }
        }

        /// <summary>
        /// Read from the permissions on every access; this class raises no change notification for
        /// it.
        /// </summary>
        public bool EnableClientMessages => core.AssistedLivingManager.Authorization.Permissions.EnableClientMessages;

        /// <summary>
        /// Computed from the count, so it does not notify on its own. The insert, remove and clear
        /// handlers raise it by hand after changing BreakItems.
        /// </summary>
        public bool ShowBreaks => BreakItems.Count > 0;

        public bool ShowClientSocialSecurityNumber => !string.IsNullOrWhiteSpace(ClientSocialSecurityNumber);
        public bool ShowClientNumber => !string.IsNullOrWhiteSpace(ClientNumber);

        public bool ShowCreateNoteButton => ActivityNote == null;

        public bool ShowNote => ActivityNote != null;

        public bool ShowDocumentation => IntegrationHelper.ShowValmedorDocumentation(core);
        #endregion

        #region Public methods

        /// <summary>
        /// Steps run in order: base initialisation, the workshift guard, timesheets, note, breaks,
        /// then services. Only the timesheet step catches its own exceptions; any other failure
        /// propagates to the caller and stops the remaining steps.
        /// </summary>
        public override async Task Init()
        {
            await base.Init();

            var activeWorkshift = core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift;
            // The guard comes before any request, because every later request uses the active
            // workshift or its client activity.
            if (activeWorkshift == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftNotStarted);
            }

            // Both parts come from the workshift start converted to local time. "dd MMMM" gives a
            // two-digit day and the full month name in the current culture, and "HH:mm" gives a
            // 24-hour time.
            Title = $"{SharedResource.TextWorkshift} {activeWorkshift.StartTime.ToLocalTime().ToString("dd MMMM")} {activeWorkshift.StartTime.ToLocalTime().ToString("HH:mm")}";
            //must be before break so it is available before loading breaks
            if (core.PersonalAssistanceManager.Authorization.Permissions.IsPersonalAssistanceTimesheetsEnabled)
            {
                try
                {
                    // Timesheets are loaded only when the manager has not yet loaded them from the
                    // server. The && chain checks HasLoadedFromServer first and CoreInfo second,
                    // so the awaited connection check is skipped entirely when either of those
                    // already fails.
                    if (!core.PersonalAssistanceManager.TimesheetManager.HasLoadedFromServer &&
                            core.CoreInfo != null &&
                            await core.CoreInfo.Connection.GetConnectionStatus<ServerConnection>(true) == ServerConnectionState.Connected)
                    {
                        await core.PersonalAssistanceManager.TimesheetManager.LoadTimesheets(core.PersonalAssistanceManager.Authorization);
                    }
                }
                catch (Exception e)
                {
                    // Any failure is logged and swallowed, so Init still goes on to the note,
                    // breaks and services without a connection.
                    Logger.Error(DEBUG_TAG, $"Exception while loading Timesheets during initialize. Hiding Exception, cant be allowed to crash. Exception: {e}", e); //this is done to avoid freeze when there is no internet connection after login when validating workshift
                }
            }

            //activity note
            var commentsRequest = new GetActivityCommentsRequest { ActivityId = PerformedClientActivity.ObjectId, Token = coreToken };
            var notesResponse = await core.ProcessRequest<GetActivityCommentsRequest, GetActivityCommentsResponse>(commentsRequest);
            // Only the first returned comment is used as the note. An empty list leaves
            // ActivityNote null, which shows the create button.
            ActivityNote = notesResponse.Comments.FirstOrDefault();

            await RefreshBreakList();

            //nightwatch or assistance service
            var servicesReq = new GetOrderedServicesByClientIdRequest
            {
                Token = coreToken,
                ClientId = Client.ObjectId
            };
            var servicesResp = await core.ProcessRequest<GetOrderedServicesByClientIdRequest, GetServicesResponse>(servicesReq);
            // List.Find returns the first service with the matching usage, or null when none
            // matches. A null AssistanceService later makes SetProvidedService send an empty
            // service id.
            NightwatchService = servicesResp.Services.Find((s) => s.Usage == ServiceUsage.AssistanceNightWatch);
            AssistanceService = servicesResp.Services.Find((s) => s.Usage == ServiceUsage.AssistanceService);
            // IsNightwatch becomes true only when exactly one service is already provided and that
            // service is the nightwatch one. For example, if two services are provided and one of
            // them is nightwatch, the flag stays false. ShowServices is set regardless, as long as
            // a nightwatch service exists.
            if (NightwatchService != null)
            {
                var providedServices = await PerformedClientActivity.GetProvidedServices(core.TimeAndAttendance.Model, false);
                if (providedServices.Count == 1)
                {
                    var tempProvidedService = providedServices.FirstOrDefault();
                    if (tempProvidedService != null)
                    {
                        if (tempProvidedService.ServiceId == NightwatchService.ObjectId)
                        {
                            IsNightwatch = true;
                        }
                    }
                }

                ShowServices = true;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// After the base handling, calls ChangeCanExecute on all nine commands. Their predicates
        /// read IsBusy, and the Command objects do not watch that property themselves.
        /// </summary>
        protected async override Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            CreateBreakCommand.ChangeCanExecute();
            EditBreakTimeAndDateCommand.ChangeCanExecute();
            DeleteBreakCommand.ChangeCanExecute();
            CreateNoteCommand.ChangeCanExecute();
            EditNoteCommand.ChangeCanExecute();
            OpenDocumentationCommand.ChangeCanExecute();
            EndWorkshiftCommand.ChangeCanExecute();
            LogoutCommand.ChangeCanExecute();

            ToggleNightwatchCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Reads the comments again instead of using objectId, so every event type ends with the
        /// same rule: the first comment, or null when there are none.
        /// </summary>
        async Task OnActivityNoteChanged(Type modelType, EventManager.EventType eventType, string objectId)
        {
            Logger.Debug(DEBUG_TAG, $"OnActivityNoteChanged with id: {objectId} and event type: {eventType}");

            var getActivityNoteReq = new GetActivityCommentsRequest { ActivityId = PerformedClientActivity.ObjectId, Token = coreToken };
            var notesResponse = await core.ProcessRequest<GetActivityCommentsRequest, GetActivityCommentsResponse>(getActivityNoteReq);
            ActivityNote = notesResponse.Comments.FirstOrDefault();
        }

        /// <summary>
        /// Fetches every break of the active workshift and keeps the one whose id matches the
        /// event. With no active workshift, an empty id is sent. If the break is not found, only a
        /// warning is logged and the list stays unchanged.
        /// </summary>
        async Task OnBreakInserted(Type modelType, EventManager.EventType eventType, string objectId)
        {
            Logger.Debug(DEBUG_TAG, $"OnBreakInserted with id: {objectId}");

            var req = new GetBreaksByWorkshiftIdRequest
            {
                Token = coreToken,
                WorkshiftId = core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.ObjectId ?? string.Empty
            };

            var res = await core.ProcessRequest<GetBreaksByWorkshiftIdRequest, GetBreaksResponse>(req);

            var tempBreak = res.WorkBreaks.FirstOrDefault(workBreak => workBreak.ObjectId == objectId);

            if (tempBreak == null)
            {
                Logger.Warn(DEBUG_TAG, $"Inserted break with id {objectId} could not be found in database");
                return;
            }

            // Converts to local time just as RefreshBreakList does, so every row in BreakItems
            // holds local times like those CreateBreak builds.
            tempBreak.StartTime = tempBreak.StartTime.ToLocalTime();
            tempBreak.EndTime = tempBreak.EndTime.ToLocalTime();
            BreakItems.Add(BreakRepeaters.BreakItem.CreateBreakViewItem(tempBreak, true));
            OnPropertyChanged(nameof(ShowBreaks));
        }

        /// <summary>
        /// Replaces a row by removing it and then adding the fresh copy. The old row is removed
        /// before the server copy is checked, so a break that can no longer be found disappears
        /// from the list. ShowBreaks is not raised here.
        /// </summary>
        async Task OnBreakUpdated(Type modelType, EventManager.EventType eventType, string objectId)
        {
            Logger.Debug(DEBUG_TAG, $"OnBreakUpdated with id: {objectId}");
            var getBreaksReq = new GetBreaksByWorkshiftIdRequest
            {
                Token = coreToken,
                WorkshiftId = core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.ObjectId ?? string.Empty
            };
            var getBreaksRes = await core.ProcessRequest<GetBreaksByWorkshiftIdRequest, GetBreaksResponse>(getBreaksReq);

            // RemoveAll returns the number of rows removed. Zero means the UI never held this
            // break, which is logged but does not stop the re-add below.
            int breaksRemovedCount = BreakItems.RemoveAll(breakItem => breakItem.Item.ObjectId == objectId);
            if (breaksRemovedCount is 0)
            {
                Logger.Warn(DEBUG_TAG, $"Updated break with id {objectId} could not be found in UI");
            }

            var tempBreak = getBreaksRes.WorkBreaks.FirstOrDefault(workBreak => workBreak.ObjectId == objectId);
            if (tempBreak == null)
            {
                Logger.Warn(DEBUG_TAG, $"Updated break with id {objectId} could not be found in database");
                return;
            }

            tempBreak.StartTime = tempBreak.StartTime.ToLocalTime();
            tempBreak.EndTime = tempBreak.EndTime.ToLocalTime();
            BreakItems.Add(BreakRepeaters.BreakItem.CreateBreakViewItem(tempBreak, true));
        }

        /// <summary>
        /// Removes every row with the event's id. It does no async work and returns a completed
        /// task only to fit the handler signature.
        /// </summary>
        Task OnBreakRemoved(Type modelType, EventManager.EventType eventType, string objectId)
        {
            Logger.Debug(DEBUG_TAG, $"OnBreakRemoved with id: {objectId}");
            int removedCount = BreakItems.RemoveAll(breakItem => breakItem.Item.ObjectId == objectId);
            if (removedCount is 0)
            {
                Logger.Warn(DEBUG_TAG, $"Removed break with id {objectId} could not be found in UI");
            }
            OnPropertyChanged(nameof(ShowBreaks));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Empties the whole list whatever objectId is passed, then raises ShowBreaks because the
        /// count is now zero.
        /// </summary>
        Task OnBreaksCleared(Type modelType, EventManager.EventType eventType, string objectId)
        {
            Logger.Debug(DEBUG_TAG, $"OnBreaksCleared");
            BreakItems.Clear();
            OnPropertyChanged(nameof(ShowBreaks));
            return Task.CompletedTask;
        }
        #endregion

        #region Button Actions

        /// <summary>
        /// Sends the client's external id. Any failure is shown as an alert, and IsBusy is reset in
        /// finally even when the request throws.
        /// </summary>
        async Task OpenDocumentation()
        {
            try
            {
                IsBusy = true;
                var request = new OpenValmedorDocumentationRequest
                {
                    ClientExternalId = Client.ExternalId,
                    Token = coreToken
                };
                await core.ProcessRequest<OpenValmedorDocumentationRequest, OpenValmedorDocumentationResponse>(request);
            }
            catch (Exception e)
            {
                await navigation.ShowErrorAlert(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Proposes a break that starts now in local time and lasts one hour; for example, starting
        /// at 10:15 gives 10:15–11:15. GetTimeLocal is called twice, so the end can be a few ticks
        /// past one hour after the start. The method never adds to BreakItems: the new row arrives
        /// only through the Inserted break event.
        /// </summary>
        async Task CreateBreak()
        {
            IsBusy = true;
            await navigation.ShowProgress(string.Empty);
            // The exception is held until after HideProgress, so the progress indicator is
            // dismissed before the alert is shown.
            Exception exception = null;

            try
            {
                var saveBreakReq = new SaveBreakRequest()
                {
                    Token = coreToken,
                    WorkshiftId = core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.ObjectId ?? string.Empty,
                    StartTime = TimeManager.GetTimeLocal(),
                    EndTime = TimeManager.GetTimeLocal().Add(new TimeSpan(1, 0, 0))
                };

                // The new interval is checked against the breaks currently held in BreakItems; an
                // overlapping one is not saved.
                if (await CheckTimeAndDate(new TimeInterval { StartTime = saveBreakReq.StartTime.Value, EndTime = saveBreakReq.EndTime.Value }))
                {
                    await core.ProcessRequest<SaveBreakRequest, SaveBreakResponse>(saveBreakReq);
                }
            }
            catch (Exception e)
            {
                exception = e;
                Logger.Error("PAActiveWorkshiftPage", $"Exception during breaks: {e}", e);
            }
            finally
            {
                await navigation.HideProgress();
                if (exception != null)
                {
                    await navigation.ShowErrorAlert(exception);
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Ignores any parameter that is not a break item. Edits are checked and saved through
        /// OnUpdatedValue, which the popup's view model calls via ReportNewValue. IsBusy is
        /// released once the popup is pushed, not when it closes.
        /// </summary>
        async Task EditBreakTimeAndDate(object parameter)
        {
            if (parameter is BreakRepeaters.BreakItem breakItem)
            {
                IsBusy = true;

                var vm = new EditTimeAndDateViewModel(breakItem.Item, navigation, core, coreToken);
                vm.ReportNewValue += OnUpdatedValue;
                await vm.Init();
                var popUp = new EditTimeAndDatePopUp(vm, "");
                await navigation.PushPopupAsync(popUp);

                IsBusy = false;
            }

        }

        /// <summary>
        /// Sends only the break's id. The row leaves BreakItems through the Deleted break event,
        /// not here, and a failed request is shown after the progress indicator is hidden.
        /// </summary>
        async Task DeleteBreak(object parameter)
        {
            if (parameter is BreakRepeaters.BreakItem breakItem)
            {
                IsBusy = true;
                await navigation.ShowProgress(string.Empty);

                Break workingBreak = breakItem.Item;

                var req = new RemoveBreakByIdRequest
                {
                    Token = coreToken,
                    BreakId = workingBreak.ObjectId
                };
                Exception exception = null;
                try
                {
                    await core.ProcessRequest<RemoveBreakByIdRequest, RemoveBreakResponse>(req);
                }
                catch (Exception e)
                {
                    exception = e;
                }
                finally
                {
                    await navigation.HideProgress();
                    if (exception != null)
                    {
                        await navigation.ShowErrorAlert(exception);
                    }
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Builds the verification view model from the app-wide core and a newly fetched app token
        /// rather than this view model's own. The page receives IsNightwatch as it stands now. The
        /// two catch blocks differ only in their log text.
        /// </summary>
        async Task EndWorkshift()
        {
            IsBusy = true;
            await navigation.ShowProgress(string.Empty);
            Exception exception = null;

            try
            {
                var vm = new PAVerifyWorkshiftViewModel(navigation, VelriVex.AbstractVelriVex.Core, await SharedAppUI.AppToken(false));
                await vm.Init();
                var verifyWorkshiftPage = new PAVerifyWorkshiftPage(navigation, vm, IsNightwatch);
                await verifyWorkshiftPage.InitializePage();
                await navigation.PushAsync(verifyWorkshiftPage);
            }
            catch (TellaRenException e)
            {
                Logger.Error("PAActiveWorkshiftPage", $"RenritoException during end workshift: {e}", e);
                exception = e;
            }
            catch (Exception e)
            {
                Logger.Error("PAActiveWorkshiftPage", $"Exception during end workshift: {e}", e);
                exception = e;
            }
            finally
            {
                await navigation.HideProgress();
                if (exception != null)
                {
                    await navigation.ShowErrorAlert(exception);
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Proceeds only when AskQuestion returns exactly true; a false or null answer just
        /// releases IsBusy.
        /// </summary>
        async Task Logout()
        {
            IsBusy = true;
            if (await navigation.AskQuestion(SharedResource.TextQuestion, SharedResource.TextAccountVerifyLogout, SharedResource.TextLogout, SharedResource.ButtonCancel, QuestionPopupPage.Buttons.Both) == true)
            {
                await Helpers.Common.DoLogout(navigation);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Does nothing when there is no note, so no busy state is set. The editor gets the current
        /// note together with the activity.
        /// </summary>
        async Task EditNote()
        {
            if (ActivityNote != null)
            {
                IsBusy = true;
                var editNoteViewModel = new ActivityCommentEditorViewModel(ActivityNote, PerformedClientActivity, navigation, core, coreToken);
                await editNoteViewModel.Init();
                var editNotesPage = new ActivityCommentEditorPage(navigation, editNoteViewModel);
                await editNotesPage.InitializePage();
                await navigation.PushAsync(editNotesPage);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the editor on a new note already linked to the activity's id. ActivityNote itself
        /// changes only when a note event arrives and OnActivityNoteChanged reads the comments
        /// again.
        /// </summary>
        async Task CreateNote()
        {
            IsBusy = true;
            var noteViewModel = new ActivityCommentEditorViewModel(new ActivityNote() { ActivityId = PerformedClientActivity.ObjectId }, PerformedClientActivity, navigation, core, coreToken);
            await noteViewModel.Init();
            var newNotesPage = new ActivityCommentEditorPage(navigation, noteViewModel);
            await newNotesPage.InitializePage();
            await navigation.PushAsync(newNotesPage);
            IsBusy = false;
        }

        /// <summary>
        /// Works on the workspace's active client activity, not on PerformedClientActivity. When
        /// there is none, it throws before IsBusy is set, so that exception reaches ForgetOrThrow
        /// rather than an alert.
        /// </summary>
        async Task SetProvidedService()
        {
            if (core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.NoClientActivityStarted);
            }

            IsBusy = true;

            try
            {
                var providedServices = await core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.GetProvidedServices(core.TimeAndAttendance.Model, false);

                // Removes every currently provided service, one request each, before setting a
                // single new one. A failure partway through stops the loop, and the alert is shown
                // from the catch below.
                foreach (var service in providedServices)
                {
                    var req = new RemoveProvidedServiceRequest
                    {
                        Token = coreToken,
                        ProvidedServiceId = service.ObjectId,
                        ClientActivityId = core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.ObjectId
                    };

                    await core.ProcessRequest<RemoveProvidedServiceRequest, RemoveProvidedServiceResponse>(req);
                }

                // Chooses the nightwatch service when IsNightwatch is true and the assistance
                // service otherwise. When the chosen service was not found in Init, the request
                // carries an empty id.
                var serviceId = IsNightwatch ? NightwatchService?.ObjectId : AssistanceService?.ObjectId;
                serviceId ??= string.Empty;

                var setProvidedServiceReq = new SetProvidedServiceRequest
                {
                    Token = coreToken,
                    ServiceId = serviceId,
                    ClientActivityId = core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.ObjectId
                };

                await core.ProcessRequest<SetProvidedServiceRequest, SetProvidedServiceResponse>(setProvidedServiceReq);
            }
            catch (Exception exception)
            {
                await navigation.ShowErrorAlert(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true only when the verify request completes without throwing. Any exception is
        /// shown as an alert and gives false, so callers just stop without showing anything more.
        /// </summary>
        async Task<bool> CheckTimeAndDate(TimeInterval timeIntervalToVerify)
        {
            object error = null;
            var timeCollection = new TimeIntervalCollection();

            // Copies every row currently in BreakItems into the collection, including the break
            // being edited when called from OnUpdatedValue.
            foreach (var item in BreakItems)
            {
                timeCollection.Add(item.Item);
            }


            var req = new VerifyTimeAndDateRequest
            {
                Token = coreToken,
                WorkshiftId = core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.ObjectId ?? string.Empty,
                TimeToCheck = timeIntervalToVerify,
                TimeCollection = timeCollection,
                VerifyIntervalStartAgainstBeforeWorkshift = false,
                VerifyIntervalEndAgainstBeforeWorkshift = false,
                VerifyIntervalStartAgainstAfterWorkshift = false,
                VerifyIntervalEndAgainstAfterWorkshift = false
            };

            try
            {
                await core.ProcessRequest<VerifyTimeAndDateRequest, VerifyTimeAndDateResponse>(req);
            }
            catch (TellaRenException e)
            {
                error = e;
            }
            catch (Exception e)
            {
                error = e;
            }

            // Both cases show the same alert and return false. A null error matches neither case
            // and falls through to true.
            switch (error)
            {
                case TellaRenException e:
                    await navigation.ShowErrorAlert(e);
                    return false;
                case Exception e:
                    await navigation.ShowErrorAlert(e);
                    return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Returns true without sending any request when neither the start nor the end changed.
        /// Otherwise it checks the new interval first and returns false if the check fails, before
        /// anything is saved.
        /// </summary>
        async Task<bool> OnUpdatedValue(TimeInterval newValue, TimeInterval oldValue)
        {
            if (newValue.EndTime != oldValue.EndTime || newValue.StartTime != oldValue.StartTime)
            {
                await navigation.ShowProgress(string.Empty);
                if (await CheckTimeAndDate(newValue) is false)
                {
                    await navigation.HideProgress();
                    return false;
                }

                Exception exception = null;

                try
                {
                    // Carries the edited break's id in BreakId, which CreateBreak never sets, so
                    // this request targets the existing break.
                    var saveBreakReq = new SaveBreakRequest()
                    {
                        Token = coreToken,
                        StartTime = newValue.StartTime,
                        EndTime = newValue.EndTime,
                        WorkshiftId = core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.ObjectId ?? string.Empty,
                        BreakId = newValue.ObjectId
                    };

                    await core.ProcessRequest<SaveBreakRequest, SaveBreakResponse>(saveBreakReq);

                    //Update starttime of the Activity, if that is effected
                    if (core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity?.StartTime is DateTime t1
                        && t1.ToLocalTime().Equals(oldValue.StartTime)
                        && !t1.ToLocalTime().Equals(newValue.StartTime))
                    {
                        var editActivityReq = new EditClientActivityRequest()
                        {
                            ClientActivityId = core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.ObjectId,
                            NewStartTime = newValue.StartTime,
                            Token = coreToken
                        };

                        await core.ProcessRequest<EditClientActivityRequest, EditActivityResponse>(editActivityReq);
                    }
                }
                catch (TellaRenException e)
                {
                    exception = e;
                    Logger.Error("PAActiveWorkshiftPage", $"RenritoException during end workshift: {e}", e);
                }
                catch (Exception e)
                {
                    exception = e;
                    Logger.Error("PAActiveWorkshiftPage", $"Exception during end workshift: {e}", e);
                }
                finally
                {
                    // Progress is hidden in finally before the alert, so a failed save still
                    // dismisses the indicator before returning false.
                    await navigation.HideProgress();
                }
                if (exception != null)
                {
                    await navigation.ShowErrorAlert(exception);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fetches the workshift's breaks and converts their times to local time on the response
        /// objects in place. It builds the whole new list before touching BreakItems, then clears
        /// it and adds the rows sorted by start time.
        /// </summary>
        async Task RefreshBreakList()
        {
            //breaks            
            var getBreaksReq = new GetBreaksByWorkshiftIdRequest
            {
                Token = coreToken,
                WorkshiftId = core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.ObjectId ?? string.Empty
            };
            var getBreaksRes = await core.ProcessRequest<GetBreaksByWorkshiftIdRequest, GetBreaksResponse>(getBreaksReq);

            List<BreakRepeaters.BreakItem> tempList = new List<BreakRepeaters.BreakItem>();


            foreach (var b in getBreaksRes.WorkBreaks)
            {
                b.StartTime = b.StartTime.ToLocalTime();
                b.EndTime = b.EndTime.ToLocalTime();
                BreakRepeaters.BreakItem breakItem = BreakRepeaters.BreakItem.CreateBreakViewItem(b, true);
                tempList.Add(breakItem);
            }

            BreakItems.Clear();
            // Sorting happens here at load time; rows added later by OnBreakInserted and
            // OnBreakUpdated are appended without sorting.
            BreakItems.AddRange(tempList.OrderBy(o => o.Item.StartTime));

            // ShowBreaks is computed from the count, so it is raised here and in the insert, remove
            // and clear handlers.
            OnPropertyChanged(nameof(ShowBreaks));
        }
    }
}
