/*
 * Defines the identifier strings for lock handling: battery warning popups, a documentation
 * button, lock pages and popups, and the indexed device, client and schedule items used inside
 * them. Each DalviDexShared instance creates its own nested holders once. Some nested pages
 * instead read their device control, lock and layout holders from
 * AutomationIds.HomeCare.DalviDexShared or AutomationIds.Shared on every access. Most item ids are
 * format strings that take one to three arguments through string.Format, and supplying too few
 * arguments makes string.Format throw FormatException.
 */
namespace SharedResources.AutomationIds.VelriVex
{
    /// <summary>
    /// Identifiers shared by the lock-handling variants. Nested pages and items are created once
    /// per DalviDexShared instance.
    /// </summary>
    public class DalviDexShared
    {
        public string CriticalBatteryLocksWarningPopup => "com.renrito.Id.CriticalBatteryLocksWarningPopup";
        public string DischargedBatteryLocksWarningPopup => "com.renrito.Id.DischargedBatteryLocksWarningPopup";
        public string OpenValmedorDocumentationButton => "com.renrito.Id.OpenValmedorDocumentationButton";

        public HelpMyFriendPage HelpMyFriendPage { get; } = new HelpMyFriendPage();
        public ManageLockPage ManageLockPage { get; } = new ManageLockPage();
        public PerformFirmwareUpgradePopup PerformFirmwareUpgradePopup { get; } = new PerformFirmwareUpgradePopup();
        public SelectLockToManagePage SelectLockToManagePage { get; } = new SelectLockToManagePage();

        /// <summary>
        /// DigitalKeyManagementPI returns these same types through AutomationIds.HomeCare and
        /// AutomationIds.PI, so their id formats apply on those pages too.
        /// </summary>
        public DeviceControlItem DeviceControlItem { get; } = new DeviceControlItem();
        public ClientItem ClientItem { get; } = new ClientItem();
        public LockAccessDeniedByScheduleLayout LockAccessDeniedByScheduleLayout { get; } = new LockAccessDeniedByScheduleLayout();
        public LockControlFailedActionsheetQuestionPopupPage LockControlFailedActionsheetQuestionPopupPage { get; } = new LockControlFailedActionsheetQuestionPopupPage();
    }

    public class HelpMyFriendPage
    {
        public string Page => "com.renrito.Id.HelpMyFriendPage";
    }

    public class ManageLockPage
    {
        public string Page => "com.renrito.Id.ManageLockPage";
        public string ChangeBatteryButton => "com.renrito.Id.ChangeBatteryButton";
        /// <summary>
        /// CheckCriticalLockUpgradeButton and EnableUsbInterfaceButton have a ManageLock. segment
        /// in their ids and the other buttons here don't, so copy each id exactly rather than
        /// deriving one from another.
        /// </summary>
        public string CheckCriticalLockUpgradeButton => "com.renrito.Id.ManageLock.CheckCriticalLockUpgrateButton";
        public string BatteryChangeTestLockPopup => "com.renrito.Id.BatteryChangeTestLockPopup";
        /// <summary>
        /// The property is named StartDepassivationButton, but the id it returns is
        /// BatteryDepassivationButton.
        /// </summary>
        public string StartDepassivationButton => "com.renrito.Id.BatteryDepassivationButton";
        public string GetLogsFromLockButton => "com.renrito.Id.GetLogsFromLockButton";
        public string EnableUsbInterfaceButton => "com.renrito.Id.ManageLock.EnableUsbInterfaceButton";
        /// <summary>
        /// Forwards to the HomeCare DalviDexShared instance rather than holding its own. The layout id
        /// is a literal, so either instance yields the same string.
        /// </summary>
        public LockAccessDeniedByScheduleLayout LockAccessDeniedByScheduleLayout => AutomationIds.HomeCare.DalviDexShared.LockAccessDeniedByScheduleLayout;
    }


    public class PerformFirmwareUpgradePopup
    {
        public string Page => "com.renrito.Id.PerformFirmwareUpgradePopup";
        public string CompleteButton => "com.renrito.Id.PerformFirmwareUpgradeCompleteButton";
        public string CancelButton => "com.renrito.Id.PerformFirmwareUpgradeCancelButton";

        /// <summary>
        /// The light buttons use a Lock prefix instead of the PerformFirmwareUpgrade prefix used by
        /// the other ids in this popup.
        /// </summary>
        public string SolidLightButton => "com.renrito.Id.LockSolidLightButton";
        public string NoLightButton => "com.renrito.Id.LockNoLightButton";
        public string UnknownLightButton => "com.renrito.Id.LockUnknownLightButton";

