/*
 * Builds a display item for one planned client activity. The private constructor copies the
 * activity's id, name, description and a local start-end time text. The async factory then loads
 * the resource name, planned service names and comment bodies through the time-and-attendance
 * model, so callers must use it to get filled lists. The Has and Show flags are computed from
 * those values on each read. Only ShowDetails raises PropertyChanged, so later changes to the
 * other properties are not announced to bindings.
 */
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedUI.Controls.Repeaters.SimpleTextRepeater;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using static VelriVex.AbstractVelriVex;

namespace QuabeLio.CustomControls.Repeaters.PlannedActivities
{
    class PlannedActivityItem : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private PlannedActivityItem(PlannedClientActivity clientActivity)
        {
            Item = clientActivity;

            IsPlannedActivity = true;
            PlannedActivityId = clientActivity.ObjectId;

            // A missing start or end is replaced by DateTime.MinValue without local conversion, so
            // it formats as 00:00. For example, a 13:00 start with no end gives "13:00-00:00".
            DateTime startTime = clientActivity.StartTime.HasValue ? clientActivity.StartTime.Value.ToLocalTime() : DateTime.MinValue;
            DateTime endTime = clientActivity.EndTime.HasValue ? clientActivity.EndTime.Value.ToLocalTime() : DateTime.MinValue;
            PlannedActivityTime = $"{startTime.ToString("HH:mm")}-{endTime.ToString("HH:mm")}";
            PlannedActivityName = clientActivity.Name;
            PlannedActivityDescription = clientActivity.Description;
        }

        /// <summary>
        /// The three loads are awaited one after another: resource, then services, then comments.
        /// The item is only returned once all three lists and names are filled.
        /// </summary>
        internal static async Task<PlannedActivityItem> CreateFromPlannedClientActivity(PlannedClientActivity clientActivity)
        {
            PlannedActivityItem retVal = new PlannedActivityItem(clientActivity);

            // If no resource is found, the generic unknown text replaces the empty-string default
            // of ResourceName.
            Resource resource = await clientActivity.GetResource(Core.TimeAndAttendance.Model, false);
            if (resource != null)
            {
                retVal.ResourceName = resource.Fullname;
            }
            else
            {
                retVal.ResourceName = SharedResources.Resources.SharedResource.TextGenericUnknown;
            }

            // Each service becomes one TextItem holding its name, added in collection order. An
            // empty collection leaves the list empty, so HasPlannedServices stays false.
            ServiceCollection plannedServices = await clientActivity.GetPlannedServices(Core.TimeAndAttendance.Model, false);
            foreach (Service service in plannedServices)
            {
                retVal.PlannedServices.Add(TextItem.CreateTextItem(service.Name));
            }

            // Only the comment body is kept for each note. The notes are appended after the
            // services are loaded.
            PlannedClientActivityCommentCollection plannedActivityNotes = await clientActivity.GetPlannedClientActivityComments(Core.TimeAndAttendance.Model, false);
            foreach (PlannedClientActivityComment comment in plannedActivityNotes)
            {
                retVal.PlannedActivityNotes.Add(TextItem.CreateTextItem(comment.Body));
            }

            return retVal;
        }

        ///<summary>Automation test id for this item</summary>
        public string TestAutomationId => string.Format(AutomationIds.HomeCare.CommonHomeCare.PlannedActivityItem.Item, Item.ObjectId);

        ///<summary>Automation test id for details</summary>
        public string DetailsTestAutomationId => string.Format(AutomationIds.HomeCare.CommonHomeCare.PlannedActivityItem.Details, Item.ObjectId);

        ///<summary>Text that describes the activity time, e.g. 13:00-14:00</summary>
        public string PlannedActivityTime { get; internal set; }

        ///<summary>Text that describes the activity name,</summary>
        public string PlannedActivityName { get; private set; }

        ///<summary>Text that describes the activity description,</summary>
        public string PlannedActivityDescription { get; private set; }

        ///<summary>Id of the planned activity</summary>
        public string PlannedActivityId { get; private set; }

        ///<summary>Resource name</summary>
        public string ResourceName { get; private set; } = string.Empty;

        ///<summary>Activity this item is for</summary>
        public Activity Item { get; private set; }

        ///<summary>Is planned client activity</summary>
        public bool IsPlannedActivity { get; private set; }

        ///<summary>List of planned services</summary>
        public List<TextItem> PlannedServices { get; private set; } = new List<TextItem>();

        ///<summary>Returns if there are planned services</summary>
        public bool HasPlannedServices => PlannedServices.Count > 0;

        ///<summary>List of planned activity notes</summary>
        public List<TextItem> PlannedActivityNotes { get; private set; } = new List<TextItem>();

        ///<summary>Returns if there are planned activity comments</summary>
        public bool HasPlannedActivityNotes => PlannedActivityNotes.Count > 0;

        ///<summary>Returns if there is a planned client activity description</summary>
        public bool ShowPlannedActivityDescription => !String.IsNullOrWhiteSpace(PlannedActivityDescription);

        ///<summary>Currently showing details</summary>
        private bool showDetails;
        public bool ShowDetails
        {
            get => showDetails;
            set
            {
                showDetails = value;

                // The event name is a literal string, so renaming the property without changing it
                // would stop bindings from updating.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowDetails"));
            }
        }
    }
}
