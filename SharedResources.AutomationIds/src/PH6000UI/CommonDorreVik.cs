/*
 * Defines automation id strings for the PH6000UI screens, one class per page, plus CommonDorreVik,
 * which creates one instance of each so tests can reach every page's ids from one object. Most
 * members are get-only properties that return a fixed literal. A few return format strings whose
 * {0} and {1} slots are filled with string.Format, and Tabs returns ints instead of strings.
 * AboutPage and FlyoutMenuPage extend SharedUI types, so they expose the base's ids as well as
 * their own. MainPage.AlarmDataItem reads through AutomationIds.DorreVik.CommonDorreVik rather
 * than holding its own instance.
 */
namespace SharedResources.AutomationIds.PH6000UI
{
    /// <summary>
    /// Bundles one instance of each page's ids. Every property is get-only and set once per
    /// CommonDorreVik, so repeated reads return the same object.
    /// </summary>
    public class CommonDorreVik
    {
        /// <summary>
        /// Property initializers run when a CommonDorreVik is constructed, so building one creates
        /// all sixteen page objects at once; none of them is created lazily on first read.
        /// </summary>
        public AboutPage AboutPage { get; } = new AboutPage();

        public AbstractDorreVikPage AbstractDorreVikPage { get; } = new AbstractDorreVikPage();

        public AbstractCameraViewPage AbstractCameraViewPage { get; } = new AbstractCameraViewPage();

        public CameraViewPage CameraViewPage { get; } = new CameraViewPage();

        public TelluCameraViewPage TelluCameraViewPage { get; } = new TelluCameraViewPage();

        public CombiQUnlockDoorPage CombiQUnlockDoorPage { get; } = new CombiQUnlockDoorPage();

        public FlyoutMenuPage FlyoutMenuPage { get; } = new FlyoutMenuPage();

        public LoginPage LoginPage { get; } = new LoginPage();

        public MainPage MainPage { get; } = new MainPage();

        public NetworkInfoPage NetworkInfoPage { get; } = new NetworkInfoPage();

        public PlannedPresenceDetailPage PlannedPresenceDetailPage { get; } = new PlannedPresenceDetailPage();

        public RegistrationPage RegistrationPage { get; } = new RegistrationPage();

        public SelectYourWardPage SelectYourWardPage { get; } = new SelectYourWardPage();

        public SplashPage SplashPage { get; } = new SplashPage();

        public AlarmDataItem AlarmDataItem { get; } = new AlarmDataItem();

        public Tabs Tabs { get; } = new Tabs();
    }

    /// <summary>
    /// This class has the same name as its base, so the base is written with its full namespace;
    /// inside this namespace a bare AboutPage means this class. It adds no ids and exposes only
    /// what SharedUI.AboutPage defines.
    /// </summary>
    public class AboutPage : SharedResources.AutomationIds.SharedUI.AboutPage
    {
        /// <summary>
        /// This constructor calls the base's parameterless constructor implicitly, so the base must
        /// keep an accessible one or this class no longer compiles.
        /// </summary>
        public AboutPage() { }
    }

    /// <summary>
    /// Despite its name, this class is not declared abstract: CommonDorreVik creates it directly,
    /// and DefaultAlarmDetailPage derives from it to inherit these five ids.
    /// </summary>
    public class AbstractDorreVikPage
    {
        public string AssistanceAlarmButton { get { return "com.renrito.Id.AssistanceAlarmButton"; } }

        public string EmergencyAlarmButton { get { return "com.renrito.Id.EmergencyAlarmButton"; } }

        public string ConnectionLostSegment { get { return "com.renrito.Id.ConnectionLostSegment"; } }

        /// <summary>
        /// This id and UnlockIcon use "ID" in capitals where the others use "Id". Keep the case
        /// exactly as written, because a view that sets the other spelling carries a different
        /// string.
        /// </summary>
        public string MoreIcon { get { return "com.renrito.ID.MoreIcon"; } }

        public string UnlockIcon { get { return "com.renrito.ID.UnlockIcon"; } }
    }

    public class AbstractCameraViewPage
    {
        public string AcceptAlarmCameraButton { get { return "com.renrito.Id.AcceptAlarmCameraButton"; } }
    }

    public class CameraViewPage
    {
        public string Page { get { return "com.renrito.Id.CameraViewPage"; } }