        /// <summary>
        /// Like ManageLockPage's layout, this forwards to the HomeCare DalviDexShared instance on
        /// each read instead of holding its own.
        /// </summary>
        public DeviceControlItem DeviceControlItem => AutomationIds.HomeCare.DalviDexShared.DeviceControlItem;

    }

    public class SelectLockToManagePage
    {
        public string Page => "com.renrito.Id.SelectLockToManagePage";
        /// <summary>
        /// Reads the lock item holder from AutomationIds.Shared on each access. Its Item takes one
        /// index; for example, 3 gives "com.renrito.Id.LockItem_3".
        /// </summary>
        public SharedResources.AutomationIds.SharedUI.LockItem LockItem => AutomationIds.Shared.LockItem;
    }


    public class DeviceControlItem
    {
        /// <summary>
        /// Takes two arguments; for example, ("5", "2") gives
        /// "com.renrito.Id.DeviceControlItem5_2".
        /// </summary>
        public string Item => "com.renrito.Id.DeviceControlItem{0}_{1}";
        /// <summary>
        /// {0} and {1} are joined with no separator, so ("1","23") and ("12","3") both give
        /// "com.renrito.Id.DeviceControlItem123Button_" followed by {2}.
        /// </summary>
        public string LockOperationButton => "com.renrito.Id.DeviceControlItem{0}{1}Button_{2}";
        /// <summary>
        /// WakeUpLabel, HeaderLabel and DescriptionLabel put their word before DeviceControlItem
        /// and take the same two arguments; for example, (1, 4) on HeaderLabel gives
        /// "com.renrito.Id.HeaderDeviceControlItem1_4".
        /// </summary>
        public string WakeUpLabel => "com.renrito.Id.WakeUpDeviceControlItem{0}_{1}";
        public string HeaderLabel => "com.renrito.Id.HeaderDeviceControlItem{0}_{1}";
        public string DescriptionLabel => "com.renrito.Id.DescriptionDeviceControlItem{0}_{1}";
        /// <summary>
        /// Takes three arguments, and the first goes between BatteryStatus and DeviceControlItem;
        /// for example, ("X", 1, 2) gives
        /// "com.renrito.Id.BatteryStatusXDeviceControlItemLayout1_2".
        /// </summary>
        public string BatteryStatuslayout => "com.renrito.Id.BatteryStatus{0}DeviceControlItemLayout{1}_{2}";
        public string LiftHandleBeforeLockingLayout => "com.renrito.Id.LiftHandleBeforeLockingDeviceControlItem{0}_{1}";
        /// <summary>
        /// Leaves out DeviceControlItem; for example, (2, 0) gives
        /// "com.renrito.Id.SluggishDoorLayout2_0".
        /// </summary>
        public string SluggishDoorLayout => "com.renrito.Id.SluggishDoorLayout{0}_{1}";
        
    }

    public class ClientItem
    {
        /// <summary>
        /// Takes one argument; for example, 8 gives "com.renrito.Id.ClientItem_8".
        /// </summary>
        public string Item => "com.renrito.Id.ClientItem_{0}";
        /// <summary>
        /// Takes two arguments, and the first goes mid-name; for example, ("A", 5) gives
        /// "com.renrito.Id.ClientItemClientMessageAIcon_5".
        /// </summary>
        public string ClientMessageIcon => "com.renrito.Id.ClientItemClientMessage{0}Icon_{1}";
        /// <summary>
        /// Has the same shape as ClientMessageIcon; for example, ("B", 2) gives
        /// "com.renrito.Id.ClientItemBatteryStatusBIcon_2".
        /// </summary>
        public string BatteryStatusIcon => "com.renrito.Id.ClientItemBatteryStatus{0}Icon_{1}";

    }

    public class LockAccessDeniedByScheduleLayout
    {
        /// <summary>
        /// The id reads LockDeniedByScheduleLayout, without Access, and takes no argument. The
        /// HomeCare instance that ManageLockPage forwards to yields this same literal.
        /// </summary>
        public string Layout => "com.renrito.Id.LockDeniedByScheduleLayout";
    }

    /// <summary>
    /// Inherits Page, Header, Description and Cancel from ActionsheetPopupPage, so its Page is the
    /// general actionsheet id and not one specific to lock failures. It adds MoreInfo and Retry,
    /// whose ids put an underscore after Actionsheet.
    /// </summary>
    public class LockControlFailedActionsheetQuestionPopupPage : SharedResources.AutomationIds.SharedUI.ActionsheetPopupPage
    {
        public string MoreInfo => "com.renrito.Id.Actionsheet_MoreInfo";
        public string Retry => "com.renrito.Id.Actionsheet_Retry";

    }

}
