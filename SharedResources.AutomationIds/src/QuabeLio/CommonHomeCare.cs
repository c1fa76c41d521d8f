/*
 * Groups the automation ids for the home care screens into nested holder objects, so a test
 * reaches an id by walking properties, for example CommonHomeCare.LoginPage.UsernameInput.
 * CommonHomeCare creates one instance of each holder class when it is built and exposes it through
 * a get-only property. The classes declared here declare no fields and return strings, or integers
 * in Tabs, from expression-bodied getters. Most ids are fixed strings under a common prefix. Those
 * that contain {0} or {1} are templates that the caller fills with string.Format before searching,
 * and a few getters build their template on each read from a shared pattern.
 */
using SharedResources.AutomationIds.SharedUI;

namespace SharedResources.AutomationIds.QuabeLio
{
    /// <summary>
    /// Each property is set by its initializer when a CommonHomeCare is constructed, so each holder
    /// exists once per CommonHomeCare and every read returns that same object.
    /// </summary>
    public class CommonHomeCare
    {
        public DefaultPage DefaultPage { get; } = new DefaultPage();
        public AboutPage AboutPage { get; } = new AboutPage();
        public B3FotaSettingsPage B3FotaSettingsPage { get; } = new B3FotaSettingsPage();
        public ChangePasswordPage ChangePasswordPage { get; } = new ChangePasswordPage();
        public DeleteClientMessageErrorPopup DeleteClientMessageErrorPopup { get; } = new DeleteClientMessageErrorPopup();
        public EditTimeAndDatePopup EditTimeAndDatePopup { get; } = new EditTimeAndDatePopup();
        public FlyoutMenuPage FlyoutMenuPage { get; } = new FlyoutMenuPage();
        public LoginPage LoginPage { get; } = new LoginPage();
        public ReadClientMessagesPage ReadClientMessagesPage { get; } = new ReadClientMessagesPage();
        public RegistrationPage RegistrationPage { get; } = new RegistrationPage();
        public ScreenLockPage ScreenLockPage { get; } = new ScreenLockPage();
        public SegmentControlPage SegmentControlPage { get; } = new SegmentControlPage();
        public SplashPage SplashPage { get; } = new SplashPage();
        public WriteClientMessagePopup WriteClientMessagePopup { get; } = new WriteClientMessagePopup();
        public ResourceTaskItem ResourceTaskItem { get; } = new ResourceTaskItem();
        public SpecifiedTimesItem SpecifiedTimesItem { get; } = new SpecifiedTimesItem();
        public TimesheetItem TimesheetItem { get; } = new TimesheetItem();
        public ServiceItem ServiceItem { get; } = new ServiceItem();
        public ActivityItem ActivityItem { get; } = new ActivityItem();
        public PlannedActivityItem PlannedActivityItem { get; } = new PlannedActivityItem();
        public WorkshiftItem WorkshiftItem { get; } = new WorkshiftItem();
        public ClientMessageLayout ClientMessageLayout { get; } = new ClientMessageLayout();
        public ClientAddressLayout ClientAddressLayout { get; } = new ClientAddressLayout();
        public ClientPhoneNumberLayout ClientPhoneNumberLayout { get; } = new ClientPhoneNumberLayout();
        public ActivityOperationHelper ActivityOperationHelper { get; } = new ActivityOperationHelper();
        /// <summary>
        /// Unlike the rest, these two carry no "com.renrito.Id." prefix and are matched exactly as
        /// written.
        /// </summary>
        public string ProgressBar => "loadingProgressBar";
        public string PageOptions => "text1";

        /// <summary>
        /// Tabs is the one holder whose members are integers rather than id strings.
        /// </summary>
        public Tabs Tabs { get; } = new Tabs();
    }

    /// <summary>
    /// Declares no members of its own, so every id read through CommonHomeCare.AboutPage comes from
    /// SharedUI.AboutPage.
    /// </summary>
    public class AboutPage : SharedUI.AboutPage
    {
    }