        /// <summary>
        /// The property is called Player, but the id text ends in VideoView, so match views by the
        /// string, not by the property name.
        /// </summary>
        public string Player { get { return "com.renrito.Id.VideoView"; } }
    }

    public class TelluCameraViewPage
    {
        public string Page { get { return "com.renrito.Id.TelluCameraViewPage"; } }
    }

    public class CombiQUnlockDoorPage
    {
        public string Page { get { return "com.renrito.Id.CombiQUnlockDoorPage"; } }

        /// <summary>
        /// The id text embeds the page name (PopCombiQUnlockDoorPageButton) and so differs from the
        /// property name.
        /// </summary>
        public string PopPageButton { get { return "com.renrito.Id.PopCombiQUnlockDoorPageButton"; } }

        public string RoomCodeEntry { get { return "com.renrito.Id.CombiQRoomCodeEntry"; } }
        
        public string WrongRoomCodeInformationLabel { get { return "com.renrito.Id.CombiQWrongRoomCodeInformationLabel"; } }

        public string UnlockButton { get { return "com.renrito.Id.CombiQUnlockDoorButton"; } }
    }

    /// <summary>
    /// Adds three ids on top of SharedFlyoutMenuPage; the base's ids are read through the same
    /// FlyoutMenuPage object.
    /// </summary>
    public class FlyoutMenuPage : SharedResources.AutomationIds.SharedUI.SharedFlyoutMenuPage
    {
        public string ChangeWardsBlockedPopup { get { return "com.renrito.Id.ChangeWardsBlockedPopup"; } }

        public string ChangeWardsButton { get { return "com.renrito.Id.ChangeWardsButton"; } }

        public string NetworkInfoButton { get { return "com.renrito.Id.NetworkInfoButton"; } }
    }

    public class LoginPage
    {
        /// <summary>
        /// The page id does not follow the class name, so copy the literal rather than deriving it
        /// from LoginPage.
        /// </summary>
        public string Page { get { return "com.renrito.Id.RenritoLoginPage"; } }

        public string UsernameInput { get { return "com.renrito.Id.UsernameInput"; } }

        public string PasswordInput { get { return "com.renrito.Id.PasswordInput"; } }

        public string LoginButton { get { return "com.renrito.Id.LoginButton"; } }

        public string LoginInformationButton { get { return "com.renrito.Id.LoginInformationButton"; } }

        public string DeprecatedVersionWarningPopup { get { return "com.renrito.Id.DeprecatedVersionWarningPopup"; } }

        public string ObsoleteVersionPopup { get { return "com.renrito.Id.ObsoleteVersionPopup"; } }
    }

    public class MainPage
    {
        public string Page { get { return "com.renrito.Id.RenritoMainPage"; } }

        /// <summary>
        /// The prefix here is "renrito.com", not "com.renrito"; the view has to set the same
        /// string.
        /// </summary>
        public string ActivityActiveButton { get { return "renrito.com.Id.ActiveActivitySegment"; } }

        public string AlarmRepeaterList { get { return "com.renrito.Id.AlarmRepeaterList"; } }

        /// <summary>
        /// Not a new instance: returns the AlarmDataItem reached through
        /// AutomationIds.DorreVik.CommonDorreVik.
        /// </summary>
        public AlarmDataItem AlarmDataItem { get { return AutomationIds.DorreVik.CommonDorreVik.AlarmDataItem; } }
    }

    public class NetworkInfoPage
    {
        public string Page { get { return "com.renrito.Id.NetworkInfoPage"; } }

        public string ServerStatusButton { get { return "com.renrito.Id.ServerStatusButton"; } }

        public string ServerStatusDropDownList { get { return "com.renrito.Id.ServerStatusDropDownList"; } }
    }

    public class PlannedPresenceDetailPage
    {
        /// <summary>
        /// The page id reads PlannedPresencePage, without "Detail".
        /// </summary>
        public string Page { get { return "com.renrito.Id.PlannedPresencePage"; } }

        public string ClientInformationSegment { get { return "com.renrito.Id.ClientInformationSegment"; } }

        public string LocationInformationSegment { get { return "com.renrito.Id.LocationInformationSegment"; } }

