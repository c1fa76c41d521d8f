/*
 * Lets the user change the performed start and end times and the double-staffing flag of an
 * existing client activity, then saves the changes through the core API. The constructor seeds the
 * two time properties from the activity's edited times, falling back to its original times. Init
 * snapshots the toggled services and the double-staffing state, and TrackVisitEdit reads that
 * snapshot, so Init must run before an edit is finished. The time picker opens a popup, and
 * OnUpdatedValue applies its value only after the server accepts it. The end command sends the
 * edit, records analytics and pops the page, while IsBusy gates the command.
 */
namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using SharedCore.Analytics;
    using SharedCore.Helpers;
    using SharedCore.Logging;
    using SharedUI.Navigation;
    using SharedUI.Pages;
    using SharedUI.ViewModels;
    using DalviDex.AssistedLiving;
    using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
    using DalviDex.AssistedLiving.TimeAndAttendance.Model;
    using DalviDex.AssistedLiving.TimeAndAttendance.Request;
    using TellaRen;
    using TellaRen.Exceptions;
    using QuabeLio.Pages.Common;
    using QuabeLio.Pages.TimeAndAttendance;
    using QuabeLio.Viewmodels.Common;
    using Xamarin.Forms;
    using DalviDex.AssistedLiving.TimeAndAttendance.Response;

    /// <summary>
    /// Represents a ViewModel for editing an existing client activity
    /// </summary>
    public class EditClientActivityViewModel : BaseClientActivityViewModel
    {
        /// <summary>
        /// Tag passed to the logger when initialization starts.
        /// </summary>
        const string DEBUG_TAG = "EditClientActivityViewModel";

        /// <summary>
        /// Gets a command to end the editing of the client activity
        /// </summary>
        public Command EndEditClientActivityCommand { get; }

        /// <summary>
        /// Tracks whether or not the PerformedStartTime/PerformedEndTime 
        /// values had been manually edited
        /// </summary>
        private bool hasChangedTime = false;

        #region Variables used for Analytics Tracking

        /// <summary>
        /// Snapshot of IsDoubleManned taken in Init, compared in TrackVisitEdit to report
        /// DoubleMannedChanged.
        /// </summary>
        private bool uneditedDoubleManned = false;
        /// <summary>
        /// ObjectIds of toggled services captured in Init; these sets stay null until Init has run,
        /// and TrackVisitEdit dereferences them.
        /// </summary>
        private HashSet<string> uneditedAllServices;
        private HashSet<string> uneditedOrderedServices;
        private HashSet<string> uneditedUnorderedServices;
        private HashSet<string> uneditedPlannedServices;

        #endregion

        private DateTime performedStartTime;
        /// <summary>
        /// PerformedStartTime of the client activity
        /// </summary>
        public DateTime PerformedStartTime
        {
            get
            {
                return performedStartTime;
            }

            set
            {
                SetProperty(ref performedStartTime, value);
            }
        }

        private DateTime performedEndTime;
        /// <summary>
        /// PerformedEndTime of the client activity
        /// </summary>
        public DateTime PerformedEndTime
        {
            get
            {
                return performedEndTime;
            }

            set
            {
                SetProperty(ref performedEndTime, value);
            }
        }

        /// <summary>
        /// Read from the core's permission set on every get, so it reflects the current
        /// authorization rather than a cached value.
        /// </summary>
        public bool AllowEditEndedClientActivityStartEndTime
        {
            get
            {
                return core.TimeAndAttendance.Authorization.Permissions.AllowEditEndedClientActivityStartEndTime;
            }
        }
        /// <summary>
        /// Initializes an instance of the <see cref="EditClientActivityViewModel"/> class
        /// </summary>
        public EditClientActivityViewModel(PerformedClientActivity clientActivity, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken)
            : base(clientActivity, navigation, core, coreToken)
        {
            // The pickers start from the times the activity already holds, an edited time before
            // the original one, in local time like the comparison in OnEndEditClientActivity.
            performedStartTime = (clientActivity.EditedStartTime ?? clientActivity.StartTime)?.ToLocalTime() ?? default;
            performedEndTime = (clientActivity.EditedEndTime ?? clientActivity.EndTime)?.ToLocalTime() ?? default;

            // The command's enabled state comes from CanEndEditClientActivity, which is re-queried
            // whenever IsBusy changes.
            EndEditClientActivityCommand = new Command(ExecuteEndEditClientActivity, CanEndEditClientActivity);
            PropertyChanged += OnViewModelPropertyChanged;
        }

        /// <summary>
        /// The snapshot is taken after base.Init completes, so it captures the toggles as they
        /// stand once base initialization has run.
        /// </summary>
        public override async Task Init()
        {
            Logger.Info(DEBUG_TAG, "Initializing ViewModel");
            await base.Init();
            this.uneditedDoubleManned = IsDoubleManned;
            this.uneditedAllServices = new HashSet<string>(
                from item in AllServices
                where item.IsToggled
                select item.Item.ObjectId);

            this.uneditedOrderedServices = new HashSet<string>(
                from item in OrderedServices
                where item.IsToggled
                select item.Item.ObjectId);

            this.uneditedUnorderedServices = new HashSet<string>(
                from item in UnorderedServices
                where item.IsToggled
                select item.Item.ObjectId);

            this.uneditedPlannedServices = new HashSet<string>(
                from item in PlannedServices
                where item.IsToggled
                select item.Item.ObjectId);
        }

        /// <summary>
        /// Handler for when the Performed Start/End time picker has been clicked
        /// </summary>
        public void PerformedCellTimePicker_Clicked(object sender, object data)
        {
            // Bridges the event-handler signature to the async popup flow.
            OnPerformedCellTimePickerClicked();
        }

        private async Task OnPerformedCellTimePickerClicked()
        {
            // Built from the current property values, so reopening the popup shows the last
            // accepted times rather than the stored ones.
            TimeInterval timeInterval = new TimeInterval
            {
                StartTime = this.PerformedStartTime,
                EndTime = this.PerformedEndTime
            };
            var viewModel =
                new EditTimeAndDateViewModel(timeInterval, navigation, core, coreToken);
            // The popup reports the chosen interval here, and the bool returned from
            // OnUpdatedValue tells it whether the value was accepted.
            viewModel.ReportNewValue += OnUpdatedValue;
            await viewModel.Init();
            var editTimeAndDatePopUp = new EditTimeAndDatePopUp(viewModel, "");
            await navigation.PushPopupAsync(editTimeAndDatePopUp);
        }


        /// <summary>
        /// Handler for when the user has clicked the end progress action (button in this case)
        /// </summary>
        protected async Task OnEndEditClientActivity()
        {
            // Setting IsBusy disables the end command through OnViewModelPropertyChanged, so a
            // second tap cannot start a second save while this one runs.
            this.IsBusy = true;
            var okToExit = true;

            try
            {
                Logger.Info(nameof(EditClientActivityPage), "User selected Edit Done");

                await navigation.ShowProgress();

                // Each stored time is compared, in local time, with its picker: the edited time if
                // present, else the original. A stored time that is null on both counts as
                // unchanged. Example: EditedStartTime null, StartTime 08:00 local,
                // PerformedStartTime 08:15 gives the time-changing branch.
                if ((this.ClientActivity.EditedStartTime.HasValue &&
                    this.ClientActivity.EditedStartTime.Value.ToLocalTime() != PerformedStartTime) ||
                    (this.ClientActivity.EditedEndTime.HasValue &&
                    this.ClientActivity.EditedEndTime.Value.ToLocalTime() != PerformedEndTime) ||
                    (!this.ClientActivity.EditedStartTime.HasValue &&
                    this.ClientActivity.StartTime.HasValue &&
                    this.ClientActivity.StartTime.Value.ToLocalTime() != PerformedStartTime) ||
                    (!this.ClientActivity.EditedEndTime.HasValue &&
                    this.ClientActivity.EndTime.HasValue &&
                    this.ClientActivity.EndTime.Value.ToLocalTime() != PerformedEndTime))
                {
                    DateTime newStartTime = PerformedStartTime;
                    DateTime newEndTime = PerformedEndTime;

                    // Checks the new interval against the activity's own workshift, only against
                    // the after-workshift bounds and not its length. If this call throws, the
                    // await rethrows and the edit below is never sent.
                    await core.ProcessRequest<VerifyTimeAndDateRequest, VerifyTimeAndDateResponse>(new VerifyTimeAndDateRequest
                                             {
                                                 TimeToCheck = new TimeInterval { StartTime = newStartTime, EndTime = newEndTime, ObjectId = ClientActivity.ObjectId },
                                                 WorkshiftId = ClientActivity.WorkshiftId,
                                                 VerifyIntervalLength = false,
                                                 VerifyIntervalEndAgainstAfterWorkshift = true,
                                                 VerifyIntervalStartAgainstAfterWorkshift = true,
                                                 VerifyIntervalStartAgainstBeforeWorkshift = false,
                                                 VerifyIntervalEndAgainstBeforeWorkshift = false,
                                                 Token = coreToken
                                             });

                    
                        // Both times are sent even if only one of them changed.
                        await core.ProcessRequest<EditClientActivityRequest, EditActivityResponse>(
                        new EditClientActivityRequest
                        {
                            ClientActivityId = ClientActivity.ObjectId,
                            DoubleStaff = IsDoubleManned,
                            NewStartTime = newStartTime,
                            NewEndTime = newEndTime,
                            Token = coreToken
                        });
                        // Set only after the edit call returns without an exception, so analytics
                        // reports TimeChanged only for a saved time change.
                        this.hasChangedTime = true;
                    
                }
                else
                {
                    // No new times are sent here, so only the double-staffing flag is updated.
                    await core.ProcessRequest<EditClientActivityRequest, EditActivityResponse>(
                        new EditClientActivityRequest
                        {
                            ClientActivityId = ClientActivity.ObjectId,
                            DoubleStaff = IsDoubleManned,
                            Token = coreToken
                        });
                }
            }
            catch (TellaRenException exception)
            {
                Logger.Error(nameof(EditClientActivityPage), $"RenritoException during end activity: {exception.Message}", exception);
                // Keeps the page open so the user can correct the input after the alert.
                okToExit = false;
                await navigation.ShowErrorAlert(exception);
            }
            catch (Exception exception)
            {
                Logger.Error(nameof(EditClientActivityPage), $"Exception during end activity: {exception.ToString()}", exception);
                okToExit = false;
                await navigation.ShowErrorAlert(exception);
            }
            finally
            {
                // Runs on success and on failure, so the progress indicator never stays shown.
                await navigation.HideProgress();
            }

            if (okToExit)
            {
                // Analytics are recorded only for a successful save.
                TrackVisitEdit();

                // Pops the most recent EditClientActivityPage on the stack; if none is found,
                // nothing is popped.
                if (this.navigation.NavigationStack.LastOrDefault(page => page is EditClientActivityPage) is AbstractRenritoPage page)
                {
                    await this.navigation.PopPage(page);
                }
            }

            // Reached on every path because all exceptions are caught above, so the command is
            // always re-enabled.
            this.IsBusy = false;
        }

        private void ExecuteEndEditClientActivity()
        {
            OnEndEditClientActivity().ForgetOrThrow(".ctor");
        }

        private bool CanEndEditClientActivity()
        {
            return !IsBusy;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsBusy))
            {
                // Makes bound controls re-evaluate CanEndEditClientActivity after IsBusy flips.
                EndEditClientActivityCommand.ChangeCanExecute();
            }
        }

        private async Task<bool> UpdatedValue(TimeInterval newValue)
        {
            await navigation.ShowProgress();

            Exception exception = null;

            try
            {
                // Raised as an exception so a missing workshift takes the same hide-progress and
                // alert path as a server rejection.
                if (core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift == null)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftNotStarted);
                }

                // Unlike OnEndEditClientActivity, this checks against the workspace's active
                // workshift, with the same bound flags.
                await core.ProcessRequest<VerifyTimeAndDateRequest, VerifyTimeAndDateResponse>(new VerifyTimeAndDateRequest
                {
                    Token = coreToken,
                    WorkshiftId = core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.ObjectId,
                    VerifyIntervalEndAgainstAfterWorkshift = true,
                    VerifyIntervalStartAgainstAfterWorkshift = true,
                    VerifyIntervalStartAgainstBeforeWorkshift = false,
                    VerifyIntervalEndAgainstBeforeWorkshift = false,
                    VerifyIntervalLength = false,
                    TimeToCheck = newValue
                });
            }
            catch (TellaRenException exception2)
            {
                exception = exception2;
            }
            catch (Exception exception3)
            {
                exception = exception3;
            }
            finally
            {
                await navigation.HideProgress();

                // The alert is shown only after the progress indicator is hidden.
                if (exception != null)
                {
                    await navigation.ShowErrorAlert(exception);
                }
            }

            // True means the interval passed verification and may be applied.
            return exception == null;
        }

        private async Task<bool> OnUpdatedValue(TimeInterval newValue, TimeInterval oldValue)
        {
            bool result = await UpdatedValue(newValue);

            if (result)
            {
                // Only a verified interval reaches the properties, so a rejected value leaves the
                // previous times in place.
                PerformedStartTime = newValue.StartTime;
                PerformedEndTime = newValue.EndTime;
            }

            return result;
        }

        #region Analytics

        private void TrackVisitEdit()
        {
            // Recomputes the toggled service ids now, for comparison with the snapshot from Init.
            IEnumerable<string> allServices = from item in AllServices where item.IsToggled select item.Item.ObjectId;
            IEnumerable<string> orderedServices = from item in OrderedServices where item.IsToggled select item.Item.ObjectId;
            IEnumerable<string> unorderedServices = from item in UnorderedServices where item.IsToggled select item.Item.ObjectId;
            IEnumerable<string> plannedServices = from item in PlannedServices where item.IsToggled select item.Item.ObjectId;

            // SetEquals ignores order and duplicates. Example: a snapshot {A, B} with current ids
            // B, A reports no change, while {A, B} with current ids A reports a change.
            bool servicesChanged = !this.uneditedAllServices.SetEquals(allServices);
            bool orderedServicesChanged = !this.uneditedOrderedServices.SetEquals(orderedServices);
            bool unorderedServicesChanged = !this.uneditedUnorderedServices.SetEquals(unorderedServices);
            bool plannedServicesChanged = !this.uneditedPlannedServices.SetEquals(plannedServices);

            // ServicesChanged is true if any of the four groups differs. PlannedWorkshift is an
            // empty string when there is no active workshift.
            core.Analytics.TrackEvent("ClientActivityEdit",
                new Dictionary<string, string>
                {
                    {"ServicesChanged", (servicesChanged || orderedServicesChanged || unorderedServicesChanged || plannedServicesChanged).ToString()},
                    {"PlannedServicesChanged", plannedServicesChanged.ToString()},
                    {"DoubleMannedChanged", (!(this.uneditedDoubleManned == IsDoubleManned)).ToString()},
                    {"TimeChanged", this.hasChangedTime.ToString()},
                    {"PlannedActivity", this.IsPlannedClientActivity.ToString()},
                    {"PlannedWorkshift", core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.IsPrePlanned.ToString() ?? string.Empty}
                });
        }

        #endregion Analytics
    }
}
