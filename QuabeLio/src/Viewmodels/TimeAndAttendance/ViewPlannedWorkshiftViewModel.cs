/*
 * View model for a single planned workshift: on Init it builds a time-ordered list of activity
 * items, and its start command begins the workshift and moves the user to the active-workshift
 * screen. WorkshiftSetUp fetches the planned client and resource activities, then asks the core
 * whether an actual workshift already exists for this planned one; if so, performed activities are
 * shown in place of the planned ones they fulfil. StartPlannedWorkshift sends the start request,
 * builds and initializes ActiveWorkshiftViewModel and its page, swaps that page into the
 * time-and-attendance tab and pops this view's page. IsBusy gates the start command, and
 * OnIsBusyChanged re-evaluates it whenever the flag changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;

using SharedUI.Navigation;
using static SharedUI.Pages.AbstractRenritoPage;

using TellaRen;

using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

using QuabeLio.CustomControls.Repeaters.Activities;
using QuabeLio.Pages.TimeAndAttendance;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    public class ViewPlannedWorkshiftViewModel : HomeCareViewModel
    {
        private readonly string DEBUG_TAG;

        public ViewPlannedWorkshiftViewModel(PlannedWorkshift plannedWorkshift, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken)
            : base(navigation, core, coreToken)
        {
            DEBUG_TAG = "ViewPlannedWorkshiftViewModel";
            PlannedWorkshift = plannedWorkshift;

            // "dd MMMM" gives a two-digit day and the full month name in the current culture, so
            // the 5th of March yields a title like "<workshift text> 05 March".
            var formattedDate = PlannedWorkshift.StartTime.ToString("dd MMMM");
            Title = string.Format("{0} {1}", SharedResources.Resources.SharedResource.TextWorkshift, formattedDate);

            ActivityItems = new List<ActivityItem>();

            // The command can run only while IsBusy is false, which stops a second start request
            // while one is in flight.
            StartPlannedWorkshiftCommand = new Command(() => StartPlannedWorkshift().ForgetOrThrow(), () => !IsBusy);
        }

        public Command StartPlannedWorkshiftCommand { get; }

        /// <summary>
        /// Empty until Init has run; WorkshiftSetUp then replaces the whole list rather than adding
        /// to it.
        /// </summary>
        public List<ActivityItem> ActivityItems { get; private set; }

        public PlannedWorkshift PlannedWorkshift { get; private set; }

        public bool IsWorkshiftCompleted
        {
            get => PlannedWorkshift.IsCompleted;
        }

        public override async Task Init()
        {
            await base.Init();
            Logger.Info(DEBUG_TAG, "Initializing ViewModel", nameof(Init));
            // Runs after the base initialization, so ActivityItems is only meaningful once Init
            // has completed.
            await WorkshiftSetUp();
        }

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            // Without this call, bound controls would keep the command state they had before
            // IsBusy changed.
            StartPlannedWorkshiftCommand.ChangeCanExecute();
        }

        private async Task WorkshiftSetUp()
        {
            var workshiftActivities = new List<ActivityItem>();

            var plannedClientActivities = await this.PlannedWorkshift.GetPlannedClientActivities(core.TimeAndAttendance.Model, false);
            var plannedResourceActivities = await this.PlannedWorkshift.GetPlannedResourceActivities(core.TimeAndAttendance.Model, false);

            var request = new GetWorkshiftByPlannedWorkshiftIdRequest { Token = coreToken, PlannedWorkshiftId = this.PlannedWorkshift.ObjectId };
            var response = await core.ProcessRequest<GetWorkshiftByPlannedWorkshiftIdRequest, GetWorkshiftsResponse>(request);

            // A non-empty result means the planned workshift has already been started; only the
            // first returned workshift is used.
            if (response.Workshifts.Count > 0)
            {
                var workshift = response.Workshifts.FirstOrDefault();

                var performedClientActivities = await workshift.GetPerformedClientActivities(core.TimeAndAttendance.Model, false);
                var performedResourceActivities = await workshift.GetPerformedResourceActivities(core.TimeAndAttendance.Model, false);

                foreach (var activity in performedClientActivities)
                    workshiftActivities.Add(await ActivityItem.CreateFromClientActivity(activity, core));

                foreach (var activity in performedResourceActivities)
                    workshiftActivities.Add(await ActivityItem.CreateFromResourceActivity(activity, core));

                foreach (var plannedClientActivity in plannedClientActivities)
                {
                    // Keeps a planned activity only if no performed activity points back to it
                    // through PlannedId. Example: planned A and B, with one performed activity
                    // whose PlannedId is A, give performed A plus planned B.
                    if (!performedClientActivities.Exists(ac => ac.PlannedId == plannedClientActivity.ObjectId))
                        workshiftActivities.Add(await ActivityItem.CreateFromClientActivity(plannedClientActivity, core));
                }

                foreach (var plannedResourceActivity in plannedResourceActivities)
                {
                    if (!performedResourceActivities.Exists(ac => ac.PlannedId == plannedResourceActivity.ObjectId))
                        workshiftActivities.Add(await ActivityItem.CreateFromResourceActivity(plannedResourceActivity, core));
                }
            }
            else
            {
                // With no workshift yet, every planned activity is listed as it is.
                foreach (var activity in plannedClientActivities)
                    workshiftActivities.Add(await ActivityItem.CreateFromClientActivity(activity, core));

                foreach (var activity in plannedResourceActivities)
                    workshiftActivities.Add(await ActivityItem.CreateFromResourceActivity(activity, core));
            }
            
            // Sorted ascending by the start time of each item's underlying activity, so performed
            // and planned entries are interleaved by time.
            ActivityItems = workshiftActivities.OrderBy(o => o.Item.StartTime).ToList();
        }

        private async Task StartPlannedWorkshift()
        {
            Logger.Info(DEBUG_TAG, "User selected start planned workshift", nameof(StartPlannedWorkshift));

            try
            {
                IsBusy = true;
                await navigation.ShowProgress();

                var request = new StartWorkshiftRequest { Token = coreToken, PlannedWorkshiftId = this.PlannedWorkshift.ObjectId };
                await core.ProcessRequest<StartWorkshiftRequest, StartWorkshiftResponse>(request);

                var viewModel = new ActiveWorkshiftViewModel(navigation, core, coreToken);
                await viewModel.Init();

                var page = new ActiveWorkshiftPage(navigation, viewModel);
                await page.InitializePage();

                // The active-workshift page is fully initialized before it replaces the tab's
                // content.
                await navigation.ExchangeTabPage(TabIndex.TimeAndAttendanceTab, page);

                // Picks the most recently pushed ViewPlannedWorkshiftPage; if none is on the
                // stack, nothing is popped.
                var viewPlannedWorkpage = navigation.NavigationStack.LastOrDefault(page => page is ViewPlannedWorkshiftPage) as ViewPlannedWorkshiftPage;
                if (viewPlannedWorkpage != null)
                    await navigation.PopPage(viewPlannedWorkpage);

                await navigation.HideProgress();
            }
            catch (Exception e)
            {
                // Progress is hidden on both the success path and the failure path before the
                // error is shown.
                await navigation.HideProgress();
                await navigation.ShowErrorAlert(e);
            }
            finally
            {
                // Always cleared, so the command becomes usable again after either success or
                // failure.
                IsBusy = false;
            }
        }
    }
}