    public class DefaultPage
    {
       public string Page => "com.renrito.Id.DefaultPage";
    }

    /// <summary>
    /// Declares no ids, so the matching property on CommonHomeCare returns a holder with nothing to
    /// read.
    /// </summary>
    public class B3FotaSettingsPage
    {
    
    }
    public class ChangePasswordPage
    {
        public string Page => "com.renrito.Id.ChangePasswordPage";
        public string CurrentPasswordEntry => "com.renrito.Id.CurrentPasswordEntry";
        public string NewPasswordEntry => "com.renrito.Id.NewPasswordEntry";
        public string NewPasswordRepeatEntry => "com.renrito.Id.NewPasswordRepeatEntry";
        /// <summary>
        /// This holds the same string as FlyoutMenuPage.ChangePasswordButton, so a search by this
        /// id matches whichever of the two buttons is on screen.
        /// </summary>
        public string ChangePasswordButton => "com.renrito.Id.ChangePasswordButton";
    }
    public class DeleteClientMessageErrorPopup
    {
        public string Page => "com.renrito.Id.DeleteClientMessageErrorPopup";
        public string RetryButton => "com.renrito.Id.RetryFailedDeleteClientMessageButton";
        public string CancelButton => "com.renrito.Id.CancelFailedDeleteClientMessageButton";
    }
    public class EditTimeAndDatePopup
    {
        public string Page => "com.renrito.Id.EditTimeAndDatePopup";
        public string SaveEditedTimeAndDateButton => "com.renrito.Id.SaveEditedTimeAndDateButton";
        public string CancelEditTimeAndDateButton => "com.renrito.Id.CancelEditTimeAndDateButton";
        public string StartMinutesPicker => "com.renrito.Id.StartMintuesPicker";
        public string StartHoursPicker => "com.renrito.Id.StartHoursPicker";
        public string StartDatePicker => "com.renrito.Id.StartDatePicker";
        public string EndHoursPicker => "com.renrito.Id.EndHoursPicker";
        public string EndMinutesPicker => "com.renrito.Id.EndMintuesPicker";
        public string EndDatePicker => "com.renrito.Id.EndDatePicker";
        public string StartTimePicker => "com.renrito.Id.StartTimePicker";
        public string EndTimePicker => "com.renrito.Id.EndTimePicker";
    }
    /// <summary>
    /// The buttons listed here are added to whatever SharedUI.SharedFlyoutMenuPage declares, and a
    /// name declared in both classes would hide the base member.
    /// </summary>
    public class FlyoutMenuPage : SharedUI.SharedFlyoutMenuPage
    {
        public string SyncDataButton => "com.renrito.Id.SyncDataButton";
        public string ScreenLockButton => "com.renrito.Id.ScreenLockButton";
        public string ChangePasswordButton => "com.renrito.Id.ChangePasswordButton";
        public string HelpAFriendButton => "com.renrito.Id.HelpAFriendButton";
        public string ActivateLegacyModeButton => "com.renrito.Id.ActivateLegacyModeButton";
        public string CheckServerConnectionButton => "com.renrito.Id.CheckServerConnectionButton";
        public string ReportProblemButton => "com.renrito.Id.ReportProblemButton";
        public string MoveExtensionLogsButton => "com.renrito.Id.MoveExtensionLogsButton";

    }
    public class LoginPage
    {
        /// <summary>
        /// The page id does not follow the class name, so build lookups from this property and not
        /// from the type name.
        /// </summary>
        public string Page => "com.renrito.Id.RenritoLoginPage";
        public string UsernameInput => "com.renrito.Id.UsernameInput";
        public string PasswordInput => "com.renrito.Id.PasswordInput";
        public string LoginButton => "com.renrito.Id.LoginButton";
        public string LoginInformationButton => "com.renrito.Id.LoginInformationButton";
        /// <summary>
        /// The three popups that follow are reached through LoginPage and each is a single id, with
        /// no button ids of its own.
        /// </summary>
        public string DeprecatedVersionWarningPopup => "com.renrito.Id.DeprecatedVersionWarningPopup";
        public string ObsoleteVersionPopup => "com.renrito.Id.ObsoleteVersionPopup";
        public string LoggedInOfflinePopup => "com.renrito.Id.LoggedInOfflinePopup";
    }
    /// <summary>
    /// Unlike most page classes here, this one has no Page id and offers only its two buttons.
    /// </summary>
    public class ReadClientMessagesPage 
    {
        public string DeleteClientMessageButton => "com.renrito.Id.DeleteClientMessageButton";
        public string LeaveClientMessageButton => "com.renrito.Id.LeaveClientMessageButton";
    }
    public class RegistrationPage
    {
        public string Page => "com.renrito.Id.RegistrationPage";
        public string PhoneNameEntry => "com.renrito.Id.PhoneNameEntry";
        public string PhoneNumberEntry => "com.renrito.Id.PhoneNumberEntry";
        /// <summary>
        /// RegistrationCodeEntry and the four numbered entries are separate fixed ids, not one {0}
        /// template, so each field is picked through its own property.
        /// </summary>
        public string RegistrationCodeEntry => "com.renrito.Id.RegistrationCodeEntry";
        public string RegistrationCodeEntryOne => "com.renrito.Id.RegistrationCodeEntryOne";
        public string RegistrationCodeEntryTwo => "com.renrito.Id.RegistrationCodeEntryTwo";
        public string RegistrationCodeEntryThree => "com.renrito.Id.RegistrationCodeEntryThree";
        public string RegistrationCodeEntryFour => "com.renrito.Id.RegistrationCodeEntryFour";
        public string RegisterButton => "com.renrito.Id.RegisterButton";
        public string QrRegisterButton => "com.renrito.Id.QrRegisterButton";
        public string MoreIcon => "com.renrito.Id.MoreIcon";
        public string RegisterWithoutHelpAFriend => "com.renrito.Id.RegisterWithoutHelpAFriend";
    }
    public class ScreenLockPage
    {
        public string Page => "com.renrito.Id.ScreenLockPage";
        /// <summary>
        /// PasswordInput and LoginButton hold the same strings as on LoginPage, so an id search
        /// alone does not tell the two pages apart, while checking Page first does.
        /// </summary>
        public string PasswordInput => "com.renrito.Id.PasswordInput";
        public string LogoutButton => "com.renrito.Id.LogoutButton";
        public string InfoButton => "com.renrito.Id.InfoButton";
        public string LoginButton => "com.renrito.Id.LoginButton";

    }
    public class SegmentControlPage
    {
        /// <summary>
        /// This is the same string as CommunicationPage.SegmentControl.
        /// </summary>
        public string SegmentControl => "com.renrito.Id.SegmentControl";
    }
    /// <summary>
    /// Declares no ids, like B3FotaSettingsPage.
    /// </summary>
    public class SplashPage
    {
    
    }
    public class WriteClientMessagePopup
    {
        public string Page => "com.renrito.Id.WriteClientMessagePopup";
        public string CloseEditorButton => "com.renrito.Id.CloseWriteClientMessageButton";
        public string Editor => "com.renrito.Id.WriteClientMessageEditor";
        public string ErrorLabel => "com.renrito.Id.WriteClientMessageLayoutErrorLabel";
        public string SendClientMessageButton => "com.renrito.Id.SendClientMessageButton";
        public string CancelWriteClientMessageButton => "com.renrito.Id.CancelWriteClientMessageButton";
    }
    public class ResourceTaskItem
    {
        /// <summary>
        /// Ids ending in {0} are format templates and must be filled with string.Format before
        /// lookup. For example, string.Format(Item, 3) gives "com.renrito.Id.ResourceTaskItem_3".
        /// </summary>
        public string Item => "com.renrito.Id.ResourceTaskItem_{0}";
        /// <summary>
        /// Like Item, this takes one value, so string.Format(SelectedResourceTaskItem, 3) ends in
        /// SelectedResourceTaskItem_3.
        /// </summary>
        public string SelectedResourceTaskItem => "com.renrito.Id.SelectedResourceTaskItem_{0}";
    }
    public class SpecifiedTimesItem
    {
        /// <summary>
        /// All six ids take one value and differ only in the words before the underscore, so
        /// string.Format(ToggledTimesItem, 2) ends in ToggledTimesItem_2.
        /// </summary>
        public string Item => "com.renrito.Id.TimesItem_{0}";
        public string ToggledTimesItem => "com.renrito.Id.ToggledTimesItem_{0}";
        public string PerformedTimesItem => "com.renrito.Id.PerformedTimesItem_{0}";
        public string ToggledPerformedTimesItem => "com.renrito.Id.ToggledPerformedTimesItem_{0}";
        public string TimesMinutesPicker => "com.renrito.Id.TimesMinutesPicker_{0}";
        public string TimesHoursPicker => "com.renrito.Id.TimesHoursPicker_{0}";
    }
    public class TimesheetItem
    {
        /// <summary>
        /// {0} is the state word and {1} the row value, so string.Format(Item, "Signed", 4) ends in
        /// SignedTimesheetItem_4. The getters below fill {0} with each state word.
        /// </summary>
        public string Item => "com.renrito.Id.{0}TimesheetItem_{1}";
        /// <summary>
        /// Passing "{0}" as an argument leaves a literal placeholder, because string.Format does
        /// not re-read inserted text. So RejectedItem is
        /// "com.renrito.Id.RejectedTimesheetItem_{0}", and formatting that with 7 gives
        /// "com.renrito.Id.RejectedTimesheetItem_7". Each get rebuilds the string.
        /// </summary>
        public string RejectedItem => string.Format(Item, "Rejected", "{0}");
        public string PendingItem => string.Format(Item, "Pending", "{0}");
        public string AwaitingItem => string.Format(Item, "Awaiting", "{0}");
        public string UnsignedItem => string.Format(Item, "Unsigned", "{0}");
        public string SignedItem => string.Format(Item, "Signed", "{0}");
        public string CosignedItem => string.Format(Item, "Cosigned", "{0}");
    }
    public class ServiceItem
    {
        /// <summary>
        /// All eight ids take one value. For example, string.Format(ServiceHoursPicker, 5) ends in
        /// ServiceHoursPicker_5.
        /// </summary>
        public string Item => "com.renrito.Id.ServiceItem_{0}";
        public string ToggledServiceItem => "com.renrito.Id.ToggledServiceItem_{0}";
        public string ProvidedServiceItem => "com.renrito.Id.ProvidedServiceItem_{0}";
        public string ToggledProvidedServiceItem => "com.renrito.Id.ToggledProvidedServiceItem_{0}";
        public string ServiceStatusPicker => "com.renrito.Id.ServiceStatusPicker_{0}";
        public string ServiceQuantityPicker => "com.renrito.Id.ServiceQuantityPicker_{0}";
        public string ServiceHoursPicker => "com.renrito.Id.ServiceHoursPicker_{0}";
        public string ServiceMinutesPicker => "com.renrito.Id.ServiceMinutesPicker_{0}";
    }
    public class ActivityItem
    {
        /// <summary>
        /// {0} is the state, {1} the activity kind, and {2} and {3} stay open.
        /// OngoingClientActivityItem is "com.renrito.Id.OngoingClientActivityItem_{0}_{1}" and
        /// still needs two values. Every client state id contains "ClientActivityItem_", so a
        /// contains-match on that part hits all states at once.
        /// </summary>
        public string Item => "com.renrito.Id.{0}{1}Item_{2}_{3}";
        public string PlannedClientActivityItem => string.Format(Item, "Planned", "ClientActivity", "{0}", "{1}");
        public string OngoingClientActivityItem => string.Format(Item, "Ongoing", "ClientActivity", "{0}", "{1}");
        public string OngoingReportedClientActivityItem => string.Format(Item, "OngoingReported", "ClientActivity", "{0}", "{1}");
        public string EndedClientActivityItem => string.Format(Item, "Ended", "ClientActivity", "{0}", "{1}");
        public string EndedReportedClientActivityItem => string.Format(Item, "EndedReported", "ClientActivity", "{0}", "{1}");
        public string DeclinedClientActivityItem => string.Format(Item, "Declined", "ClientActivity", "{0}", "{1}");
        public string DeclinedReportedClientActivityItem => string.Format(Item, "DeclinedReported", "ClientActivity", "{0}", "{1}");
        public string ValidationFailureClientActivityItem => string.Format(Item, "ValidationFailure", "ClientActivity", "{0}", "{1}");
        /// <summary>
        /// The resource ids use the same eight state words as the client ids above, with
        /// ResourceActivity in place of ClientActivity. So PlannedResourceActivityItem is the
        /// prefix plus PlannedResourceActivityItem_{0}_{1}.
        /// </summary>
        public string PlannedResourceActivityItem => string.Format(Item, "Planned", "ResourceActivity", "{0}", "{1}");
        public string OngoingResourceActivityItem => string.Format(Item, "Ongoing", "ResourceActivity", "{0}", "{1}");
        public string OngoingReportedResourceActivityItem => string.Format(Item, "OngoingReported", "ResourceActivity", "{0}", "{1}");
        public string EndedResourceActivityItem => string.Format(Item, "Ended", "ResourceActivity", "{0}", "{1}");
        public string EndedReportedResourceActivityItem => string.Format(Item, "EndedReported", "ResourceActivity", "{0}", "{1}");
        public string DeclinedResourceActivityItem => string.Format(Item, "Declined", "ResourceActivity", "{0}", "{1}");
        public string DeclinedReportedResourceActivityItem => string.Format(Item, "DeclinedReported", "ResourceActivity", "{0}", "{1}");
        public string ValidationFailureResourceActivityItem => string.Format(Item, "ValidationFailure", "ResourceActivity", "{0}", "{1}");
        /// <summary>
        /// These thirteen flag ids take one value and put a fixed suffix after it, so they are
        /// written as their own literals and not built from Item. For example,
        /// string.Format(ClientActivityItemHasNfc, 9) ends in ClientActivityItem_9_HasNfc. They
        /// also contain ClientActivityItem_, so a contains-match on that part finds them along with
        /// the state ids.
        /// </summary>
        public string ClientActivityItemTravelTime => "com.renrito.Id.ClientActivityItem_{0}_TravelTime";
        public string ClientActivityItemHasClientMessages => "com.renrito.Id.ClientActivityItem_{0}_HasClientMessages";
        public string ClientActivityItemHasQRCode => "com.renrito.Id.ClientActivityItem_{0}_HasQRCode";
        public string ClientActivityItemHasNfc => "com.renrito.Id.ClientActivityItem_{0}_HasNfc";
        public string ClientActivityItemHasMedicalCabinet => "com.renrito.Id.ClientActivityItem_{0}_HasMedicalCabinet";
        public string ClientActivityItemHasClientKeysafe => "com.renrito.Id.ClientActivityItem_{0}_HasClientKeysafe";
        public string ClientActivityItemHasClientLock => "com.renrito.Id.ClientActivityItem_{0}_HasClientLock";
        public string ClientActivityItemHasLocation => "com.renrito.Id.ClientActivityItem_{0}_HasLocation";
        public string ClientActivityItemBatteryWarning => "com.renrito.Id.ClientActivityItem_{0}_BatteryWarning";
        public string ClientActivityItemHasSpecifiedTimes => "com.renrito.Id.ClientActivityItem_{0}_HasSpecifiedTimes";
        public string ClientActivityItemHasNotes => "com.renrito.Id.ClientActivityItem_{0}_HasNotes";
        public string ClientActivityItemHasDoubleManning => "com.renrito.Id.ClientActivityItem_{0}_HasDoubleManning";
        public string ClientActivityItemTime => "com.renrito.Id.ClientActivityItem_{0}_Time";
    }
    public class PlannedActivityItem
    {
        /// <summary>
        /// This takes one value and ends in PlannedActivityItem_{0}, a different string from
        /// ActivityItem.PlannedClientActivityItem, which needs two values.
        /// </summary>
        public string Item => "com.renrito.Id.PlannedActivityItem_{0}";
        public string Details => "com.renrito.Id.PlannedActivityDetails_{0}";
    }
    public class WorkshiftItem
    {
        /// <summary>
        /// Every EndedPlannedWorkshift id contains PlannedWorkshift_, so only an exact match on
        /// PlannedWorkshiftItem keeps planned and ended items apart. For example,
        /// string.Format(PlannedWorkshiftItem, 1) ends in PlannedWorkshift_1.
        /// </summary>
        public string EndedPlannedWorkshiftItem => "com.renrito.Id.EndedPlannedWorkshift_{0}";
        public string PerformedWorkshiftItem => "com.renrito.Id.PerformedWorkshift_{0}";
        public string PlannedWorkshiftItem => "com.renrito.Id.PlannedWorkshift_{0}";
        /// <summary>
        /// Item is a fixed id with no placeholder, unlike the three templates above.
        /// </summary>
        public string Item => "com.renrito.Id.Workshift";
    }
    public class ClientMessageLayout
    {
        public string Layout => "com.renrito.Id.ClientMessageLayout";
        public string WriteClientMessageButton => "com.renrito.Id.WriteClientMessageButton";
        /// <summary>
        /// This bare id is a prefix of every filled ClientMessageItem, for example
        /// ClientMessageItem_4, so a starts-with or contains match on it also hits the numbered
        /// items.
        /// </summary>
        public string EmptyClientMessageItem => "com.renrito.Id.ClientMessageItem";
        public string ClientMessageItem => "com.renrito.Id.ClientMessageItem_{0}";
    }
    public class ClientAddressLayout
    {
        /// <summary>
        /// This takes one value, as does ClientPhoneNumberLayout.Layout below.
        /// </summary>
        public string Layout => "com.renrito.Id.ClientAddressLayout_{0}";
    }
    public class ClientPhoneNumberLayout
    {
        public string Layout => "com.renrito.Id.ClientPhoneNumberLayout_{0}";
    }
    public class ActivityOperationHelper
    {
        public string WithLockOption => "com.renrito.Id.WithLockOption";
        public string WithKeysafeOption => "com.renrito.Id.WithKeysafeOption";
        public string WithNFCOption => "com.renrito.Id.WithNFCOption";
        public string WithBluetoothTagOption => "com.renrito.Id.WithBluetoothTagOption";
        public string WithQRCodeOption => "com.renrito.Id.WithQRCodeOption";
        public string WithNoReceiptOption => "com.renrito.Id.WithNoReceiptOption";
        /// <summary>
        /// ChooseLockOption is the only template in this class, and the other options are fixed
        /// ids.
        /// </summary>
        public string ChooseLockOption => "com.renrito.Id.ChooseLockOption_{0}";
        public string UnlockOption => "com.renrito.Id.UnlockOption";
        public string ArrivalOption => "com.renrito.Id.ArrivalOption";
        public string LockOption => "com.renrito.Id.LockOption";
        public string DepartureOption => "com.renrito.Id.DepartureOption";
    }
    public class Tabs
    {
        /// <summary>
        /// These are plain integers, not ids. TACLientsPageTab and LockSmithHandleFirmwarePageTab
        /// both hold 1, so the number alone does not tell which of the two names was meant.
        /// </summary>
        public int TAWorkshiftTab => 0;
        public int TACLientsPageTab => 1;
        public int LockSmithHandleFirmwarePageTab => 1;
    }
}
