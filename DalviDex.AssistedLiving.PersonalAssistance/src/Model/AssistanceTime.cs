/*
 * Represents one stretch of assistance time. The time is kept both as a TimeInterval and as
 * separate day, TimeSpan and formatted-string fields, and nothing here keeps them in sync.
 * CreateNew fills every form from the current local time, so a new item starts and ends now and is
 * typed Active. The automation id properties format the interval's start and end in UTC into
 * shared templates, so UI tests can find a specific item.
 */
using SharedResources.AutomationIds;
using System;
using System.Globalization;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Model
{
    public class AssistanceTime : SharedCore.Model.IdentifiableObject
    {

        #region Properties

        public int Day { get; set; }
        public TimeInterval TimeInterval { get; set; } = new TimeInterval();
        public TimeSpan From { get; set; }
        public TimeSpan To { get; set; }
        public string StartTime { get; set; } = string.Empty;
        public string EndTime { get; set; } = string.Empty;

        public AssistanceTimeType Type { get; set; }

        #endregion

        public static AssistanceTime CreateNew()
        {
            var newAssistanceTime = new AssistanceTime();
            newAssistanceTime.ObjectId = Guid.NewGuid().ToString();
            // Each of these lines and the interval start below reads the clock separately, so Day,
            // From, To and the interval may differ slightly if the clock ticks between the calls.
            newAssistanceTime.Day = SharedCore.Time.TimeManager.GetTimeLocal().Day;
            newAssistanceTime.From = SharedCore.Time.TimeManager.GetTimeLocal().TimeOfDay;
            newAssistanceTime.To = SharedCore.Time.TimeManager.GetTimeLocal().TimeOfDay;
            newAssistanceTime.Type = AssistanceTimeType.Active;

            newAssistanceTime.TimeInterval = new DalviDex.AssistedLiving.TimeAndAttendance.Model.TimeInterval();
            newAssistanceTime.TimeInterval.StartTime = SharedCore.Time.TimeManager.GetTimeLocal();
            newAssistanceTime.TimeInterval.EndTime = newAssistanceTime.TimeInterval.StartTime;
            // Both strings come from the interval start, so a new item shows the same time twice,
            // for example 14:05 for 2:05 pm, because HH is the 24-hour pattern.
            newAssistanceTime.StartTime = newAssistanceTime.TimeInterval.StartTime.ToString("HH:mm", CultureInfo.CurrentCulture).ToLower();
            newAssistanceTime.EndTime = newAssistanceTime.TimeInterval.StartTime.ToString("HH:mm", CultureInfo.CurrentCulture).ToLower();

            return newAssistanceTime;
        }

        public string TestAutomationId => string.Format(AutomationIds.HomeCare.PersonalAssistance.TimesheetDetailsPage.AssistanceTimeItem, TimeInterval.StartTime.ToUniversalTime(), TimeInterval.EndTime.ToUniversalTime());

        public string DayPickerTestAutomationId => string.Format(AutomationIds.HomeCare.PersonalAssistance.TimesheetDetailsPage.AssistanceTimeDayPicker, TimeInterval.StartTime.ToUniversalTime(), TimeInterval.EndTime.ToUniversalTime());
        public string DeleteAssistanceTimeTestAutomationId => string.Format(AutomationIds.HomeCare.PersonalAssistance.TimesheetDetailsPage.DeleteAssistanceTimeItemButton, TimeInterval.StartTime.ToUniversalTime(), TimeInterval.EndTime.ToUniversalTime());

        public string TimeTypeAssistanceTimeTestAutomationId => string.Format(AutomationIds.HomeCare.PersonalAssistance.TimesheetDetailsPage.AssistanceTimeTypePicker, TimeInterval.StartTime.ToUniversalTime(), TimeInterval.EndTime.ToUniversalTime());
    }
}
