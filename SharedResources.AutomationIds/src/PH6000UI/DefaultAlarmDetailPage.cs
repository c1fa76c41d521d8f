/*
 * Adds the alarm detail page's ids to the ones inherited from AbstractDorreVikPage. Most members
 * are fixed literals, and several are format strings with numbered slots. AlarmMap,
 * AlarmMapController and FullscreenMap forward to AutomationIds.DorreVik.Shared, so they stay
 * equal to the shared map ids.
 */
namespace SharedResources.AutomationIds.PH6000UI
{
    /// <summary>
    /// Ids are matched as exact strings, so each value here must equal the AutomationId set on the
    /// view, spelling and case included. The assistance, emergency and connection ids come from
    /// AbstractDorreVikPage.
    /// </summary>
    public class DefaultAlarmDetailPage : AbstractDorreVikPage
    {
        /// <summary>
        /// The page id is AlarmDetailPage, without "Default".
        /// </summary>
        public string Page { get { return "com.renrito.Id.AlarmDetailPage"; } }

        public string ClientName { get { return "com.renrito.Id.ClientName"; } }

        public string ClientCallActionImage { get { return "com.renrito.Id.ClientCallActionImage"; } }

        public string ResourcePhoneName { get { return "com.renrito.Id.ResourcePhoneName"; } }

        public string ResourceName { get { return "com.renrito.Id.ResourceName"; } }

        public string ResourceCallActionImage { get { return "com.renrito.Id.ResourceCallActionImage"; } }

        public string LocationSegment {  get { return "com.renrito.Id.LocationSegment"; } }

        /// <summary>
        /// The getter reads MapController.Map on every access instead of storing a copy, so a
        /// change there shows up here.
        /// </summary>
        public string AlarmMap { get { return AutomationIds.DorreVik.Shared.MapController.Map; } }

        public string OpenOldMapButton { get { return "com.renrito.Id.OpenOldMapButton"; } }

        public string AlarmMapController { get { return AutomationIds.DorreVik.Shared.MapController.MapControl; } }

        public string AdditionalAlarmsDropDownLayout { get { return "com.renrito.Id.AdditionalAlarmsDropDownLayout"; } }

        /// <summary>
        /// This is the dropdown id with "_Count" appended.
        /// </summary>
        public string AdditionalAlarmsDropDownLayoutCount { get { return "com.renrito.Id.AdditionalAlarmsDropDownLayout_Count"; } }

        /// <summary>
        /// Format string with two slots; string.Format(AdditionalAlarmItem, 2, 5) gives
        /// "com.renrito.Id.AdditionalAlarmItem_2_5".
        /// </summary>
        public string AdditionalAlarmItem { get { return "com.renrito.Id.AdditionalAlarmItem_{0}_{1}"; } }

        /// <summary>
        /// These four members are text with slots, not ids. This one has three slots ({0}, {1},
        /// {2}), while the other three have two, so calling string.Format with only two values
        /// throws FormatException here.
        /// </summary>
        public string Accessibility_AdditionalAlarmItem_Icon { get { return "Icon {0} for additional alarm item {1} {2}"; } }

        public string Accessibility_AdditionalAlarmItem_Title { get { return "Title for additional alarm item {0} {1}"; } }

        public string Accessibility_AdditionalAlarmItem_Time { get { return "Time for additional alarm item {0} {1}"; } }

        public string Accessibility_AdditionalAlarmItem_Position { get { return "Position for additional alarm item {0} {1}"; } }

        /// <summary>
        /// This has the same text as PlannedPresenceDetailPage.UnlockMedinceCabinetButton.
        /// </summary>
        public string UnlockMedinceCabinetButton { get { return "com.renrito.Id.UnlockMedinceCabinetButton"; } }

        public string BatterySegment { get { return "com.renrito.Id.BatterySegment"; } }

        public string RoomAndWardSegment { get { return "com.renrito.Id.RoomAndWardSegment"; } }

        public string ClientAlarmComment { get { return "com.renrito.Id.ClientAlarmComment"; } }

        public string ResourcePresenceName { get {  return "com.renrito.Id.ResourcePresenceName"; } }

        public string AutomaticEndingSegment { get { return "com.renrito.Id.AutomaticEndingSegment"; } }

        /// <summary>
        /// The id text spells "Precense", not "Presence", and it differs from
        /// PlannedPresenceDetailPage.PrePresenceInstruction; keep it exactly as written.
        /// </summary>
        public string PrePresenceInstruction { get { return "com.renrito.Id.PrePrecenseInstruction"; } }

        public string PresenceInstruction { get { return "com.renrito.Id.PrecenseInstruction"; } }

        /// <summary>
        /// string.Format with 0 gives "com.renrito.Id.AlarmFireInfoInformationSegment_0"; the slot
        /// keeps several such segments apart.
        /// </summary>
        public string AlarmFireInfoInformationSegment { get { return "com.renrito.Id.AlarmFireInfoInformationSegment_{0}"; } }

        /// <summary>
        /// This takes one slot, like the fire variant above it.
        /// </summary>
        public string AlarmInfoInformationSegment { get { return "com.renrito.Id.AlarmInfoInformationSegment_{0}"; } }

        public string CameraButton { get { return "com.renrito.Id.CameraButton"; } }

        /// <summary>
        /// This takes one slot; string.Format(CameraOption, 1) gives the id ending in
        /// "CameraOption_1".
        /// </summary>
        public string CameraOption { get { return "com.renrito.Id.CameraOption_{0}"; } }

        public string AcceptAlarmButton { get { return "com.renrito.Id.AcceptAlarmButton"; } }

        public string UndoAcceptAlarmButton { get { return "com.renrito.Id.UndoAcceptAlarmButton"; } }

        public string EndAlarmButton { get { return "com.renrito.Id.EndAlarmButton"; } }
        
        public string RegisterPresenceOption { get { return "com.renrito.Id.RegisterPresenceOption"; } }
        
        public string EndWithoutPresenceOption { get { return "com.renrito.Id.EndWithoutPresenceOption"; } }

        public string FullscreenMap { get { return AutomationIds.DorreVik.Shared.FullScreenMap.Page; } }
    }
}
