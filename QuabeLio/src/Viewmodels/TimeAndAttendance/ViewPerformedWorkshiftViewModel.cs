/*
 * Builds the activity list shown for one performed workshift. The constructor stores the workshift
 * and sets a date-based title. Init runs the base initialization, then calls GetActivities and
 * sorts the result by start time. GetActivities gathers the non-deleted performed client and
 * resource activities. It then adds the planned activities of the linked planned workshift that no
 * non-deleted performed activity references through its PlannedId.
 */
using SharedCore.Logging;
using SharedUI.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using TellaRen;
using QuabeLio.CustomControls.Repeaters.Activities;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    public class ViewPerformedWorkshiftViewModel : HomeCareViewModel
    {
        #region Attributes

        private const string DEBUG_TAG = "ViewPerformedWorkshiftViewModel";

        private readonly PerformedWorkshift workshift;

        #endregion

        #region Constructors

        public ViewPerformedWorkshiftViewModel(
            PerformedWorkshift selectedPerformedWorkshift,
            INavigationService navigation,
            RenritoPhoneCoreApi core,
            string coreToken = "")
            : base(navigation, core, coreToken)
        {
            this.workshift = selectedPerformedWorkshift;
            // The date uses the "dd MMMM" format, so a shift starting on 5 March gives the
            // workshift text followed by "05 March" in the current culture's month name.
            this.Title = $"{SharedResources.Resources.SharedResource.TextWorkshift} {workshift.StartTime.ToString("dd MMMM")}";
            // Keeps ActivityItems non-null until Init replaces it.
            this.ActivityItems = new List<ActivityItem>();
        }

        #endregion

        #region Parameters

        internal List<ActivityItem> ActivityItems { get; set; }

        #endregion

        #region Methods

        public override async Task Init()
        {
            await base.Init();

            Logger.Info(DEBUG_TAG, $"ViewModel is initializing", nameof(Init));

            // The sort key is the edited start time for a performed client activity that has one,
            // and StartTime otherwise. For example, a performed activity at 09:00 edited to 08:30
            // sorts before a planned item at 08:45. OrderBy is stable, so items with equal keys
            // keep the order GetActivities built: performed before planned.
            this.ActivityItems = (await GetActivities()).OrderBy(o =>
            {
                if (o.Item is PerformedClientActivity pca && pca.EditedStartTime.HasValue)
                {
                    return pca.EditedStartTime;
                }
                return o.Item.StartTime;
            }).ToList();
        }

        private async Task<List<ActivityItem>> GetActivities()
        {
            List<ActivityItem> listItems = new List<ActivityItem>();

            PerformedClientActivityCollection performedClientActivities = await this.workshift.GetPerformedClientActivities(this.core.TimeAndAttendance.Model, false);
            PerformedResourceActivityCollection performedResourceActivities = await this.workshift.GetPerformedResourceActivities(this.core.TimeAndAttendance.Model, false);

            foreach (var activity in performedClientActivities)
            {
                // Deleted performed activities are left out of the list.
                if (activity.CurrentState != ActivityState.Deleted)
                {
                    var activityItem = await ActivityItem.CreateFromClientActivity(activity, this.core);

                    listItems.Add(activityItem);
                }
            }

            foreach (var activity in performedResourceActivities)
            {
                if (activity.CurrentState != ActivityState.Deleted)
                {
                    var activityItem = await ActivityItem.CreateFromResourceActivity(activity, this.core);

                    listItems.Add(activityItem);
                }
            }

            // When no planned workshift is linked, only performed activities are returned.
            PlannedWorkshift? plannedWorkshift = await this.workshift.GetPlannedWorkshift(this.core.TimeAndAttendance.Model, true);

            if (plannedWorkshift != null)
            {
                PlannedClientActivityCollection plannedClientActivities = await plannedWorkshift.GetPlannedClientActivities(this.core.TimeAndAttendance.Model, false);
                PlannedResourceActivityCollection plannedResourceActivities = await plannedWorkshift.GetPlannedResourceActivities(this.core.TimeAndAttendance.Model, false);

                foreach (var plannedClientActivity in plannedClientActivities)
                {
                    // A planned activity is added only when no non-deleted performed activity has
                    // its ObjectId as PlannedId. Work that was both planned and performed
                    // therefore appears once, as the performed item, and deleting the performed
                    // one brings the planned one back.
                    if (!performedClientActivities.Exists(ac => ac.PlannedId == plannedClientActivity.ObjectId && ac.CurrentState != ActivityState.Deleted))
                    {
                        var activityItem = await ActivityItem.CreateFromClientActivity(plannedClientActivity, this.core);

                        listItems.Add(activityItem);
                    }
                }


                foreach (var plannedResourceActivity in plannedResourceActivities)
                {
                    // Resource activities follow the same rule, matched only against performed
                    // resource activities.
                    if (!performedResourceActivities.Exists(ac => ac.PlannedId == plannedResourceActivity.ObjectId && ac.CurrentState != ActivityState.Deleted))
                    {
                        var activityItem = await ActivityItem.CreateFromResourceActivity(plannedResourceActivity, this.core);

                        listItems.Add(activityItem);
                    }
                }
            }

            return listItems;
        }

        #endregion
    }
}
