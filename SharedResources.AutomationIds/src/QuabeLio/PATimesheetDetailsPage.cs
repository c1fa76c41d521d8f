/*
 * Ids for the timesheet details page: fixed add, save, sign, reset and help buttons, plus four
 * per-item templates that each take two values.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class PATimesheetDetailsPage
    {
        public string Page { get; } = "com.renrito.Id.PATimesheetDetailsPage";
        public string AddAssistanceTimeButton { get; } = "com.renrito.Id.AddAssistanceTimeButton";
        public string SaveTimesheetButton { get; } = "com.renrito.Id.SaveTimesheetButton";
        public string SignTimesheetButton { get; } = "com.renrito.Id.SignTimesheetButton";
        public string ResetTimeSheetButton { get; } = "com.renrito.Id.ResetTimeSheetButton";
        public string TimesheetHelpButton { get; } = "com.renrito.Id.TimesheetHelpButton";
        /// <summary>
        /// The four templates from here on share the _{0}-{1} suffix, so passing the same pair to
        /// each gives matching suffixes. For example, string.Format(AssistanceTimeItem, 2, 5) gives
        /// com.renrito.Id.AssistanceTimeItem_2-5.
        /// </summary>
        public string AssistanceTimeItem { get; } = "com.renrito.Id.AssistanceTimeItem_{0}-{1}";
        public string DeleteAssistanceTimeItemButton { get; } = "com.renrito.Id.DeleteAssistanceTimeItemButton_{0}-{1}";
        public string AssistanceTimeDayPicker { get; } = "com.renrito.Id.AssistanceTimeDayPicker_{0}-{1}";
        public string AssistanceTimeTypePicker { get; } = "com.renrito.Id.AssistanceTimeTypePicker_{0}-{1}";
    }
}
