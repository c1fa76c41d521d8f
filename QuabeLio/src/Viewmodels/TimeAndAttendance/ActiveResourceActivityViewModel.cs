/*
 * View model for a page that shows the workspace's active resource activity and lets the user
 * switch its task, end it or remove it. The constructor captures the active activity from core,
 * and Init builds the task list: the activity's current task first and marked selected, then every
 * other workspace task. Each of the three commands starts its async method without awaiting it and
 * is disabled while IsBusy is true. OnIsBusyChanged refreshes that state. End and remove send a
 * request to core with a progress indicator shown, show an error alert if the request fails, and
 * pop the current page if it succeeds.
 */
using SharedCore.Helpers;
using SharedCore.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using TellaRen.Exceptions;
using QuabeLio.CustomControls.Repeaters.ResourceTasks;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    public class ActiveResourceActivityViewModel : HomeCareViewModel
    {
        /// <summary>
        /// Tag passed with every log entry written by this class.
        /// </summary>
        private const string DEBUG_TAG = nameof(ActiveResourceActivityViewModel);

        /// <summary>
        /// Backing field for IsPlannedActivity; written through SetProperty so bindings are
        /// notified.
        /// </summary>
        private bool isPlannedActivity;

        public ActiveResourceActivityViewModel(SharedUI.Navigation.INavigationService navigation, TellaRen.RenritoPhoneCoreApi core, string coreToken)
           : base(navigation, core, coreToken)
        {
            Title = SharedResources.Resources.SharedResource.TextResourceActivityPageTitle;

            // An active resource activity must already exist when this view model is created;
            // otherwise construction fails with the MissingResourceActivity error code.
            if (core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity == null)
            {
                throw new DalviDex.AssistedLiving.TimeAndAttendance.Exceptions.TimeAndAttendanceException(DalviDex.AssistedLiving.TimeAndAttendance.Exceptions.TimeAndAttendanceErrorCode.MissingResourceActivity);
            }
            ResourceActivity = core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity;
            // A null ObjectId falls back to an empty string, so the lookup in AddResourceTaskItems
            // and every request built here get a non-null id.
            ResourceActivityId = ResourceActivity.ObjectId ?? String.Empty;

            // Gives the list a value before Init, which replaces it.
            ResourceTaskItems = new List<ResourceTaskItem>();

            // canExecute reads IsBusy, but the UI only re-queries it when OnIsBusyChanged calls
            // ChangeCanExecute.
            ResourceTaskItemSelectedCommand = new Command(
                execute: (parameter) => ResourceTaskItemSelected(parameter).ForgetOrThrow(),
                canExecute: (parameter) => !IsBusy);

            EndResourceActivityCommand = new Command(
                execute: () => EndResourceActivity().ForgetOrThrow(),
                canExecute: () => !IsBusy);

            RemoveResourceActivityCommand = new Command(
                execute: () => RemoveResourceActivity().ForgetOrThrow(),
                canExecute: () => !IsBusy);
        }

        #region Collection properties

        /// <summary>
        /// AddResourceTaskItems assigns a new list here, and this setter raises no change
        /// notification.
        /// </summary>
        internal List<ResourceTaskItem> ResourceTaskItems { get; private set; }

        #endregion Collection properties

        #region Bindable properties

        /// <summary>
        /// Set to true by Init only when a planned activity is found, and never set back to false
        /// in this class.
        /// </summary>
        public bool IsPlannedActivity
        {
            get => isPlannedActivity;
            set => SetProperty(ref isPlannedActivity, value);
        }

        #endregion Bindable properties

        #region Commands

        public Command ResourceTaskItemSelectedCommand { get; }

        public Command EndResourceActivityCommand { get; }

        public Command RemoveResourceActivityCommand { get; }

        #endregion Commands

        #region Model properties

        public PerformedResourceActivity ResourceActivity { get; internal set; }

        public string ResourceActivityId { get; internal set; } = String.Empty;

        /// <summary>
        /// Formatted in local time as "start  -  end". For example, planned 07:30 UTC to 15:00 UTC
        /// on a UTC+2 device gives "09:30  -  17:00". A missing bound leaves its side empty, as in
        /// "  -  17:00".
        /// </summary>
        public string ActivityTime { get; internal set; } = String.Empty;

        public string PlannedActivityName { get; internal set; } = String.Empty;

        public string PlannedActivityDescription { get; internal set; } = String.Empty;

        #endregion Model properties

        /// <summary>
        /// Re-evaluates each command's canExecute so buttons enable or disable as IsBusy flips.
        /// </summary>
        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            ResourceTaskItemSelectedCommand.ChangeCanExecute();
            EndResourceActivityCommand.ChangeCanExecute();
            RemoveResourceActivityCommand.ChangeCanExecute();
        }

        /// <summary>
        /// The task list is built before base.Init runs.
        /// </summary>
        public override async Task Init()
        {
            Logger.Info(DEBUG_TAG, "Initializing ViewModel");
            await AddResourceTaskItems();

            await base.Init();
        }

        /// <summary>
        /// Rebuilds the list from scratch, so calling Init again does not duplicate items.
        /// </summary>
        private async Task AddResourceTaskItems()
        {
            ResourceTaskItems = new List<ResourceTaskItem>();

            // The activity is looked up again by id in the workspace list. If no match is found,
            // no planned details are set and no task is preselected; only the workspace tasks are
            // listed.
            var resourceActivity = core.TimeAndAttendance.CurrentWorkspace.ResourceActivities.Find(x => x.ObjectId == ResourceActivityId);
            if (resourceActivity != null)
            {
                var plannedResourceActivity = await resourceActivity.GetPlannedActivity(core.TimeAndAttendance.Model);
                if (plannedResourceActivity != null)
                {
                    // Planned times are converted to local time and cut to hours and minutes; a
                    // missing time becomes an empty string.
                    var start = resourceActivity.PlannedStartTime.HasValue ? resourceActivity.PlannedStartTime.Value.ToLocalTime().ToString("HH:mm") : String.Empty;
                    var end = resourceActivity.PlannedEndTime.HasValue ? resourceActivity.PlannedEndTime.Value.ToLocalTime().ToString("HH:mm") : String.Empty;
                    ActivityTime = $"{start}  -  {end}";

                    IsPlannedActivity = true;
                    PlannedActivityName = plannedResourceActivity.Name;
                    PlannedActivityDescription = plannedResourceActivity.Description;
                }


                // The activity's current task goes first and is the only item this method marks as
                // selected.
                var resource = await resourceActivity.GetResourceTask(core.TimeAndAttendance.Model);
                if (resource != null)
                {
                    ResourceTaskItem item = ResourceTaskItem.CreateResourceTaskItem(resource);
                    item.IsSelected = true;
                    ResourceTaskItems.Add(item);
                }
                    
            }

            


            // Each workspace task whose ObjectId is not already listed is appended without setting
            // IsSelected, so the current task appears only once, at the top.
            var resourceTasks = core.TimeAndAttendance.CurrentWorkspace.AllResourceTasks;
            foreach (var resourceTask in resourceTasks) 
            {
                if (!ResourceTaskItems.Exists(x => x.Item.ObjectId == resourceTask.ObjectId)) 
                {
                    ResourceTaskItems.Add(ResourceTaskItem.CreateResourceTaskItem(resourceTask));
                }
                
            }


            

            

        }

        #region Private command methods

        /// <summary>
        /// Acts only on an ItemTappedEventArgs whose item is a ResourceTaskItem with IsSelected
        /// set. It then sends an EditResourceActivityRequest that assigns that task to this
        /// activity. Any other tap is ignored, and exceptions from the request are left to
        /// ForgetOrThrow.
        /// </summary>
        private async Task ResourceTaskItemSelected(object parameter)
        {
            if (parameter is ItemTappedEventArgs itemTappedEventArgs)
            {
                if (itemTappedEventArgs.Item is ResourceTaskItem resource)
                {
                    if (resource.IsSelected)
                    {
                        EditResourceActivityRequest request = new EditResourceActivityRequest();
                        request.ResourceTaskId = resource.Item.ObjectId;
                        request.Token = coreToken;
                        request.ResourceActivityId = ResourceActivityId;

                        await core.ProcessRequest(request);
                    }
                }
            }
        }

        /// <summary>
        /// Every exception is caught and logged. The finally block hides progress even on failure,
        /// and the alert is shown only after that.
        /// </summary>
        private async Task EndResourceActivity()
        {
            Exception exception = null;

            try
            {
                await navigation.ShowProgress();

                var endRequest = new EndResourceActivityRequest();
                endRequest.Token = coreToken;

                endRequest.ResourceActivityId = ResourceActivityId ?? String.Empty;

                await core.ProcessRequest(endRequest);
            }
            catch (TellaRenException tellaRenException)
            {
                Logger.Info(DEBUG_TAG, $"TellaRenException while ending resource activity. Exception: {tellaRenException}");
                exception = tellaRenException;
            }
            catch (SharedCore.Exceptions.SharedCoreException sharedCoreException)
            {
                Logger.Info(DEBUG_TAG, $"SharedCoreException while ending resource activity. Exception: {sharedCoreException}");
                exception = sharedCoreException;
            }
            catch (Exception exc)
            {
                Logger.Info(DEBUG_TAG, $"Unhandled Exception while ending resource activity. Exception: {exc}");
                exception = exc;
            }
            finally
            {
                await navigation.HideProgress();
            }

            // The error alert is shown here, after progress has been hidden, so it does not appear
            // under the progress indicator.
            if (exception != null)
            {
                await navigation.ShowErrorAlert(exception);
            }
            else
            {
                // The page is popped only on success and only when the current page is an
                // AbstractRenritoPage; otherwise the user stays here.
                var page = navigation.CurrentPage as SharedUI.Pages.AbstractRenritoPage;


                if (page != null)
                {
                    await navigation.PopPage(page);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation first; choosing keep returns before any progress is shown or any
        /// request is sent.
        /// </summary>
        private async Task RemoveResourceActivity()
        {
            Logger.Info(DEBUG_TAG, "User selected to remove a resourceActivity");

            var titleText = SharedResources.Resources.SharedResource.TextRemoveResourceActivityTitle;
            var questionText = SharedResources.Resources.SharedResource.TextRemoveResourceActivityQuestion;
            var removeButtonTitle = SharedResources.Resources.SharedResource.ButtonRemove;
            var keepButtonTitle = SharedResources.Resources.SharedResource.ButtonKeep;
            var selected = await navigation.AskQuestion(titleText, questionText, removeButtonTitle, keepButtonTitle);

            if (!selected)
            {
                return;
            }

            await navigation.ShowProgress();

            Exception exception = null;

            try
            {
                // Removal is done by cancelling the activity through core with the same token and
                // activity id used by the other requests.
                CancelResourceActivityRequest cancelRequest = new CancelResourceActivityRequest();
                cancelRequest.Token = coreToken;
                cancelRequest.ResourceActivityId = ResourceActivityId;

                await core.ProcessRequest(cancelRequest);
            }
            catch (TellaRenException tellaRenException)
            {
                exception = tellaRenException;
                Logger.Error(DEBUG_TAG, $"TellaRenExcpetion during CancelResourceActivityRequest. Exception: {tellaRenException}", tellaRenException);
            }
            catch (SharedCore.Exceptions.SharedCoreException sharedCoreException)
            {
                exception = sharedCoreException;
                Logger.Error(DEBUG_TAG, $"SharedCoreException during CancelResourceActivityRequest. Exception: {sharedCoreException}", sharedCoreException);
            }
            catch (Exception exc)
            {
                exception = exc;
                Logger.Error(DEBUG_TAG, $"Unhandled exception during CancelResourceActivityRequest. Exception: {exc}", exc);
            }
            finally
            {
                await navigation.HideProgress();
            }

            // Follows the same outcome handling as EndResourceActivity: an alert on failure, and a
            // pop of the current page on success only if it is an AbstractRenritoPage.
            if (exception != null)
            {
                await navigation.ShowErrorAlert(exception);
            }
            else
            {
                var page = navigation.CurrentPage as SharedUI.Pages.AbstractRenritoPage;

                if (page != null)
                {
                    await navigation.PopPage(page);
                }
            }
        }
        #endregion
    }
}
