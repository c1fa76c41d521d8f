/*
 * Flat list of fixed ids for the lock settings page: model and version segments, switches,
 * sliders, an advanced settings drop-down, a motor backing picker and the write button. None of
 * the values is a template, so each can be used as it is without string.Format.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class LockSettingsPage
    {
        /// <summary>
        /// Each value here is com.renrito.Id. followed by exactly the property name. For example,
        /// BLERangeSlider maps to com.renrito.Id.BLERangeSlider, so a new id added to this class
        /// can follow the same pattern.
        /// </summary>
        public string Page { get; } = "com.renrito.Id.LockSettingsPage";
        public string LockModelSegment { get; } = "com.renrito.Id.LockModelSegment";
        public string LockVersionSegment { get; } = "com.renrito.Id.LockVersionSegment";
        public string EnableKnockingSwitch { get; } = "com.renrito.Id.EnableKnockingSwitch";
        public string KnockSensitivitySlider { get; } = "com.renrito.Id.KnockSensitivitySlider";
        public string NumberOfKnocksSlider { get; } = "com.renrito.Id.NumberOfKnocksSlider";
        public string EcoModeSwitch { get; } = "com.renrito.Id.EcoModeSwitch";
        public string PWMSlider { get; } = "com.renrito.Id.PWMSlider";
        public string LiftDoorHandleBeforeLockingSwitch { get; } = "com.renrito.Id.LiftDoorHandleBeforeLockingSwitch";
        public string SluggishDoorSwitch { get; } = "com.renrito.Id.SluggishDoorSwitch";
        public string LatchboltSwitch { get; } = "com.renrito.Id.LatchboltSwitch";
        public string Assa2500Switch { get; } = "com.renrito.Id.Assa2500Switch";
        public string ReverseBeforeLockingSwitch { get; } = "com.renrito.Id.ReverseBeforeLockingSwitch";
        public string BLERangeSlider { get; } = "com.renrito.Id.BLERangeSlider";
        public string LatchBoltHoldTimeSlider { get; } = "com.renrito.Id.LatchBoltHoldTimeSlider";
        public string ReleaseRotationPercentSlider { get; } = "com.renrito.Id.ReleaseRotationPercentSlider";
        public string AdvancedSettingsDropDownList { get; } = "com.renrito.Id.AdvancedSettingsDropDownList";
        public string BrakeLimitPWMSlider { get; } = "com.renrito.Id.BrakeLimitPWMSlider";
        public string BrakePWMSlider { get; } = "com.renrito.Id.BrakePWMSlider";
        public string HasBatterySwitch { get; } = "com.renrito.Id.HasBatterySwitch";
        public string MaxReleasePWMSlider { get; } = "com.renrito.Id.MaxReleasePWMSlider";
        public string ReversePulseLengthSlider { get; } = "com.renrito.Id.ReversePulseLengthSlider";
        public string MotorBackingPicker { get; } = "com.renrito.Id.MotorBackingPicker";
        public string WriteSettingsButton { get; } = "com.renrito.Id.WriteSettingsButton";
    }
}
