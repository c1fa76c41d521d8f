using System;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedResources.Resources;
using SharedUI.Navigation;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using System.Collections.Generic;
using TellaRen.Exceptions;
using QuabeLio.CustomControls.Repeaters.ResourceTasks;
using SharedCore.Helpers;
using SharedCore.Exceptions;
using QuabeLio.Pages.TimeAndAttendance;
using Xamarin.Forms;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    /// <summary>
    /// View model handling display of a Planned resource activity
    /// </summary>
    public class ViewPlannedResourceActivityViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = nameof(ViewPlannedResourceActivityViewModel);

        private PlannedResourceActivity plannedResourceActivity;
        private string plannedActivityTime;

        private string plannedResourceActivityName;
        private string plannedResourceActivityDescription;

        private bool showPlannedResourceActivityName;
        private bool showPlannedResourceActivityDescription;

        /// <summary>
        /// Create the view model for viewing a planned resource activity
        /// </summary>
        /// <param name="plannedResourceActivity">The planned resource activity that should be displayed by this view
        /// model</param>
        /// <param name="navigation">Navigation service used for navigation</param>
        /// <param name="core">The core instance to use</param>
        /// <param name="coreToken">The current core token</param>
        public ViewPlannedResourceActivityViewModel(PlannedResourceActivity plannedResourceActivity,
                INavigationService navigation, TellaRen.RenritoPhoneCoreApi core,
                string coreToken) : base(navigation, core, coreToken)
        {
            plannedActivityTime = string.Empty;
            plannedResourceActivityName = string.Empty;
            plannedResourceActivityDescription = string.Empty;

            PlannedResourceActivity = plannedResourceActivity;

            ResourceTaskItems = new List<ResourceTaskItem>();

            // These flags are computed once, after the activity has been assigned above, so they
            // reflect its name and description. A null, empty or whitespace-only value hides that
            // field.
            showPlannedResourceActivityName = !string.IsNullOrWhiteSpace(PlannedResourceActivityName);
            showPlannedResourceActivityDescription = !string.IsNullOrWhiteSpace(PlannedResourceActivityDescription);

            // The command is disabled while IsBusy is true, so a second tap cannot start the
            // activity again while a start is already running.
            StartVisitCommand = new Command(() => OnStartActivity().ForgetOrThrow(), () => !IsBusy);
        }

        /// <summary>
        /// Get this view models resource task item display models
        /// </summary>
        internal List<ResourceTaskItem> ResourceTaskItems { get; private set; }

        /// <summary>
        /// Get or set the planned resource activity that is displayed by this view
        /// </summary>
        public PlannedResourceActivity PlannedResourceActivity
        {
            get => plannedResourceActivity;
            set
            {
                // The name, description and time text are only recomputed when SetProperty reports
                // a changed value. The value must not be null, because its members are read
                // straight away.
                if (SetProperty(ref plannedResourceActivity, value))
                {
                    PlannedResourceActivityName = value.Name;
                    PlannedResourceActivityDescription = value.Description;

                    // Times are converted to device local time and formatted as 24-hour HH:mm. For
                    // example, 07:30 UTC on a device at UTC+1 shows as "08:30".
                    var start = PlannedResourceActivity.StartTime.HasValue ?
                        PlannedResourceActivity.StartTime.Value.ToLocalTime().ToString("HH:mm") : string.Empty;

                    var end = PlannedResourceActivity.EndTime.HasValue ?
                        PlannedResourceActivity.EndTime.Value.ToLocalTime().ToString("HH:mm") : string.Empty;

                    // A missing start or end leaves that side blank. With no end this gives "08:30
                    // - ", and with neither time it gives " - ".
                    PlannedActivityTime = $"{start} - {end}";
                }
            }
        }

        #region Display proeprties

        /// <summary>
        /// Get display text for the time the planned resource activity is planned
        /// </summary>
        public string PlannedActivityTime
        {
            get { return plannedActivityTime; }
            set { SetProperty(ref plannedActivityTime, value); }
        }

        /// <summary>
        /// Get or set the name of the planned resource activity that is displayed by this view
        /// </summary>
        public string PlannedResourceActivityName
        {
            get => plannedResourceActivityName;
            set
            {
                if (SetProperty(ref plannedResourceActivityName, value))
                {
                    OnPropertyChanged("ShowPlannedResourceActivityName");
                }
            }
        }

        /// <summary>
        /// Get or set the description of the planned resource activity that is displayed by this view
        /// </summary>
        public string PlannedResourceActivityDescription
        {
            get => plannedResourceActivityDescription;
            set
            {
                if (SetProperty(ref plannedResourceActivityDescription, value))
                {
                    OnPropertyChanged("ShowPlannedResourceActivityDescription");
                }
            }
        }

        /// <summary>
        /// Get or set if the name of the planned resource activity should be displayed
        /// </summary>
        public bool ShowPlannedResourceActivityName
        {
            get => showPlannedResourceActivityName;
            set => SetProperty(ref showPlannedResourceActivityName, value);
        }

        /// <summary>
        /// Get or set if the description of the planned resource activity should be displayed
        /// </summary>
        public bool ShowPlannedResourceActivityDescription
        {
            get => showPlannedResourceActivityDescription;
            set => SetProperty(ref showPlannedResourceActivityDescription, value);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Get the start visit command
        /// </summary>
        public Command StartVisitCommand { get; }

        #endregion

        #region Overrides of AbstractViewModel

        /// <summary>
        /// Initialize the view model
        /// </summary>
        /// <returns>Task that initializes the view model</returns>
        public override async Task Init()
        {
            await base.Init();

            Logger.Info(DEBUG_TAG, "Initializing ViewModel");

            var resourceTasks = core.TimeAndAttendance.CurrentWorkspace.AllResourceTasks;

            foreach (var resourceTask in resourceTasks)
            {
                // Entries are matched by ObjectId, so calling Init again does not add the same
                // task twice. If the workspace has duplicates, only the first one is kept.
                if (!ResourceTaskItems.Exists(x => x.Item.ObjectId == resourceTask.ObjectId))
                {
                    ResourceTaskItems.Add(ResourceTaskItem.CreateResourceTaskItem(resourceTask));
                }
            }

            // This replaces the list with a new sorted instance rather than sorting it in place.
            // OrderBy is stable, so tasks with the same SortOrder keep their workspace order. For
            // example, sort orders 3, 1, 2 become 1, 2, 3.
            ResourceTaskItems = ResourceTaskItems.OrderBy(o => o.Item.SortOrder).ToList();
        }

        /// <summary>
        /// Called when the isBusy state for the view has changed
        /// </summary>
        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            // Re-evaluates the command's CanExecute so the start button follows the busy state.
            StartVisitCommand.ChangeCanExecute();
        }

        #endregion

        #region Helpers

        private async Task OnStartActivity()
        {
            // Set before any await so the command is disabled while this run is in progress.
            IsBusy = true;

            Logger.Info(DEBUG_TAG, "User selected start planned resource activity");

            ResourceTask resourceTask = null;

            // No early exit: if more than one item is selected, the last one in sort order is
            // used.
            foreach (var item in ResourceTaskItems)
            {
                if (item.IsSelected)
                {
                    resourceTask = item.Item;
                }
            }

            // Busy is cleared before returning so the user can pick a task and try again.
            if (resourceTask == null)
            {
                await navigation.ShowErrorAlert(SharedResource.TextNoSelectedResourceTask);
                IsBusy = false;
                return;
            }

            // The exception is kept and reported only after the finally block has hidden the
            // progress indicator, so the alert is not shown on top of it.
            Exception exception = null;

            try
            {
                await navigation.ShowProgress(string.Empty);

                Logger.Info(DEBUG_TAG, $"Starting new ResourceActivity with ResourceTask: {resourceTask.Name} " +
                    $"({resourceTask.ObjectId})");

                var request = new StartResourceActivityRequest
                {
                    Token = coreToken,
                    ResourceTaskId = resourceTask.ObjectId,
                    PlannedResourceActivityId = PlannedResourceActivity.ObjectId
                };

                await core.ProcessRequest(request);
            }
            catch (TellaRenException e)
            {
                Logger.Error(DEBUG_TAG, $"TellaRenException during start of ResourceActivity. Exception: {e}", e);
                exception = e;
            }
            catch (SharedCoreException e)
            {
                Logger.Error(DEBUG_TAG, $"SharedCoreException during start of ResourceActivity. Exception: {e}", e);
                exception = e;
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception during start of ResourceActivity. Exception: {e}", e);
                exception = e;
            }
            finally
            {
                // Runs on success and on every caught exception, so the progress indicator is
                // always removed.
                await navigation.HideProgress();
            }

            if (exception != null)
            {
                await navigation.ShowErrorAlert(exception);
            }
            else
            {
                // LastOrDefault takes the most recently pushed instance of this page type in the
                // navigation stack.
                var page = navigation.NavigationStack.LastOrDefault(
                    page => page is ViewPlannedResourceActivityPage) as ViewPlannedResourceActivityPage;

                await navigation.PopPage(page);
            }

            // Reached on both the error path and the success path, which re-enables the command
            // through OnIsBusyChanged.
            IsBusy = false;
        }

        #endregion
    }
}
