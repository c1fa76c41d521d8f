/*
 * Builds the rows of specified times for one performed client activity and sends each row edit to
 * the core API. Init fills the rows: first the times already recorded on that activity, then a
 * placeholder row for every workspace category with no recorded time, and finally it sorts them by
 * SortOrder. The hour and minute handlers send an update for the row's time. The toggle handler
 * either creates a time from the row's category or removes the time and puts the category back.
 * Each handler replaces the row's Item with the server's result or with the workspace category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedUI.Navigation;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using TellaRen;
using QuabeLio.CustomControls.Repeaters.SpecifiedTimes;
using Xamarin.Forms;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    internal class SpecifiedTimesViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = "SpecifiedTimesViewModel";

        public SpecifiedTimesViewModel(string clientActivityId, bool allowEdit, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "")
            : base(navigation, core, coreToken)
        {
            PerformedClientActivityId = clientActivityId;
            AllowEdit = allowEdit;
            // The list starts empty so that AddItems can append to it; the rows stay empty until
            // Init has run.
            SpecifiedTimesItems = new List<SpecifiedTimesItem>();
        }

        public string PerformedClientActivityId { get; private set; }

        public bool AllowEdit { get; set; }

        public List<SpecifiedTimesItem> SpecifiedTimesItems { get; set; }

        public override async Task Init()
        {
            // The base Init runs first because AddItems reads the core workspace.
            await base.Init();
            Logger.Info(DEBUG_TAG, "Initializing ViewModel");

            // Add all items to the view
            await AddItems();
        }

        /// <summary>
        /// Only Minutes is set on the request, so just that part of the time changes. The row's
        /// Item must already be a created specified time, because its ObjectId is sent as the
        /// SpecifiedTimeId.
        /// </summary>
        public async void SpecifiedTimesRepeater_MinutesChanged(object sender, ItemValueChangedEventArgs e)
        {
            var viewItem = e.Item;

            var request = new UpdateSpecifiedTimeRequest();
            request.Minutes = e.Value;
            request.SpecifiedTimeId = e.Item.Item.ObjectId;
            request.Token = coreToken;

            var result = await core.ProcessRequest<UpdateSpecifiedTimeRequest, DalviDex.AssistedLiving.TimeAndAttendance.Response.UpdateSpecifiedTimeResponse>(request);
            // The row takes the time the server returns, so later edits start from the updated
            // object.
            viewItem.Item = result.UpdatedSpecifiedTime;
        }

        /// <summary>
        /// Works like the minute handler, but it sends Hours instead.
        /// </summary>
        public async void SpecifiedTimesRepeater_HourChanged(object sender, ItemValueChangedEventArgs e)
        {
            var viewItem = e.Item;

            var request = new UpdateSpecifiedTimeRequest();
            request.Hours = e.Value;
            request.SpecifiedTimeId = e.Item.Item.ObjectId;
            request.Token = coreToken;

            var result = await core.ProcessRequest<UpdateSpecifiedTimeRequest, DalviDex.AssistedLiving.TimeAndAttendance.Response.UpdateSpecifiedTimeResponse>(request);
            viewItem.Item = result.UpdatedSpecifiedTime;
        }

        public async void SpecifiedTimesRepeater_ItemChecked(object sender, ItemTappedEventArgs e)
        {
            // Both type checks must match; any other sender or item means the tap does nothing.
            if (sender is SpecifiedTimesTemplate specifiedTimesView)
                if (e.Item is SpecifiedTimesItem viewItem)
                {
                    // When the switch is on, the row holds a category, so its ObjectId is sent as
                    // the category id.
                    if (specifiedTimesView.ToggleSwitch.IsToggled)
                    {
                        // Create the specified time
                        var request = new SetSpecifiedTimeRequest();
                        request.SpecifiedTimeCategoryId = viewItem.Item.ObjectId;
                        request.Token = coreToken;
                        request.ClientActivityId = PerformedClientActivityId;


                        var result = await core.ProcessRequest<SetSpecifiedTimeRequest, DalviDex.AssistedLiving.TimeAndAttendance.Response.SetSpecifiedTimeResponse>(request);
                        viewItem.Item = result.CreatedSpecifiedTime;
                    }
                    else
                    {
                        // Remove the specified time

                        var specifiedTimeCategoryId = viewItem.SpecifiedTimeCategoryId;
                        var request = new RemoveSpecifiedTimeRequest();

                        // The category id was read before this request because the row's Item is
                        // about to be replaced.
                        request.SpecifiedTimeId = viewItem.Item.ObjectId;
                        request.Token = coreToken;

                        var result = await core.ProcessRequest<RemoveSpecifiedTimeRequest, DalviDex.AssistedLiving.TimeAndAttendance.Response.RemoveSpecifiedTimeResponse>(request);
                        // The row returns to its category from the workspace list; Find gives null
                        // if no category has that id.
                        viewItem.Item = core.TimeAndAttendance.CurrentWorkspace.AllSpecifiedTimesCategories.Find(specifiedTime => specifiedTime.ObjectId == specifiedTimeCategoryId);
                    }
                }
        }

        private async Task AddItems()
        {
            // Add Specified Items
            var client = core.TimeAndAttendance.CurrentWorkspace.ClientActivities.Find(x => x.ObjectId == PerformedClientActivityId);
            // If the activity is not in the workspace, only placeholder rows are added.
            if (client != null)
            {
                foreach (var specifiedTime in await client.GetSpecifiedTimes(core.TimeAndAttendance.Model, false))
                {
                    SpecifiedTimesItems.Add(SpecifiedTimesItem.CreateSpecifiedTimesItem(specifiedTime, AllowEdit));
                }
            }

            var emptySpecifiedTimes = core.TimeAndAttendance.CurrentWorkspace.AllSpecifiedTimesCategories;
            foreach (var time in emptySpecifiedTimes)
            {
                // Checking the category id stops a second row for a category that is already
                // recorded; for categories A, B and C with A recorded, the rows are A (recorded),
                // B and C. Afterwards the property is set to a new, sorted list.
                if (!SpecifiedTimesItems.Exists(x => x.SpecifiedTimeCategoryId == time.ObjectId))
                {
                    SpecifiedTimesItems.Add(SpecifiedTimesItem.CreateSpecifiedTimesItem(time, AllowEdit));
                }
            }

            // Order the SpecifiedTimesItems
            SpecifiedTimesItems = SpecifiedTimesItems.OrderBy(o => o.SortOrder).ToList();
        }
    }
}
