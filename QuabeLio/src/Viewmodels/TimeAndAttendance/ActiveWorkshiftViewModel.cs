/*
 * Drives the screen for a started workshift: it builds one list of ActivityItem entries from the
 * time-and-attendance workspace and keeps that list current from workspace events. The list holds
 * performed client and resource activities, plus planned ones that no performed activity refers
 * to. The constructor sets the title, the commands and NFC, and subscribes to workspace events.
 * Init must then run to fill the list and to subscribe to pending planned workshift changes, and
 * Dispose removes the subscriptions again. Each handler for activity changes or removals takes
 * activitiesMutex before editing the list, so those edits run one at a time. The commands open
 * activity pages, start or end a resource activity, undo the workshift start, or offer ending the
 * workshift, approving it or logging out.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Workspace;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Workspace;
using TellaRen;
using TellaRen.Exceptions;
using QuabeLio.CustomControls.Repeaters.Activities;
using QuabeLio.Pages.TimeAndAttendance;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Pages;
using SharedUI.Popup;
using SharedUI.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuabeLio.Helpers;
using static SharedUI.Popup.QuestionPopupPage;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    using Common = QuabeLio.Helpers.Common;
    /// <summary>
    /// View model for the ActiveWorkshiftPage
    /// </summary>
    public class ActiveWorkshiftViewModel : HomeCareViewModel
    {
        #region vars

        /// <summary>
        /// Log tag, set once in the constructor to the class name. Every Logger call uses it except
        /// in two handlers, which pass nameof(ActiveWorkshiftPage) instead.
        /// </summary>
        private readonly string DEBUG_TAG;

        /// <summary>
        /// Created with an initial count of 1, so only one of the eight activity change and removal
        /// handlers can edit Activities at a time. Each of them waits on it first and releases it
        /// at its end. Init and the message, lock and pending-workshift handlers do not take it.
        /// </summary>
        private readonly SemaphoreSlim activitiesMutex;

        #endregion

        #region properties

        /// <summary>
        /// Each of the four commands runs its async method through ForgetOrThrow and can execute
        /// only while IsBusy is false. OnIsBusyChanged asks every one of them to re-query that
        /// condition.
        /// </summary>
        public Command StartAndEndResourceActivityCommand { get; }
        public Command RegretWorkshiftStartCommand { get; }
        public Command ActivityTappedCommand { get; }
        public Command DisplayEndWorkshiftActionSheetCommand { get; }
        /// <summary>
        /// Computed from the workspace on each read. It is tomato red while a resource activity is
        /// active, when the button ends that activity, and blue otherwise.
        /// Activities_CollectionChanged raises notifications for this property and the text so
        /// bindings re-read them.
        /// </summary>
        public Color StartAndEndResourceActivityButtonBackgroundColor => core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity != null ? SharedStyles.TomatoRed : SharedStyles.BlueMonday;
        /// <summary>
        /// Pairs with the color above: the end label while a resource activity is active, the start
        /// label otherwise. StartAndEndResourceActivity makes the same choice when no client
        /// activity is active.
        /// </summary>
        public string StartAndEndResourceActivityButtonText => core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity != null ? SharedResource.ButtonEndResourceActivity : SharedResource.ButtonStartNewResourceActivity;
        /// <summary>
        /// Read straight from the authorization permissions. ActivityTapped checks the same
        /// permission before opening any resource activity.
        /// </summary>
        public bool AllowStartResourceActivity => core.TimeAndAttendance.Authorization.Permissions.AllowStartResourceActivity;
        /// <summary>
        /// True only when no performed client or resource activity is in a state other than
        /// Deleted, and also when there are none at all. Example: two client activities, both
        /// Deleted, and no resource activities give true; one non-deleted resource activity makes
        /// it false. Planned activities are not looked at.
        /// </summary>
        public bool AllowRegretStartWorkshift => !core.TimeAndAttendance.CurrentWorkspace.ClientActivities.Any(activity => activity.CurrentState != ActivityState.Deleted) && !core.TimeAndAttendance.CurrentWorkspace.ResourceActivities.Any(activity => activity.CurrentState != ActivityState.Deleted);
        /// <summary>
        /// The list bound to the page, created with an ActivityComparer. Init fills it. After that,
        /// activity change events replace an item by removing it and adding a new one, while
        /// message and lock battery events refresh existing items in place.
        /// </summary>
        public ConcurrentObservableList<ActivityItem> Activities { get; }
        /// <summary>
        /// Recomputed on read. Activities_CollectionChanged raises its notification after every add
        /// or remove.
        /// </summary>
        public bool NoActivities => Activities.Count == 0;

        #endregion

        #region constructor

        /// <summary>
        /// Here the active workshift is only read for the title, through a null-conditional. Init
        /// is where a missing workshift becomes an exception.
        /// </summary>
        public ActiveWorkshiftViewModel(SharedUI.Navigation.INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken)
        {
            DEBUG_TAG = nameof(ActiveWorkshiftViewModel);

            // A pre-planned workshift gets its planned start date appended as day and full month
            // name in the current culture; for example, a start on 3 March yields the workshift
            // text followed by "03 March". A planned workshift without a start time gets the
            // workshift text with a trailing space. An unplanned workshift shows the plain text.
            if (core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.IsPrePlanned ?? false)
            {
                string dateString = core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.PlannedStartTime.HasValue ? core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.PlannedStartTime.Value.ToString("dd MMMM") : string.Empty;
                Title = $"{SharedResource.TextWorkshift} {dateString}";
            }
            else
            {
                Title = SharedResource.TextWorkshift;
            }

            StartAndEndResourceActivityCommand = new Command(() => StartAndEndResourceActivity().ForgetOrThrow(), () => !IsBusy);
            RegretWorkshiftStartCommand = new Command(() => RegretWorkshiftStart().ForgetOrThrow(), () => !IsBusy);
            // ActivityTappedCommand hands the command parameter, normally the tapped ActivityItem,
            // on to ActivityTapped.
            ActivityTappedCommand = new Command(paramter => ActivityTapped(paramter).ForgetOrThrow(), paramter => !IsBusy);
            DisplayEndWorkshiftActionSheetCommand = new Command(() => DisplayEndWorkshiftActionSheet().ForgetOrThrow(), () => !IsBusy);

            Activities = new ConcurrentObservableList<ActivityItem>(new ActivityComparer());
            // The CollectionChanged subscription keeps the computed properties in step with the
            // list, and Dispose removes it again.
            Activities.CollectionChanged += Activities_CollectionChanged;
            activitiesMutex = new SemaphoreSlim(1);

            // NFC is switched on, together with background scanning, only if the user may start or
            // end activities by NFC. Scans are then routed to the handlers on HomeCareUI.Current.
            // Dispose unhooks those handlers and sets IsActivated back to false.
            if (core.TimeAndAttendance.Authorization.Permissions.AllowEndActivityWithNFC || core.TimeAndAttendance.Authorization.Permissions.AllowStartActivityWithNFC)
            {
                core.NfcManager.IsActivated = true;
                core.NfcManager.IsBackgroundNFCScanActivated = true;
                core.NfcManager.MainNFCScan += HomeCareUI.Current.Nfc_OnBackgroundScan;
                core.NfcManager.NfcScanOngoingRequest += HomeCareUI.Current.NfcManager_NfcScanOngoingRequest;
                Logger.Info(DEBUG_TAG, "NFC activated");
            }

            // Every workspace subscription made here is matched by an unsubscription in Dispose.
            // Without those, the workspaces would keep a reference to this view model and keep
            // calling its handlers after disposal.
            core.ActiveWorkspace.ClientMessageUpdated += ActiveWorkspace_ClientMessageUpdated;
            core.ActiveWorkspace.ClientMessageRemoved += ActiveWorkspace_ClientMessageRemoved;

            core.DigitalKeyManager.CurrentWorkspace.LockBatteryStatusChanged += ActiveWorkspace_LockBatteryStatusChanged;
            core.TimeAndAttendance.CurrentWorkspace.PerformedClientActivityChanged += ActiveWorkspace_PerformedClientActivityChanged;
            core.TimeAndAttendance.CurrentWorkspace.PerformedClientActivityRemoved += ActiveWorkspace_PerformedClientActivityRemoved;
            core.TimeAndAttendance.CurrentWorkspace.PerformedResourceActivityChanged += ActiveWorkspace_PerformedResourceActivityChanged;
            core.TimeAndAttendance.CurrentWorkspace.PerformedResourceActivityRemoved += ActiveWorkspace_PerformedResourceActivityRemoved;
            core.TimeAndAttendance.CurrentWorkspace.PlannedClientActivityChanged += ActiveWorkspace_PlannedClientActivityChanged;
            core.TimeAndAttendance.CurrentWorkspace.PlannedClientActivityRemoved += ActiveWorkspace_PlannedClientActivityRemoved;
            core.TimeAndAttendance.CurrentWorkspace.PlannedResourceActivityChanged += ActiveWorkspace_PlannedResourceActivityChanged;
            core.TimeAndAttendance.CurrentWorkspace.PlannedResourceActivityRemoved += ActiveWorkspace_PlannedResourceActivityRemoved;
        }

        #endregion


        #region overrides
        /// <summary>
        /// Must run after the constructor, because only here is Activities filled. When no
        /// workshift is active it throws TimeAndAttendanceException with WorkshiftNotStarted before
        /// touching the list.
        /// </summary>
        public override async Task Init()
        {
            await base.Init();


            if (core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift is null)
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftNotStarted);

            // Items are added in four passes: performed client activities, then performed resource
            // activities, then planned client activities and planned resource activities that no
            // performed activity refers to through its PlannedId.
            foreach (PerformedClientActivity clientActivity in core.TimeAndAttendance.CurrentWorkspace.ClientActivities)
            {
                Activities.Add(await ActivityItem.CreateFromClientActivity(clientActivity, core));
            }

            foreach (var resourceActivity in core.TimeAndAttendance.CurrentWorkspace.ResourceActivities)
            {
                Activities.Add(await ActivityItem.CreateFromResourceActivity(resourceActivity, core));
            }

            foreach (PlannedClientActivity plannedActivity in core.TimeAndAttendance.CurrentWorkspace.PlannedClientActivities)
            {
                // Hides a planned activity once it has been performed. Example: a performed client
                // activity with PlannedId "P1" hides the planned client activity whose ObjectId is
                // "P1", so that activity appears once, as performed.
                if (!core.TimeAndAttendance.CurrentWorkspace.ClientActivities.Exists(ac => ac.PlannedId == plannedActivity.ObjectId))
                {
                    Activities.Add(await ActivityItem.CreateFromClientActivity(plannedActivity, core));
                }
            }

            foreach (PlannedResourceActivity plannedActivity in core.TimeAndAttendance.CurrentWorkspace.PlannedResourceActivities)
            {
                if (!core.TimeAndAttendance.CurrentWorkspace.ResourceActivities.Exists(ac => ac.PlannedId == plannedActivity.ObjectId))
                {
                    Activities.Add(await ActivityItem.CreateFromResourceActivity(plannedActivity, core));
                }
            }

            // Subscribed here, after the list is built, rather than in the constructor. The
            // handler itself unsubscribes and resubscribes around its dialog.
            core.TimeAndAttendance.CurrentWorkspace.PendingPlannedWorkshiftAvailable += ActiveWorkspace_PendingPlannedWorkshiftAvailable;
        }
        /// <summary>
        /// Calls the base first, then removes every subscription made by the constructor and by
        /// Init. NFC is switched off here whether or not the constructor switched it on.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            Activities.CollectionChanged -= Activities_CollectionChanged;

            core.NfcManager.IsActivated = false;
            core.NfcManager.MainNFCScan -= HomeCareUI.Current.Nfc_OnBackgroundScan;
            core.NfcManager.NfcScanOngoingRequest -= HomeCareUI.Current.NfcManager_NfcScanOngoingRequest;

            core.TimeAndAttendance.CurrentWorkspace.PendingPlannedWorkshiftAvailable -= ActiveWorkspace_PendingPlannedWorkshiftAvailable;
            core.ActiveWorkspace.ClientMessageUpdated -= ActiveWorkspace_ClientMessageUpdated;
            core.ActiveWorkspace.ClientMessageRemoved -= ActiveWorkspace_ClientMessageRemoved;

            core.DigitalKeyManager.CurrentWorkspace.LockBatteryStatusChanged -= ActiveWorkspace_LockBatteryStatusChanged;
            core.TimeAndAttendance.CurrentWorkspace.PerformedClientActivityChanged -= ActiveWorkspace_PerformedClientActivityChanged;
            core.TimeAndAttendance.CurrentWorkspace.PerformedClientActivityRemoved -= ActiveWorkspace_PerformedClientActivityRemoved;
            core.TimeAndAttendance.CurrentWorkspace.PerformedResourceActivityChanged -= ActiveWorkspace_PerformedResourceActivityChanged;
            core.TimeAndAttendance.CurrentWorkspace.PerformedResourceActivityRemoved -= ActiveWorkspace_PerformedResourceActivityRemoved;
            core.TimeAndAttendance.CurrentWorkspace.PlannedClientActivityChanged -= ActiveWorkspace_PlannedClientActivityChanged;
            core.TimeAndAttendance.CurrentWorkspace.PlannedClientActivityRemoved -= ActiveWorkspace_PlannedClientActivityRemoved;
            core.TimeAndAttendance.CurrentWorkspace.PlannedResourceActivityChanged -= ActiveWorkspace_PlannedResourceActivityChanged;
            core.TimeAndAttendance.CurrentWorkspace.PlannedResourceActivityRemoved -= ActiveWorkspace_PlannedResourceActivityRemoved;
        }

        /// <summary>
        /// Without these calls, buttons bound to the commands would keep the enabled state they had
        /// before IsBusy changed.
        /// </summary>
        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            StartAndEndResourceActivityCommand.ChangeCanExecute();
            RegretWorkshiftStartCommand.ChangeCanExecute();
            ActivityTappedCommand.ChangeCanExecute();
            DisplayEndWorkshiftActionSheetCommand.ChangeCanExecute();
        }
        #endregion


        #region private methods
        /// <summary>
        /// Opens the page that matches the tapped item. A deleted item only shows an alert, a
        /// client activity needs an available client, and a resource activity needs the start
        /// permission. Past those checks, the active activity opens its active page, a planned one
        /// its view page, and a performed one its done or edit page. Errors from building or
        /// pushing a page are logged, then shown once the progress indicator is hidden.
        /// </summary>
        private async Task ActivityTapped(object parameter)
        {
            // A non-ActivityItem parameter falls through to the reset at the end.
            if (IsBusy)
                return;

            IsBusy = true;

            if (parameter is ActivityItem activityItem)
            {
                Logger.Info(DEBUG_TAG, $"User selected activity in list with id: {activityItem.ActivityId}");

                Activity activity = activityItem.Item;

                // Checked before the progress indicator is shown, so this early return only has to
                // clear IsBusy.
                if (activity.CurrentState == ActivityState.Deleted)
                {
                    Logger.Info(DEBUG_TAG, "Activity selected was deleted. Aborting");

                    await navigation.ShowAlert(SharedResource.TextUnableToViewDeletedActivity);

                    IsBusy = false;
                    return;
                }

                // Holds the exception from either catch block, so the finally can show a single
                // error alert after hiding progress. The two catch blocks differ only in their log
                // text.
                Exception coreException = null;

                try
                {
                    await navigation.ShowProgress(string.Empty);

                    if (activity is ClientActivity clientActivity)
                    {
                        Logger.Info(DEBUG_TAG, "Selcted activity was a client activity");

                        //Abort user experience if no client is available for the user to access
                        if (!activityItem.ClientAvailable)
                        {
                            Logger.Info(DEBUG_TAG, "No client available for this activity. Aborting");

                            await navigation.ShowAlert(SharedResource.TextNoPermissionToThisClient);
                        }
                        else
                        {
                            PerformedClientActivity activeClientActivity = core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity;
                            // Matched by ObjectId against the workspace's current active client
                            // activity. The active page is built from the workspace object, not
                            // from the tapped item.
                            if (activeClientActivity != null && clientActivity.ObjectId == activeClientActivity.ObjectId)
                            {
                                Logger.Info(DEBUG_TAG, $"Selected activity was active client activity. Is planned: {activeClientActivity.IsPrePlanned}. Planned id: {activeClientActivity.PlannedId}");

                                // Each branch runs in the same order: construct the view model,
                                // await its Init, build the page from it, await InitializePage,
                                // then push. Nothing is pushed when an earlier step throws.
                                ActiveClientActivityViewModel viewModel = new ActiveClientActivityViewModel(activeClientActivity, navigation, core, coreToken);
                                await viewModel.Init();
                                var viewTaskActivityPage = new ActiveClientActivityPage(navigation, viewModel);
                                await viewTaskActivityPage.InitializePage();

                                await navigation.PushAsync(viewTaskActivityPage);
                            }
                            else if (activityItem.ActivityState == ActivityState.Planned && clientActivity is PlannedClientActivity plannedActivity)
                            {
                                ViewPlannedClientActivityViewModel viewModel = new ViewPlannedClientActivityViewModel(plannedActivity, navigation, core, coreToken);
                                await viewModel.Init();
                                var viewClientActivityPage = new ViewPlannedClientActivityPage(navigation, viewModel);
                                await viewClientActivityPage.InitializePage();

                                Logger.Info(DEBUG_TAG, "Selected activity was a planned client activity");
                                await navigation.PushAsync(viewClientActivityPage);
                            }
                            else if (clientActivity is PerformedClientActivity performedClientActivity)
                            {
                                // The client is loaded with the user's authorization and settings.
                                // A null result becomes a MissingClient exception, which the catch
                                // blocks below log and show as an error.
                                var client = await performedClientActivity.GetClient(core.TimeAndAttendance.Model, core.TimeAndAttendance.Authorization, core.Settings) ?? throw new AssistedLivingException(AssistedLivingErrorCode.MissingClient);

                                DoneClientActivityViewModel viewModel = new DoneClientActivityViewModel(performedClientActivity, client, navigation, core, coreToken);
                                await viewModel.Init();

                                Logger.Info(DEBUG_TAG, $"Selected activity was performed client activity. Is planned: {performedClientActivity.IsPrePlanned}. Planned id: {performedClientActivity.PlannedId}");

                                DoneClientActivityPage viewClientActivityPage = new DoneClientActivityPage(navigation, viewModel);
                                await viewClientActivityPage.InitializePage();
                                await navigation.PushAsync(viewClientActivityPage);
                            }
                            else
                            {
                                throw new InvalidOperationException("Unknown activity type");
                            }
                        }
                    }
                    else if (activity is ResourceActivity resourceActivity)
                    {
                        Logger.Info(DEBUG_TAG, "Selcted activity was a resource activity");

                        // A resource activity in any state opens only with the start permission;
                        // without it, the user sees an alert and nothing else.
                        if (core.TimeAndAttendance.Authorization.Permissions.AllowStartResourceActivity == false)
                        {
                            Logger.Info(DEBUG_TAG, "Permission for starting resource activites missing. Aborting");

                            await navigation.ShowAlert(SharedResource.TextResourceActivityPermissionMissing);
                        }
                        else
                        {
                            PerformedResourceActivity activeResourceActivity = core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity;

                            if (activeResourceActivity != null && resourceActivity.ObjectId == activeResourceActivity.ObjectId)
                            {
                                Logger.Info(DEBUG_TAG, $"Selected activity was active resource activity. Is planned: {activeResourceActivity.IsPrePlanned}. Planned id: {activeResourceActivity.PlannedId}");

                                ActiveResourceActivityViewModel activeResourceActivityViewModel = new ActiveResourceActivityViewModel(navigation, core, coreToken);
                                await activeResourceActivityViewModel.Init();
                                ActiveResourceActivityPage viewActiveResourceActivityPage = new ActiveResourceActivityPage(navigation, activeResourceActivityViewModel);
                                await viewActiveResourceActivityPage.InitializePage();

                                await navigation.PushAsync(viewActiveResourceActivityPage);
                            }
                            else if (activity.CurrentState == ActivityState.Planned && activity is PlannedResourceActivity plannedResourceActivity)
                            {
                                Logger.Info(DEBUG_TAG, "Selected activity was a planned reosurce activity");

                                ViewPlannedResourceActivityViewModel viewModel = new ViewPlannedResourceActivityViewModel(plannedResourceActivity, navigation, core, coreToken);
                                await viewModel.Init();
                                ViewPlannedResourceActivityPage viewPlannedResourceActivityPage = new ViewPlannedResourceActivityPage(navigation, viewModel);
                                await viewPlannedResourceActivityPage.InitializePage();
                                await navigation.PushAsync(viewPlannedResourceActivityPage);
                            }
                            else if (resourceActivity is PerformedResourceActivity performedResourceActivity)
                            {
                                Logger.Info(DEBUG_TAG, $"Selected activity was performed resource activity. Is planned: {performedResourceActivity.IsPrePlanned}. Planned id: {performedResourceActivity.PlannedId}");

                                EditResourceActivityViewModel viewModel = new EditResourceActivityViewModel(performedResourceActivity, navigation, core, coreToken);
                                await viewModel.Init();
                                EditResourceActivityPage editResourceActivityPage = new EditResourceActivityPage(navigation, viewModel);
                                await editResourceActivityPage.InitializePage();
                                await navigation.PushAsync(editResourceActivityPage);
                            }
                            else
                            {
                                throw new InvalidOperationException("Unknown activity type");
                            }
                        }
                    }
                    else
                    {
                        Logger.Warn(DEBUG_TAG, $"Error while selecting activity. Unknown type: {activity.GetActivityType()}");

                        await navigation.ShowAlert(SharedResource.TextUnknownError);
                    }
                }
                catch (TellaRenException ex)
                {
                    coreException = ex;

                    Logger.Error(DEBUG_TAG, $"RenritoSharedCoreException when attemting to view activity in workshift. Message: {coreException}", coreException);
                }
                catch (Exception ex)
                {
                    coreException = ex;

                    Logger.Error(DEBUG_TAG, $"Exception when attemting to view activity in workshift. Exception: {coreException}", coreException);
                }
                finally
                {
                    // The progress indicator is hidden first, then any stored error is shown.
                    // IsBusy is cleared on every path through the try.
                    await navigation.HideProgress();

                    if (coreException != null)
                    {
                        await navigation.ShowErrorAlert(coreException);
                    }

                    IsBusy = false;
                }
            }

            IsBusy = false;
        }
        /// <summary>
        /// One button with three outcomes. With an active client activity, the user is only offered
        /// to open it, and no resource activity is started or ended. With no active resource
        /// activity, the task picker opens. Otherwise the active resource activity is ended without
        /// any question.
        /// </summary>
        private async Task StartAndEndResourceActivity()
        {
            if (core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity != null)
            {
                if (await navigation.AskQuestion(SharedResource.TextOngoingClientActivityTitle, SharedResource.TextOngoingClientActivityQuestion, SharedResource.ButtonShowClientActivity, SharedResource.ButtonClose))
                {
                    await ShowActiveClientActivity();
                }
            }
            else if (core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity == null)
            {
                // The action sheet lists the workspace's resource tasks; picking one calls
                // StartResourceActivity with that task as parameter.
                ActionsheetPopupPage actionsheetPopupPage = SetupStartResourceTaskActionsheet();
                await navigation.PushActionsheetAsync(actionsheetPopupPage);
            }
            else
            {
                await EndResourceActivity();
            }
        }
        /// <summary>
        /// Reads the active client activity again after the question in StartAndEndResourceActivity
        /// has been answered. If none is active by then, NoClientActivityStarted is thrown, caught
        /// and shown as an error after progress is hidden.
        /// </summary>
        private async Task ShowActiveClientActivity()
        {
            Exception coreException = null;

            try
            {
                await navigation.ShowProgress(string.Empty);
                PerformedClientActivity performedClientActivity = core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity ?? throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.NoClientActivityStarted);
                ActiveClientActivityViewModel viewModel = new ActiveClientActivityViewModel(performedClientActivity, navigation, core, coreToken);
                await viewModel.Init();
                ActiveClientActivityPage viewTaskActivityPage = new ActiveClientActivityPage(navigation, viewModel);
                await viewTaskActivityPage.InitializePage();

                await navigation.PushAsync(viewTaskActivityPage);
            }
            catch (AssistedLivingException ex)
            {
                coreException = ex;
                Logger.Error(DEBUG_TAG, $"AssistedLivingException when attemting to view activity in workshift. Message: {coreException}", ex);
            }
            catch (TellaRenException ex)
            {
                coreException = ex;
                Logger.Error(DEBUG_TAG, $"TellaRenException when attemting to view activity in workshift. Message: {coreException}", ex);
            }
            catch (Exception ex)
            {
                coreException = ex;
                Logger.Error(DEBUG_TAG, $"Exception when attemting to view activity in workshift. Exception: {coreException}", ex);
            }
            finally
            {
                await navigation.HideProgress();

                if (coreException != null)
                {
                    await navigation.ShowErrorAlert(coreException);
                }
            }
        }
        /// <summary>
        /// Called from an action sheet segment with the chosen ResourceTask as its parameter; any
        /// other parameter does nothing. It sends a StartResourceActivityRequest for that task and
        /// does not navigate. Errors of any type are logged, then shown after the progress
        /// indicator is hidden.
        /// </summary>
        private async Task StartResourceActivity(object parameter)
        {
            if (parameter is ResourceTask resourceTask)
            {
                Logger.Info(DEBUG_TAG, "User selected start unplanned resource activity");

                Exception coreException = null;

                try
                {
                    await navigation.ShowProgress(string.Empty);
                    Logger.Info(DEBUG_TAG, $"Starting new ResourceActivity with ResourceTask: {resourceTask.Name} ({resourceTask.ObjectId})");
                    // Sent with the view model's coreToken; the response is not read.
                    StartResourceActivityRequest request = new StartResourceActivityRequest() { Token = coreToken, ResourceTaskId = resourceTask.ObjectId };
                    await core.ProcessRequest<StartResourceActivityRequest, StartActivityResponse>(request);
                }
                catch (TellaRenException ex)
                {
                    Logger.Error(DEBUG_TAG, $"TellaRenException during start of ResourceActivity. Exception: {ex}", ex);
                    coreException = ex;
                }
                catch (SharedCoreException ex)
                {
                    Logger.Error(DEBUG_TAG, $"SharedCoreException during start of ResourceActivity. Exception: {ex}", ex);
                    coreException = ex;
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Exception during start of ResourceActivity. Exception: {ex}", ex);
                    coreException = ex;
                }
                finally
                {
                    await navigation.HideProgress();
                }

                if (coreException != null)
                {
                    await navigation.ShowErrorAlert(coreException);
                }
            }
        }
        /// <summary>
        /// Ends whichever resource activity is active in the workspace at the moment of the call.
        /// Errors are logged through Logger.Info, then shown after the progress indicator is
        /// hidden.
        /// </summary>
        private async Task EndResourceActivity()
        {
            Exception coreException = null;

            try
            {
                await navigation.ShowProgress(string.Empty);
                // The null-conditional avoids a NullReferenceException when no resource activity
                // is active; the request is then sent with an empty id.
                EndResourceActivityRequest request = new EndResourceActivityRequest() { Token = coreToken, ResourceActivityId = core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity?.ObjectId ?? string.Empty };
                await core.ProcessRequest<EndResourceActivityRequest, EndActivityResponse>(request);
            }
            catch (TellaRenException ex)
            {
                Logger.Info(DEBUG_TAG, $"TellaRenException while ending resource activity. Exception: {ex}");
                coreException = ex;
            }
            catch (SharedCoreException ex)
            {
                Logger.Info(DEBUG_TAG, $"SharedCoreException while ending resource activity. Exception: {ex}");
                coreException = ex;
            }
            catch (Exception ex)
            {
                Logger.Info(DEBUG_TAG, $"Unhandled Exception while ending resource activity. Exception: {ex}");
                coreException = ex;
            }
            finally
            {
                await navigation.HideProgress();
            }

            if (coreException != null)
            {
                await navigation.ShowErrorAlert(coreException);
            }
        }
        /// <summary>
        /// Undoes the workshift start, then replaces this page with the workshift selector.
        /// Progress is shown before the try so the finally can always hide it. Here the error alert
        /// comes before HideProgress, the reverse of the other methods in this class.
        /// </summary>
        private async Task RegretWorkshiftStart()
        {
            Exception coreException = null;

            await navigation.ShowProgress(string.Empty);

            try
            {
                Logger.Info(DEBUG_TAG, "User selected Regret Start Workshift");

                RegretStartWorkshiftRequest regretStartWorkshiftRequest = new RegretStartWorkshiftRequest() { Token = coreToken };

                // The response is discarded; only an exception keeps the page exchange below from
                // happening.
                _ = await core.ProcessRequest<RegretStartWorkshiftRequest, RegretStartWorkshiftResponse>(regretStartWorkshiftRequest);

                {
                    // The selector's view model and page are fully initialized before the
                    // exchange, so a failure here leaves this page in place.
                    WorkshiftSelectorViewModel viewModel = new WorkshiftSelectorViewModel(navigation, core, coreToken);
                    await viewModel.Init();
                    WorkshiftSelectorPage viewTaskActivityPage = new WorkshiftSelectorPage(navigation, viewModel);
                    await viewTaskActivityPage.InitializePage();

                    // This page may sit inside a custom tabbed page or directly on the navigation
                    // stack. The last tabbed page's children are searched first, then the stack
                    // itself. If neither holds an ActiveWorkshiftPage, the
                    // InvalidOperationException below is caught and shown as an error.
                    var tabbedPage = navigation.NavigationStack.LastOrDefault(page => page is RenritoCustomTabbedPage) as RenritoCustomTabbedPage;

                    var activeWorkshiftPage = (tabbedPage?.Children.FirstOrDefault(page => page is ActiveWorkshiftPage) ?? navigation.NavigationStack.LastOrDefault(page => page is ActiveWorkshiftPage)) as ActiveWorkshiftPage;

                    if (activeWorkshiftPage == null)
                        throw new InvalidOperationException("ActiveWorkshiftPage could not be found and replaced");

                    await navigation.ExchangeTabPage(activeWorkshiftPage, viewTaskActivityPage);
                }
            }
            catch (TellaRenException ex)
            {
                coreException = ex;
                Logger.Error(DEBUG_TAG, $"RenritoSharedCoreException when regretting started workshift. Message: {coreException.Message}", ex);
            }
            catch (Exception ex)
            {
                coreException = ex;
                Logger.Error(DEBUG_TAG, $"Exception when regretting started workshift. Exception: {coreException.ToString()}", ex);
            }
            finally
            {
                if (coreException != null)
                {
                    await navigation.ShowErrorAlert(coreException);
                }

                await navigation.HideProgress();
            }
        }
        /// <summary>
        /// IsBusy is set while the action sheet is pushed, which through OnIsBusyChanged disables
        /// all four commands, and is cleared afterwards.
        /// </summary>
        private async Task DisplayEndWorkshiftActionSheet()
        {
            IsBusy = true;
            Logger.Info(DEBUG_TAG, "User selected End Workshift");

            ActionsheetPopupPage actionsheetPopupPage = SetupEndWorkshiftActionsheet();
            await navigation.PushActionsheetAsync(actionsheetPopupPage);

            IsBusy = false;
        }
        /// <summary>
        /// When the permission requires a workshift free of validation errors and any activity is
        /// in ValidationFailure, only an alert is shown and nothing is sent. Otherwise the user
        /// must confirm, and the request goes out with SignWorkshift set to true.
        /// </summary>
        private async Task EndWorkshiftWithApproval()
        {

            var endRequest = new EndWorkshiftRequest() { Token = coreToken };

            if (WorkshiftContainsActivitiesWithValidationError() && core.TimeAndAttendance.Authorization.Permissions.AllowApproveWorkshiftMustNotContainValidationErrors)
            {
                await navigation.ShowAlert(SharedResource.TextEndWorkshiftContainsValidationErrorsMessage, SharedResource.TextEndWorkshiftContainsValidationErrorsTitle);
                return;
            }

            if (await navigation.AskQuestion(SharedResource.TextApproveWorkshiftAndLogoutQuestionTitle, SharedResource.TextApproveWorkshiftAndLogoutQuestionMessage, SharedResource.ButtonOk, SharedResource.ButtonRegret))
            {
                endRequest.SignWorkshift = true;
                await DoEndRequest(endRequest);
            }
        }
        /// <summary>
        /// Same confirmation flow as EndWorkshiftWithApproval, but without the validation check and
        /// with SignWorkshift set to false.
        /// </summary>
        private async Task EndWorkshiftWithoutApproval()
        {
            var endRequest = new EndWorkshiftRequest() { Token = coreToken };


            if (await navigation.AskQuestion(SharedResource.TextEndWorkshiftAndLogoutQuestionTitle, SharedResource.TextEndWorkshiftAndLogoutQuestionMessage, SharedResource.ButtonOk, SharedResource.ButtonRegret))
            {
                endRequest.SignWorkshift = false;
                await DoEndRequest(endRequest);
            }
        }

        /// <summary>
        /// Logs out after confirmation without sending any workshift request.
        /// </summary>
        private async Task Logout()
        {
            if (await navigation.AskQuestion(SharedResource.TextLogoutQuestionTitle, SharedResource.TextLogoutQuestionMessage, SharedResource.ButtonOk, SharedResource.ButtonRegret))
            {
                await Common.DoLogout(navigation);
            }
        }
        /// <summary>
        /// Sends the prepared request and logs out only when the request succeeds. On any exception
        /// the error is shown and DoLogout is not reached. The progress indicator is hidden in
        /// every case; on success this happens after the logout call.
        /// </summary>
        private async Task DoEndRequest(EndWorkshiftRequest endRequest)
        {
            try
            {
                await navigation.ShowProgress(SharedResource.TextEndingWorkshift);

                await core.ProcessRequest<EndWorkshiftRequest, EndWorkshiftResponse>(endRequest);

                await Common.DoLogout(navigation);
            }
            catch (TellaRenException ex)
            {
                Logger.Error(DEBUG_TAG, $"RenritoException during end workshift: {ex.Message}", ex);
                await navigation.ShowErrorAlert(ex);
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Exception during end workshift: {ex.ToString()}", ex);
                await navigation.ShowErrorAlert(ex);
            }
            finally
            {
                await navigation.HideProgress();
            }
        }

        /// <summary>
        /// True as soon as any performed client activity, or failing that any performed resource
        /// activity, is in ValidationFailure. Planned activities are not checked, and empty lists
        /// give false.
        /// </summary>
        private bool WorkshiftContainsActivitiesWithValidationError()
        {
            if (core.TimeAndAttendance.CurrentWorkspace.ClientActivities.Any(clientActivity => clientActivity.CurrentState == ActivityState.ValidationFailure))
            {
                return true;
            }

            return core.TimeAndAttendance.CurrentWorkspace.ResourceActivities.Any(resourceActivity => resourceActivity.CurrentState == ActivityState.ValidationFailure);
        }

        /// <summary>
        /// Builds one segment per resource task, ordered by SortOrder. Each segment carries its
        /// task as CommandParameter and an automation id formatted with the task name. With no
        /// tasks the sheet has a title and no options.
        /// </summary>
        private ActionsheetPopupPage SetupStartResourceTaskActionsheet()
        {
            var actionsheetPopupPage = new ActionsheetPopupPage(navigation, SharedResource.ButtonStartNewResourceActivity, "", "");

            foreach (var resourceTask in core.TimeAndAttendance.CurrentWorkspace.AllResourceTasks.OrderBy(task => task.SortOrder))
            {
                var newActivitySegment = new ActionsheetSegment(resourceTask.Name, StartResourceActivity, navigation)
                {
                    CommandParameter = resourceTask
                };

                newActivitySegment.SetAutomationId(string.Format(AutomationIds.HomeCare.TimeAndAttendance.ActiveWorkshiftPage.StartResourceActivityOption, resourceTask.Name));

                actionsheetPopupPage.AddSegment(newActivitySegment);
            }

            return actionsheetPopupPage;
        }
        /// <summary>
        /// The description text and the options both follow the permissions. Example: with only
        /// AllowEndWorkshift, the text is the only-end description and the options are end without
        /// approval and log out. With no approval permission and no AllowEndWorkshift, the text
        /// stays empty and log out is the only option.
        /// </summary>
        private ActionsheetPopupPage SetupEndWorkshiftActionsheet()
        {
            string infoText = string.Empty;

            if (core.TimeAndAttendance.Authorization.Permissions.AllowApproveWorkshiftWithValidationErrors && core.TimeAndAttendance.Authorization.Permissions.AllowEndWorkshift)
            {
                infoText = $"{SharedResource.TextEndWorkshiftApproveDescription} {SharedResource.TextEndWorkshiftOnlyEndDescription}";
            }
            else if (core.TimeAndAttendance.Authorization.Permissions.AllowApproveWorkshiftWithValidationErrors)
            {
                infoText = $"{SharedResource.TextEndWorkshiftApproveDescription}";
            }
            else if (core.TimeAndAttendance.Authorization.Permissions.AllowEndWorkshift)
            {
                infoText = $"{SharedResource.TextEndWorkshiftOnlyEndDescription}";
            }


            var actionsheetPopupPage = new ActionsheetPopupPage(navigation, SharedResource.TextEndWorkshiftTitle, infoText, "");


            // The approve option appears under either approval permission.
            // EndWorkshiftWithApproval then decides whether validation errors block it.
            if (core.TimeAndAttendance.Authorization.Permissions.AllowApproveWorkshiftWithValidationErrors || core.TimeAndAttendance.Authorization.Permissions.AllowApproveWorkshiftMustNotContainValidationErrors)
            {
                var approveSegment = new ActionsheetSegment(SharedResource.TextEndWithApproval, () => EndWorkshiftWithApproval(), null);
                approveSegment.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActiveWorkshiftPage.EndWorkshiftWithApprovalOption);
                actionsheetPopupPage.AddSegment(approveSegment);
            }

            if (core.TimeAndAttendance.Authorization.Permissions.AllowEndWorkshift)
            {
                var regretSegment = new ActionsheetSegment(SharedResource.TextEndNoApproval, () => EndWorkshiftWithoutApproval(), null);
                regretSegment.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActiveWorkshiftPage.EndWorkshiftWithoutApprovalOption);
                actionsheetPopupPage.AddSegment(regretSegment);
            }

            // Log out is added unconditionally, so the sheet always has at least one option.
            var logoutSegment = new ActionsheetSegment(SharedResource.TextLogout, () => Logout(), null);
            logoutSegment.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActiveWorkshiftPage.LogoutOption);
            actionsheetPopupPage.AddSegment(logoutSegment);


            return actionsheetPopupPage;
        }

        #endregion

        #region event handlers
        /// <summary>
        /// Runs when the workspace reports pending changes to planned workshifts. The first alert
        /// offers only the accept text, and once it is closed the accept request is sent. The loop
        /// sends it again each time the user picks Retry after a failed update.
        /// </summary>
        private async void ActiveWorkspace_PendingPlannedWorkshiftAvailable(object sender, PlannedWorkshiftChangedEventArgs e)
        {
            Logger.Info(DEBUG_TAG, "Pending planned workshift available");

            // The handler unsubscribes for the whole dialog-and-retry sequence, so a second
            // notification cannot stack another alert or a parallel accept request. It
            // resubscribes at the end, also after a failed accept request.
            core.TimeAndAttendance.CurrentWorkspace.PendingPlannedWorkshiftAvailable -= ActiveWorkspace_PendingPlannedWorkshiftAvailable;

            await navigation.ShowAlert(e.Message, e.Title, SharedResource.ButtonAcceptPendingChanges);

            bool doPlannedWorkshiftUpdate = true;
            do
            {
                // Reset on each pass. The code after the catch only reads it when the request
                // returned, because the catch always leaves the loop.
                PendingWorkshiftChangesResponse workshiftChangesResponse = null;
                try
                {
                    await navigation.ShowProgress(string.Empty);

                    AcceptPendingWorkshiftChangesRequest request = new AcceptPendingWorkshiftChangesRequest { Token = coreToken };
                    workshiftChangesResponse = await core.ProcessRequest<AcceptPendingWorkshiftChangesRequest, PendingWorkshiftChangesResponse>(request);

                    // Cleared on success, so the loop ends unless the failure question below sets
                    // it again.
                    doPlannedWorkshiftUpdate = false;
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Unhandled exception when accepting pendig PlannedWorkshift changes. Exception: {ex}", ex);
                    await navigation.HideProgress();
                    await navigation.ShowErrorAlert(ex);
                    // An exception leaves the loop to the resubscription below, so after a failed
                    // request this screen still reacts to pending planned workshift changes.
                    break;
                }

                // HideProgress is asked to show success only when no workshift failed or went
                // missing.
                await navigation.HideProgress(!workshiftChangesResponse.WorkshiftsFailed && !workshiftChangesResponse.WorkshiftsMissing);

                // Built from the response flags. Example: with updated, failed and missing all
                // true, the message is the updated text, a line break, the deleted text, a line
                // break, then the unable-to-update text, all shown in the retry question.
                string message = string.Empty;

                if (workshiftChangesResponse.WorkshiftsUpdated)
                {
                    message += SharedResource.TextOneOrMorePlannedWorkshiftsWereUpdated;
                    message += "\n";
                }

                if (workshiftChangesResponse.WorkshiftsFailed)
                {
                    if (workshiftChangesResponse.WorkshiftsMissing)
                    {
                        message += SharedResource.TextPlannedWorkshiftDeleted;
                        message += "\n";
                    }

                    message += SharedResource.TextUnableToUpdatePlannedWorkshiftMessage;

                    // Retry returns true and sends the accept request again. Later returns false,
                    // which ends the loop and asks the workspace to reschedule the planned
                    // workshift update.
                    doPlannedWorkshiftUpdate = await navigation.AskQuestion(SharedResource.TextUnableToUpdatePlannedWorkshiftTitle, message, SharedResource.TextRetry, SharedResource.TextLater);

                    if (!doPlannedWorkshiftUpdate)
                    {
                        core.TimeAndAttendance.CurrentWorkspace.ReschedulePlannedWorkshiftUpdate();
                    }
                }
                else if (workshiftChangesResponse.WorkshiftsMissing)
                {
                    // Missing without failure only informs the user. doPlannedWorkshiftUpdate
                    // stays false from the success above, so the loop ends.
                    await navigation.ShowAlert(SharedResource.TextPlannedWorkshiftDeleted);
                }
            } while (doPlannedWorkshiftUpdate);

            // Reached after success, after Later, and after the break in the catch.
            core.TimeAndAttendance.CurrentWorkspace.PendingPlannedWorkshiftAvailable += ActiveWorkspace_PendingPlannedWorkshiftAvailable;
        }
        /// <summary>
        /// The whole body sits in a try because, as an async void handler, it has no caller to
        /// observe an exception. It asks the core which clients relate to the changed lock, then
        /// refreshes the battery status on each client activity item for those clients.
        /// </summary>
        private async void ActiveWorkspace_LockBatteryStatusChanged(object sender, LockBatteryStatusChangedEventArgs e)
        {
            try
            {
                var request = new GetClientsWithRelationToLockRequest { LockId = e.UpdatedLock.ObjectId, Token = coreToken };

                GetClientsResponse response = await core.ProcessRequest<GetClientsWithRelationToLockRequest, GetClientsResponse>(request);

                var clients = response.Clients.Select(x => x.ObjectId).ToList();

                // Only ClientActivity items match, by ClientId against the returned client ids;
                // resource activities are never touched. The matches are copied with ToList before
                // the awaits in the loop.
                var activityItems = Activities.Where(activityItem =>
                {
                    if (activityItem.Item is ClientActivity x)
                    {
                        return clients.Contains(x.ClientId);
                    }
                    return false;
                }).ToList();

                if (activityItems == null)
                {
                    Logger.Warn(DEBUG_TAG, "Client activity could not be found while trying to update lock battery status");
                    return;
                }

                foreach (var activity in activityItems)
                {
                    await activity.RefreshLockBatteryStatus();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Exception when updating lock battery status. Exception: {ex}", ex);
            }
        }
        /// <summary>
        /// Refreshes messages on every client activity item whose ClientId matches the updated
        /// message. The Where query is lazy and is enumerated over Activities by the foreach below.
        /// </summary>
        private async void ActiveWorkspace_ClientMessageUpdated(object sender, ClientMessage updatedMessage)
        {
            Logger.Info(DEBUG_TAG, $"Client message id {updatedMessage.ObjectId} has been updated for client id {updatedMessage.ClientId}, updating UI");

            var activities = Activities.Where(activity => activity.Item is ClientActivity x && x.ClientId == updatedMessage.ClientId);

            if (activities == null)
            {
                Logger.Warn(DEBUG_TAG, "Client activity could not be found while trying to update client messages");
                return;
            }

            foreach (var activity in activities)
            {
                await activity.RefreshMessages();
            }
        }
        /// <summary>
        /// The event carries only the message id. So each client activity's client and message
        /// collection are loaded to find the items that hold that message, and items whose client
        /// is null are skipped. Matching items are collected first and refreshed afterwards.
        /// </summary>
        private async void ActiveWorkspace_ClientMessageRemoved(object sender, string removedMessageId)
        {
            Logger.Info(DEBUG_TAG, $"Client message id {removedMessageId} has been removed, updating UI");

            List<ActivityItem> updatedActivities = new List<ActivityItem>();

            foreach (var activity in Activities)
            {
                if (activity.Item is ClientActivity clientActivity)
                {
                    var client = await clientActivity.GetClient(core.TimeAndAttendance.Model, core.TimeAndAttendance.Authorization, core.Settings);
                    if (client != null)
                    {
                        ClientMessageCollection messageCollection = await client.GetClientMessages(core.AssistedLivingManager.Model, false);
                        if (messageCollection.Any(m => m.ObjectId == removedMessageId))
                        {
                            updatedActivities.Add(activity);
                        }
                    }
                }
            }

            if (updatedActivities.Count == 0)
            {
                Logger.Warn(DEBUG_TAG, "Client activity could not be found while trying to update client messages");
                return;
            }

            foreach (var activity in updatedActivities)
            {
                await activity.RefreshMessages();
            }
        }
        /// <summary>
        /// Replaces the entry for a performed client activity with one built from the event's
        /// object. When the activity is Deleted, its entry is only removed. Entries are matched by
        /// ActivityId and by being a ClientActivity, so a resource entry with the same id is left
        /// alone.
        /// </summary>
        private async void ActiveWorkspace_PerformedClientActivityChanged(object sender, PerformedClientActivity performedClientActivity)
        {
            // Every path below must reach Release. An exception, for example from
            // CreateFromClientActivity, is logged and the finally releases the semaphore, so later
            // activity handlers are not blocked.
            await activitiesMutex.WaitAsync();

            try
            {
                Logger.Info(nameof(ActiveWorkshiftPage), $"ClientActivityId: {performedClientActivity.ObjectId} has changed, updating UI");

                Activities.RemoveAll(activity => activity.ActivityId == performedClientActivity.ObjectId && activity.Item is ClientActivity);

                // Awaited between the removal and the re-add, so the list receives them as two
                // separate changes.
                await WorkaroundHelpers.WaitForRender();

                if (performedClientActivity.CurrentState != ActivityState.Deleted)
                {
                    Activities.Add(await ActivityItem.CreateFromClientActivity(performedClientActivity, core));
                }

                await WorkaroundHelpers.WaitForiOSBuffer();
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Exception when updating the activity list. Exception: {ex}", ex);
            }
            finally
            {
                activitiesMutex.Release();
            }
        }
        /// <summary>
        /// Removal-only counterpart: drops entries whose item ObjectId equals the id and whose item
        /// is a ClientActivity. Nothing is re-added.
        /// </summary>
        private async void ActiveWorkspace_PerformedClientActivityRemoved(object sender, string activityId)
        {
            await activitiesMutex.WaitAsync();

            Logger.Info(nameof(ActiveWorkshiftPage), $"ClientActivityId: {activityId} has been removed, updating UI");

            Activities.RemoveAll(activity => activity.Item.ObjectId == activityId && activity.Item is ClientActivity);

            await WorkaroundHelpers.WaitForiOSBuffer();

            activitiesMutex.Release();
        }

        /// <summary>
        /// Same remove-then-re-add pattern as the performed client handler, restricted to
        /// ResourceActivity entries. A Deleted activity is only removed.
        /// </summary>
        private async void ActiveWorkspace_PerformedResourceActivityChanged(object sender, PerformedResourceActivity performedResourceActivity)
        {
            await activitiesMutex.WaitAsync();

            try
            {
                Logger.Info(DEBUG_TAG, $"ResourceActivityId: {performedResourceActivity.ObjectId} has changed, updating UI");

                Activities.RemoveAll(activity => activity.ActivityId == performedResourceActivity.ObjectId && activity.Item is ResourceActivity);

                await WorkaroundHelpers.WaitForRender();

                if (performedResourceActivity.CurrentState != ActivityState.Deleted)
                {
                    Activities.Add(await ActivityItem.CreateFromResourceActivity(performedResourceActivity, core));
                }

                await WorkaroundHelpers.WaitForiOSBuffer();
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Exception when updating the activity list. Exception: {ex}", ex);
            }
            finally
            {
                activitiesMutex.Release();
            }
        }
        /// <summary>
        /// Drops resource activity entries whose item ObjectId is the removed id; client entries
        /// with the same id remain.
        /// </summary>
        private async void ActiveWorkspace_PerformedResourceActivityRemoved(object sender, string activityId)
        {
            await activitiesMutex.WaitAsync();

            Logger.Info(DEBUG_TAG, $"ResourceActivityId: {activityId} has been removed, updating UI");

            Activities.RemoveAll(activity => activity.Item.ObjectId == activityId && activity.Item is ResourceActivity);

            await WorkaroundHelpers.WaitForiOSBuffer();

            activitiesMutex.Release();
        }

        /// <summary>
        /// A planned client activity is re-added only while its state is Planned. In any other
        /// state its entry is only removed, so a planned activity that leaves the Planned state
        /// drops out of the list through this handler.
        /// </summary>
        private async void ActiveWorkspace_PlannedClientActivityChanged(object sender, PlannedClientActivity plannedClientActivity)
        {
            await activitiesMutex.WaitAsync();

            try
            {
                Logger.Info(DEBUG_TAG, $"PlannedClientActivityId: {plannedClientActivity.ObjectId} has changed, updating UI");

                Activities.RemoveAll(activity => activity.ActivityId == plannedClientActivity.ObjectId && activity.Item is ClientActivity);

                await WorkaroundHelpers.WaitForRender();

                if (plannedClientActivity.CurrentState == ActivityState.Planned)
                {
                    Activities.Add(await ActivityItem.CreateFromClientActivity(plannedClientActivity, core));
                }

                await WorkaroundHelpers.WaitForiOSBuffer();
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Exception when updating the activity list. Exception: {ex}", ex);
            }
            finally
            {
                activitiesMutex.Release();
            }
        }
        /// <summary>
        /// Matches any ClientActivity entry with that ObjectId, whether planned or performed.
        /// </summary>
        private async void ActiveWorkspace_PlannedClientActivityRemoved(object sender, string activityId)
        {
            await activitiesMutex.WaitAsync();

            Logger.Debug(DEBUG_TAG, $"PlannedClientActivityId: {activityId} has been removed, updating UI");

            Activities.RemoveAll(activity => activity.Item.ObjectId == activityId && activity.Item is ClientActivity);

            await WorkaroundHelpers.WaitForiOSBuffer();

            activitiesMutex.Release();
        }

        /// <summary>
        /// Resource counterpart of the planned client handler: the entry is re-added only while the
        /// activity is Planned, and otherwise only removed.
        /// </summary>
        private async void ActiveWorkspace_PlannedResourceActivityChanged(object sender, PlannedResourceActivity plannedResourceActivity)
        {
            await activitiesMutex.WaitAsync();

            try
            {
                Logger.Info(DEBUG_TAG, $"PlannedResourceActivityId: {plannedResourceActivity.ObjectId} has changed, updating UI");

                Activities.RemoveAll(activity => activity.ActivityId == plannedResourceActivity.ObjectId && activity.Item is ResourceActivity);

                await WorkaroundHelpers.WaitForRender();

                if (plannedResourceActivity.CurrentState == ActivityState.Planned)
                {
                    Activities.Add(await ActivityItem.CreateFromResourceActivity(plannedResourceActivity, core));
                }

                await WorkaroundHelpers.WaitForiOSBuffer();
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Exception when updating the activity list. Exception: {ex}", ex);
            }
            finally
            {
                activitiesMutex.Release();
            }
        }
        /// <summary>
        /// Matches any ResourceActivity entry with the removed ObjectId, whether planned or
        /// performed.
        /// </summary>
        private async void ActiveWorkspace_PlannedResourceActivityRemoved(object sender, string activityId)
        {
            await activitiesMutex.WaitAsync();

            Logger.Info(DEBUG_TAG, $"PlannedResourceActivityId: {activityId} has been removed, updating UI");

            Activities.RemoveAll(activity => activity.Item.ObjectId == activityId && activity.Item is ResourceActivity);

            await WorkaroundHelpers.WaitForiOSBuffer();

            activitiesMutex.Release();
        }

        /// <summary>
        /// These properties are computed from the workspace on each read, so bindings only refresh
        /// them when notified. Every add or remove in Activities raises those notifications, which
        /// is how the regret option, the resource button and the empty-list state follow workspace
        /// changes.
        /// </summary>
        private void Activities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(AllowRegretStartWorkshift));

            OnPropertyChanged(nameof(StartAndEndResourceActivityButtonBackgroundColor));
            OnPropertyChanged(nameof(StartAndEndResourceActivityButtonText));
            OnPropertyChanged(nameof(NoActivities));
        }

        #endregion
    }
}
