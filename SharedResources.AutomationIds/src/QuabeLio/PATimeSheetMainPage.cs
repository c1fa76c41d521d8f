/*
 * Timesheet main page ids. TimesheetItem is read from CommonHomeCare each time it is accessed,
 * while the other three ids are fixed strings.
 */
using SharedResources.AutomationIds;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class PATimeSheetMainPage
    {
        public string Page { get; } = "com.renrito.Id.PATimesheetsMainPage";
        public string TimesheetTabs { get; } = "com.renrito.Id.TimesheetTabSegment";
        public TimesheetItem TimesheetItem { get => AutomationIds.HomeCare.CommonHomeCare.TimesheetItem; }
        public string AwaitingTimeSheetDropDown { get; } = "com.renrito.Id.AwaitingTimesheetsDropDownLayout";
    }
}
