using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using TellaRen.Exceptions;
using QuabeLio.CustomControls.Repeaters.ResourceTasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using QuabeLio.Pages.Common;
using QuabeLio.Pages.TimeAndAttendance;
using QuabeLio.Viewmodels.Common;
using TellaRen;
using SharedCore.Logging;
using System.Diagnostics.CodeAnalysis;
using SharedCore.Exceptions;
using SharedResources.Resources;
using Xamarin.Essentials;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    /// <summary>
    /// EditResourceActivityViewModel is the view model for a page that lets the user edit a resource activity.
    /// Meaning the user can change which resource task the activity belongs to, as well as which time interval is used.
    /// What makes this page unique is that it uses caller's feedback to verify the time interval.
    /// </summary>
    /// <seealso cref="HomeCareViewModel" />
    internal class EditResourceActivityViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = "EditResourceActivityViewModel";

        #region Commands

        internal AsyncCommand SaveEditCommand { get; set; }

        internal AsyncCommand AbortEditCommand { get; set; }

        internal AsyncCommand CancelResourceActivityCommand { get; set; }

        internal Command<ResourceTaskItem> SelectResourceActivityCommand { get; set; }

        internal AsyncCommand EditTimeCommand { get; set; }

        #endregion

        #region Private variables

        private readonly PerformedResourceActivity resourceActivity;

        private bool hasUnsavedChanges = false;

        private string originalResourceTaskObjectId = string.Empty;

        private DateTime startTime = DateTime.MinValue;

        private DateTime endTime = DateTime.MinValue;

        #endregion

        #region Public Properties

        public DateTime StartTime
        {
            get { return this.startTime; }

            set { this.SetProperty(ref this.startTime, value); }
        }
        
        public DateTime EndTime
        {
            get { return this.endTime; }

            set { this.SetProperty(ref this.endTime, value);  }
        }

        /// <summary>
        /// This is read from the core on every access rather than cached, so a permission change
        /// takes effect the next time the page checks it.
        /// </summary>
        internal bool AllowEditStartAndEndTime => this.core.TimeAndAttendance.Authorization.Permissions.AllowEditEndedResourceActivityStartEndTime;

        internal bool IsPrePlanned { get; private set; } = false;

        internal string PlannedTimeText { get; private set; } = string.Empty;

        /// <summary>
        /// Gets a value indicating whether this <see cref="EditResourceActivityViewModel"/> has unsaved changes
        /// Meaning that the user has changed either the Start/End date or selected a new Activity
        /// Used to determine if the page should prompt the user for saving or not.
        /// Will only be set from within the vm.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has unsaved changes; otherwise, <c>false</c>.
        /// </value>
        public bool HasUnsavedChanges
        {
            get { return this.hasUnsavedChanges; }

            private set { this.SetProperty(ref this.hasUnsavedChanges, value); }
        }

        internal List<ResourceTaskItem> ResourceTaskItems { get; private set; }

        #endregion
        
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EditResourceActivityViewModel"/> class.
        /// </summary>
        /// <param name="performedResourceActivity">Which Activity is to be edited</param>
        /// <param name="navigation">The service used for showing alerts, prompts and page navigation</param>
        /// <param name="core">The core abstraction that serves the app with data</param>
        /// <param name="coreToken">The license token to be used when requesting data from the core</param>
        public EditResourceActivityViewModel(PerformedResourceActivity performedResourceActivity, SharedUI.Navigation.INavigationService navigation, TellaRen.RenritoPhoneCoreApi core, string coreToken = "")
            : base(navigation, core, coreToken)
        {
            this.resourceActivity = performedResourceActivity;

            this.ResourceTaskItems = new List<ResourceTaskItem>();

            // allowsMultipleExecutions is false, so a second tap while a command is still running
            // is ignored, on top of the IsBusy check.
            this.SaveEditCommand = new AsyncCommand(this.SaveEdit, canExecute: () => !this.IsBusy, allowsMultipleExecutions: false);
            this.AbortEditCommand = new AsyncCommand(this.AbortEdit, canExecute: () => !this.IsBusy, allowsMultipleExecutions: false);
            this.CancelResourceActivityCommand = new AsyncCommand(this.CancelResourceActivity, canExecute: () => !this.IsBusy, allowsMultipleExecutions: false);
            this.SelectResourceActivityCommand = new Command<ResourceTaskItem>(this.SelectResourceActivity, canExecute: (item) => !this.IsBusy);
            this.EditTimeCommand = new AsyncCommand(this.EditTime, canExecute: () => !this.IsBusy, allowsMultipleExecutions: false);
        }

        #endregion

        /// <summary>
        /// Initializes this instance.
        /// Be sure to call this, since Init can't be called from the constructor.
        /// </summary>
        /// <returns></returns>
        public async override Task Init()
        {
            // initiate View Model
            await base.Init().ConfigureAwait(continueOnCapturedContext: true);

            var resourceTaskItems = new List<ResourceTaskItem>();

            // Create startTime/endTime variable with the original value. (Setting is to called to include base class).
            if (this.resourceActivity.EditedStartTime.HasValue) // is the edited start time set? or is it still set to its original value
            {
                this.StartTime = this.resourceActivity.EditedStartTime.Value.ToLocalTime();
            }
            else // use the original
            {
                this.StartTime = this.resourceActivity.StartTime?.ToLocalTime() ?? DateTime.MinValue;
            }
            if (this.resourceActivity.EditedEndTime.HasValue) // is the edited end time set? or is it still set to its original value
            {
                this.EndTime = this.resourceActivity.EditedEndTime.Value.ToLocalTime();
            }
            else // use the original
            {
                this.EndTime = this.resourceActivity.EndTime?.ToLocalTime() ?? DateTime.MinValue;
            }

            // what are the planned start and end times?
            if (this.resourceActivity.IsPrePlanned)
            {
                string plannedStartTime = this.resourceActivity.PlannedStartTime.HasValue ? this.resourceActivity.PlannedStartTime.Value.ToLocalTime().ToString("HH:mm") : string.Empty;
                string plannedEndTime = this.resourceActivity.PlannedEndTime.HasValue ? this.resourceActivity.PlannedEndTime.Value.ToLocalTime().ToString("HH:mm") : string.Empty;
                this.PlannedTimeText = plannedStartTime + "  -  " + plannedEndTime;
            }

            this.IsPrePlanned = this.resourceActivity.IsPrePlanned;

            // Add the current task
            var resourceTask = await this.resourceActivity.GetResourceTask(this.core.TimeAndAttendance.Model, doRefresh: false).ConfigureAwait(continueOnCapturedContext: true);
            if (resourceTask != null)
            {
                var item = ResourceTaskItem.CreateResourceTaskItem(resourceTask);
                item.IsSelected = true;
                resourceTaskItems.Add(item);
                this.originalResourceTaskObjectId = resourceTask.ObjectId;
            }

            // The current task is added first, so it leads the list; the Exists check keeps it
            // from appearing a second time when the workspace list also holds it.
            foreach (ResourceTask task in this.core.TimeAndAttendance.CurrentWorkspace.AllResourceTasks)
            {
                if (!resourceTaskItems.Exists(x => x.Item.ObjectId == task.ObjectId))
                {
                    resourceTaskItems.Add(ResourceTaskItem.CreateResourceTaskItem(task));
                }
            }

            this.ResourceTaskItems = resourceTaskItems;
        }

        /// <summary>
        /// Handles when the value for IsBusy is updated
        /// </summary>
        /// <returns></returns>
        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged().ConfigureAwait(continueOnCapturedContext: true);

            // The canExecute delegates read IsBusy, so they have to be re-evaluated here or the
            // buttons would keep their old enabled state.
            this.SaveEditCommand.RaiseCanExecuteChanged();
            this.AbortEditCommand.RaiseCanExecuteChanged();
            this.CancelResourceActivityCommand.RaiseCanExecuteChanged();
            this.SelectResourceActivityCommand.ChangeCanExecute();
            this.EditTimeCommand.ChangeCanExecute();
        }
        
        #region Commands

        /// <summary>
        /// Saves the changes/edit and returns to the pervious page.
        /// </summary>
        private async Task SaveEdit()
        {
            Exception exception = null;
            try
            {
                await this.navigation.ShowProgress(string.Empty).ConfigureAwait(continueOnCapturedContext: true);

                var request = new EditResourceActivityRequest
                {
                    Token = this.coreToken,
                    ResourceActivityId = this.resourceActivity.ObjectId
                };

                // Find returns the first selected item, so if more than one item is selected, the
                // one earlier in the list wins; with none selected, ResourceTaskId is left unset
                // on the request.
                var item = this.ResourceTaskItems.Find(task => task.IsSelected == true);
                if (item != null)
                {
                    request.ResourceTaskId = item.Item.ObjectId;
                }
                // StartTime and EndTime are always sent, even when only the task was changed; they
                // hold local times, as set in Init or by VerifyAndUpdateTime.
                request.NewStartTime = this.StartTime;
                request.NewEndTime = this.EndTime;

                await this.core.ProcessRequest<EditResourceActivityRequest, EditActivityResponse>(request).ConfigureAwait(continueOnCapturedContext: true);
            }
            catch (TellaRenException xcex)
            {
                exception = xcex;
                Logger.Error(DEBUG_TAG, $"TellaRenException when verifing changed dates and times. Exception: {xcex}", xcex);
            }
            catch (Exception ex)
            {
                exception = ex;
                Logger.Error(DEBUG_TAG, $"Unhandled exception when verifing changed dates and times. Exception: {ex}", ex);
            }
            finally
            {
                // Progress is hidden before the page is popped; a failed save shows the error and
                // keeps the page open with the user's edits.
                await this.navigation.HideProgress().ConfigureAwait(continueOnCapturedContext: true);

                if (exception != null)
                {
                    await this.navigation.ShowErrorAlert(exception).ConfigureAwait(continueOnCapturedContext: true);
                }
                // are we on the right page?
                else if ((this.navigation.NavigationStack.LastOrDefault(page => page is EditResourceActivityPage) is EditResourceActivityPage editResourceActivityPage))
                {
                    await this.navigation.PopPage(editResourceActivityPage).ConfigureAwait(continueOnCapturedContext: true);
                }
            }
        }

        /// <summary>
        /// Aborts the edit and returns to the pervious page.
        /// </summary>
        private async Task AbortEdit()
        {
            // if there are unsaved changes; ask user if they should be saved or thrown away
            if (this.HasUnsavedChanges && (await this.navigation.AskQuestion(SharedResource.TextUnsavedChangesTitle, SharedResource.TextSaveChangesOrThrowThemAwayQuestion, SharedResource.ButtonSaveChanges, SharedResource.ButtonThrow).ConfigureAwait(continueOnCapturedContext: true)))
            {
                // save the changes and return to previous page
                await this.SaveEdit().ConfigureAwait(continueOnCapturedContext: true);
            }
            // otherwise just abort
            else
            {
                // are we on the right page?
                if ((this.navigation.NavigationStack.LastOrDefault(page => page is EditResourceActivityPage) is EditResourceActivityPage editResourceActivityPage))
                {
                    await this.navigation.PopPage(editResourceActivityPage).ConfigureAwait(continueOnCapturedContext: true);
                }
            }
        }

        /// <summary>
        /// Removed the current activity
        /// </summary>
        private async Task CancelResourceActivity()
        {
            Logger.Info(DEBUG_TAG, "User selected to remove a resourceActivity");

            // Ask user if they really want to remove it
            if (!await this.navigation.AskQuestion(SharedResource.TextRemoveResourceActivityTitle, SharedResource.TextRemoveResourceActivityQuestion, SharedResource.ButtonRemove, SharedResource.ButtonKeep).ConfigureAwait(continueOnCapturedContext: true))
            {
                return;
            }

            // remove/cancel it
            Exception exception = null;
            try
            {
                await this.navigation.ShowProgress(string.Empty).ConfigureAwait(continueOnCapturedContext: true);
              
                var request = new CancelResourceActivityRequest
                {
                    Token = this.coreToken,
                    ResourceActivityId = this.resourceActivity.ObjectId
                };

                await this.core.ProcessRequest<CancelResourceActivityRequest, CancelActivityResponse>(request).ConfigureAwait(continueOnCapturedContext: true);
            }
            catch (TellaRenException xcex)
            {
                exception = xcex;

                Logger.Error(DEBUG_TAG, $"TellaRenExcpetion during CancelResourceActivityRequest. Exception: {xcex}", xcex);
            }
            catch (SharedCoreException scex)
            {
                exception = scex;

                Logger.Error(DEBUG_TAG, $"SharedCoreException during CancelResourceActivityRequest. Exception: {scex}", scex);
            }
            catch(Exception ex)
            {
                exception = ex;

                Logger.Error(DEBUG_TAG, $"Unhandled exception during CancelResourceActivityRequest. Exception: {ex}", ex);
            }
            finally
            {
                await this.navigation.HideProgress().ConfigureAwait(continueOnCapturedContext: true);
            }

            // the be done?
            if (exception != null)
            {
                await this.navigation.ShowErrorAlert(exception).ConfigureAwait(continueOnCapturedContext: true);
            }
            else
            {
                // are we on the right page?
                if ((this.navigation.NavigationStack.LastOrDefault(page => page is EditResourceActivityPage) is EditResourceActivityPage editResourceActivityPage))
                {
                    await this.navigation.PopPage(editResourceActivityPage).ConfigureAwait(continueOnCapturedContext: true);
                }
            }
        }

        /// <summary>
        /// Handles when the user selects a new  Activity Resource Task
        /// </summary>
        /// <param name="item">The new resource task.</param>
        private void SelectResourceActivity(ResourceTaskItem item)
        {
            // Only keep track of changes that are of any interest to the caller
            if (item.Item.ObjectId != this.originalResourceTaskObjectId && item.IsSelected)
            {
                this.HasUnsavedChanges = true;
            }
        }

        private async Task EditTime()
        {
            // The popup gets a copy of the current interval; the values here change only through
            // VerifyAndUpdateTime, and only after the server has accepted them.
            TimeInterval interval = new TimeInterval() { StartTime = this.StartTime, EndTime = this.EndTime };
            var viewModel = new EditTimeAndDateViewModel(interval, this.navigation, this.core, this.coreToken);
            // This handler is attached but never detached, so it lives as long as the popup's view
            // model does.
            viewModel.ReportNewValue += this.VerifyAndUpdateTime;
            await viewModel.Init().ConfigureAwait(continueOnCapturedContext: true);
            var popupPage = new EditTimeAndDatePopUp(viewModel, string.Empty);
            await navigation.PushPopupAsync(popupPage).ConfigureAwait(continueOnCapturedContext: true);
        }

        /// <summary>
        /// The popup calls this with the chosen interval. Returning false tells it the value was
        /// rejected, after the error has already been shown; returning true means StartTime and
        /// EndTime now hold newValue. oldValue is not used.
        /// </summary>
        private async Task<bool> VerifyAndUpdateTime(TimeInterval newValue, TimeInterval oldValue)
        {
            // Progress is shown before the try block, so it is hidden in finally on every path,
            // including when building the request throws.
            await this.navigation.ShowProgress(string.Empty).ConfigureAwait(continueOnCapturedContext: true);
            Exception exception = null;
            try
            {
                var request = new DalviDex.AssistedLiving.TimeAndAttendance.Request.VerifyTimeAndDateRequest()
                {
                    Token = this.coreToken,
                    WorkshiftId = this.core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.ObjectId ?? string.Empty,
                    VerifyIntervalEndAgainstAfterWorkshift = true,
                    VerifyIntervalStartAgainstAfterWorkshift = true,
                    VerifyIntervalStartAgainstBeforeWorkshift = false,
                    VerifyIntervalEndAgainstBeforeWorkshift = false,
                    VerifyIntervalLength = false,
                    TimeToCheck = newValue
                };

                // Do the actual checking
                await this.core.ProcessRequest<DalviDex.AssistedLiving.TimeAndAttendance.Request.VerifyTimeAndDateRequest, VerifyTimeAndDateResponse>(request).ConfigureAwait(continueOnCapturedContext: true);

                // If no exception was thrown; apply the new value
                // NB! When we later save these values they are interpreted as being in local time
                this.StartTime = newValue.StartTime;
                this.EndTime = newValue.EndTime;
                this.HasUnsavedChanges = true;
            }
            catch (TellaRenException xcex)
            {
                Logger.Error(DEBUG_TAG, $"TellaRenException when verifing changed dates and times. Exception: {xcex}", xcex);

                exception = xcex;
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Unhandled exception when verifing changed dates and times. Exception: {ex}", ex);

                exception = ex;
            }
            finally
            {
                await this.navigation.HideProgress().ConfigureAwait(continueOnCapturedContext: true);
            }
            if (exception != null)
            {
                await this.navigation.ShowErrorAlert(exception).ConfigureAwait(continueOnCapturedContext: true);

                return false;
            }
            else
            {
                // Returning a value back to the overlay, update was success
                return true;
            }
        }
        #endregion
    }
}
