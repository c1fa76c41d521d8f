/*
 * Wraps a Workshift as a list item that a view can bind to, exposing display text, flags and
 * automation ids derived from the wrapped shift. Instances come only from the async factory, which
 * loads the client and resource activities of a performed or planned shift and stores their
 * counts. Refresh reloads those counts for planned shifts, and both Refresh and the Item setter
 * raise PropertyChanged for State, NumberOfActivities and Time so bound views re-read them.
 */
using SharedCore.Time;

using System;
using System.ComponentModel;
using System.Threading.Tasks;

using DalviDex.AssistedLiving.TimeAndAttendance.Model;


namespace QuabeLio.CustomControls.Repeaters.Workshifts
{
    class WorkshiftItem : INotifyPropertyChanged
    {
        private Workshift item;

        /// <summary>
        /// Private so that callers go through CreateWorkshiftItem, which fills the activity counts;
        /// a bare instance would report zero activities.
        /// </summary>
        private WorkshiftItem(Workshift workshift)
        {
            this.item = workshift;
        }

        public static async Task<WorkshiftItem> CreateWorkshiftItem(Workshift workshift, ModelManager model)
        {
            var workshiftItem = new WorkshiftItem(workshift);

            // Performed is tested before planned; a shift that is neither keeps both counts at
            // zero.
            var performedWorkshift = workshift as PerformedWorkshift;
            if (performedWorkshift != null)
            {
                //GetPerformedClientActivities and GetPerformedResourceActivities should have got all the activities
                //caller has to handle the failure of loading them
                var clientActivities = await performedWorkshift.GetPerformedClientActivities(model, false);
                var resourceActivities = await performedWorkshift.GetPerformedResourceActivities(model, false);

                // Only the counts are kept, not the activity lists, so later changes to the
                // activities show up only after Refresh.
                workshiftItem.NumberOfClientActivities = clientActivities.Count;
                workshiftItem.NumberOfResourceActivities = resourceActivities.Count;
            }
            else
            {
                var plannedWorkshift = workshift as PlannedWorkshift;
                if (plannedWorkshift != null)
                {
                    //GetPlannedClientActivities and GetPlannedResourceActivities should have got all the activities
                    //caller has to handle the failure of loading them
                    var clientActivities = await plannedWorkshift.GetPlannedClientActivities(model, false);
                    var resourceActivities = await plannedWorkshift.GetPlannedResourceActivities(model, false);

                    workshiftItem.NumberOfClientActivities = clientActivities.Count;
                    workshiftItem.NumberOfResourceActivities = resourceActivities.Count;
                }
            }

            return workshiftItem;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by the factory and by Refresh; the client count drives NumberOfActivities and
        /// HasClientActivities.
        /// </summary>
        private int NumberOfClientActivities { get; set; }
        private int NumberOfResourceActivities { get; set; }

        public DateTime StartDate { get => this.Item.StartTime; }

        public string FormattedStartDate { get => this.Item.StartTime.ToString("dddd dd MMM"); }

        public string Time
        {
            get
            {
                // Both ends are converted to local time before formatting. When EndTime is null
                // the end part stays empty, so a shift starting at 08:00 gives "08:00 - ".
                var workShiftStartTime = this.Item.StartTime.ToLocalTime().ToString("HH:mm");
                var starttime = string.Empty;
                if (this.Item.EndTime != null)
                    starttime = this.Item.EndTime.Value.ToLocalTime().ToString("HH:mm");

                return string.Format("{0} - {1}", workShiftStartTime, starttime);
            }
        }

        public string NumberOfActivities
        {
            get
            {
                var numberOfActivities = string.Empty;
                // Zero client activities gives an empty string. Three gives "3 " followed by the
                // shared resource text.
                if (this.NumberOfClientActivities > 0)
                    numberOfActivities = string.Format("{0} {1}", this.NumberOfClientActivities, SharedResources.Resources.SharedResource.TextNumberOfActivities);
                return numberOfActivities;
            }
        }

        public bool HasClientActivities { get => this.NumberOfClientActivities > 0; }

        public string TestAutomationId
        {
            get
            {
                // The checks run in order. A completed planned shift uses the ended-planned id
                // with its ObjectId. A pre-planned performed shift uses its PlannedId. Any other
                // planned shift uses the planned id, and everything else falls back to the generic
                // item id.
                var planned = item as PlannedWorkshift;
                if (planned != null && planned.IsCompleted)
                    return string.Format(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.WorkshiftItem.EndedPlannedWorkshiftItem, planned.ObjectId);

                var performed = item as PerformedWorkshift;
                if (performed != null && performed.IsPrePlanned)
                    return string.Format(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.WorkshiftItem.PerformedWorkshiftItem, performed.PlannedId);

                if (planned != null)
                    return string.Format(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.WorkshiftItem.PlannedWorkshiftItem, planned.ObjectId);

                return SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.WorkshiftItem.Item;
            }
        }

        public bool IsToday
        {
            get
            {
                // Compares the calendar date of StartTime with today's date from TimeManager's
                // local clock.
                if (this.Item.StartTime.Date == TimeManager.GetTimeLocal().Date)
                    return true;

                return false;
            }
        }

        public WorkshiftState State
        {
            get => this.Item.State;
        }

        public Workshift Item
        {
            get => this.item;

            // The counts are not reloaded here. Listeners are told that State, NumberOfActivities
            // and Time may have changed, but they still see the counts of the earlier load.
            set
            {
                this.item = value;

                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(State)));
                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(NumberOfActivities)));
                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(Time)));
                }
            }
        }

        internal async Task Refresh(ModelManager model)
        {
            // Only planned shifts are reloaded. For other shifts the counts stay as they were, but
            // the notifications below are still raised.
            Workshift workshift = this.item;
            var plannedWorkshift = workshift as PlannedWorkshift;
            if (plannedWorkshift != null)
            {
                //GetPlannedClientActivities and GetPlannedResourceActivities should have got all the activities
                //caller has to handle the failure of loading them
                var clientActivities = await plannedWorkshift.GetPlannedClientActivities(model, false);
                var resourceActivities = await plannedWorkshift.GetPlannedResourceActivities(model, false);

                this.NumberOfClientActivities = clientActivities.Count;
                this.NumberOfResourceActivities = resourceActivities.Count;
            }

            // Raised after the awaits complete, so listeners read the updated counts. Failures
            // while loading propagate to the caller before any notification is sent.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(State)));
                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(NumberOfActivities)));
                this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(Time)));
            }
        }
    }
}