        /// <summary>
        /// This is the same text as DefaultAlarmDetailPage.UnlockMedinceCabinetButton, so both
        /// properties resolve to one id.
        /// </summary>
        public string UnlockMedinceCabinetButton { get { return "com.renrito.Id.UnlockMedinceCabinetButton"; } }

        /// <summary>
        /// DefaultAlarmDetailPage has a property with this same name, but it returns a different
        /// string, so the two are not interchangeable.
        /// </summary>
        public string PrePresenceInstruction { get { return "com.renrito.Id.PlannedPresencePreInstruction"; } }

        public string PostPresenceInstruction { get { return "com.renrito.Id.PlannedPresencePostInstruction"; } }

        /// <summary>
        /// string.Format(PresenceResourceItem, 4) gives "com.renrito.Id.ResourcePresenceItem_4".
        /// </summary>
        public string PresenceResourceItem { get { return "com.renrito.Id.ResourcePresenceItem_{0}"; } }
    }

    public class RegistrationPage
    {
        public string Page { get { return "com.renrito.Id.RegistrationPage"; } }

        public string PhoneNameEntry { get { return "com.renrito.Id.PhoneNameEntry"; } }

        public string PhoneNumberEntry { get { return "com.renrito.Id.PhoneNumberEntry"; } }

        public string RegistrationCodeEntry { get { return "com.renrito.Id.RegistrationCodeEntry"; } }

        /// <summary>
        /// The four numbered entries are separate fixed ids, not a format string. Together with
        /// RegistrationCodeEntry, there are five code-entry ids.
        /// </summary>
        public string RegistrationCodeEntryOne { get { return "com.renrito.Id.RegistrationCodeEntryOne"; } }

        public string RegistrationCodeEntryTwo { get { return "com.renrito.Id.RegistrationCodeEntryTwo"; } }

        public string RegistrationCodeEntryThree { get { return "com.renrito.Id.RegistrationCodeEntryThree"; } }

        public string RegistrationCodeEntryFour { get { return "com.renrito.Id.RegistrationCodeEntryFour"; } }

        public string RegisterButton { get { return "com.renrito.Id.RegisterButton"; } }

        public string QrRegisterButton { get { return "com.renrito.Id.QrRegisterButton"; } }
    }

    public class SelectYourWardPage
    {
        public string Page { get { return "com.renrito.Id.SelectWardPage"; } }

        public string SelectAllWardsSwitch { get { return "com.renrito.Id.SelectAllWardsSwitch"; } }

        public string ApplyWardsButton { get { return "com.renrito.Id.ApplyWardsButton"; } }

        /// <summary>
        /// This is a format string with one slot: string.Format(WardSwitchItem, 2) gives the id
        /// ending in "WardSwitchItem_2".
        /// </summary>
        public string WardSwitchItem { get { return "com.renrito.Id.WardSwitchItem_{0}"; } }
    }

    /// <summary>
    /// Holds no ids; CommonDorreVik still creates an instance of it.
    /// </summary>
    public class SplashPage
    {
    }

    /// <summary>
    /// Item ids take two slots and the icon id one; string.Format(AlarmItem, 1, 3) gives
    /// "com.renrito.Id.AlarmItem_1_3".
    /// </summary>
    public class AlarmDataItem
    {
        /// <summary>
        /// string.Format throws FormatException if it gets fewer arguments than the highest slot
        /// needs, so passing only one value here fails. Extra arguments are ignored.
        /// </summary>
        public string AlarmItem { get { return "com.renrito.Id.AlarmItem_{0}_{1}"; } }

        public string PlannedPresenceItem { get { return "com.renrito.Id.PlannedPresenceItem_{0}_{1}"; } }

        public string AlarmIcon { get { return "com.renrito.Id.AlarmIcon_{0}"; } }
    }

    public class Tabs
    {
        /// <summary>
        /// Unlike the other classes, this one returns ints. The values repeat: LoginTab and
        /// AccoutTab are both 0, and GearTabLogin and MainTab are both 1, so a number alone doesn't
        /// say which of them is meant.
        /// </summary>
        public int LoginTab { get { return 0; } }

        public int GearTabLogin { get { return 1; } }

        public int AccoutTab { get { return 0; } }

        public int MainTab { get { return 1; } }

        public int GearTab { get { return 2; } }
    }
}
