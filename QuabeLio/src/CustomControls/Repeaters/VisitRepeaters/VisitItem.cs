/*
 * Wraps a TimeInterval for display in the visit list, formatting its start and end once when
 * created through the static factory.
 */
using SharedCore.Helpers;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedUI.Controls.Repeaters;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace QuabeLio.CustomControls.Repeaters.VisitRepeaters
{
    internal class VisitItem
    {
        /// <summary>
        /// Private constructor to ensure that only the factory method can create the item
        /// </summary>
        /// <param name="workBreak"></param>
        private VisitItem(TimeInterval workBreak)
        {
            Item = workBreak;
            // StartTime and EndTime are computed only here, so assigning a new Item later leaves
            // them showing the earlier interval.
            StartTime = DateTimeHandler.GetDateTimeString(workBreak.StartTime);
            EndTime = DateTimeHandler.GetDateTimeString(workBreak.EndTime);
        }
        internal static VisitItem CreateBreakViewItem(TimeInterval workBreak) => new VisitItem(workBreak);
        /// <summary>
        /// Builds the automation id from the interval's start and end converted to UTC. VisitCell
        /// binds its start label's automation id to this property.
        /// </summary>
        public string TestAutomationId =>
            string.Format(AutomationIds.HomeCare.PersonalAssistance.VerifyWorkshiftPage.VisitItem, Item.StartTime.ToUniversalTime(), Item.EndTime.ToUniversalTime());
        internal TimeInterval Item { get; set; }
        public string StartTime { get; private set; }
        public string EndTime { get; private set; }
    }

}
