/*
 * Defines the identifier strings that UI automation matches against screens and popups shared by
 * more than one app. Shared builds one instance of each page, cell item and popup holder when it
 * is constructed and returns that same instance on every read. Other holders reach these through
 * AutomationIds.Shared or by inheriting them, as the DalviDexPI flyout menu does. Most ids carry
 * the com.renrito.Id. prefix, but UserInputPopupPage and AlertDialog use other forms. Ids
 * containing {0} need string.Format with one argument before use.
 */
namespace SharedResources.AutomationIds.SharedUI
{
    public class Shared
    {
        public AboutPage AboutPage { get; } = new AboutPage();
        public AbstractRenritoPage AbstractRenritoPage { get; } = new AbstractRenritoPage();
        public AbstractRenritoModalPage AbstractRenritoModalPage { get; } = new AbstractRenritoModalPage();
        public AbstractPopupPage AbstractPopupPage { get; } = new AbstractPopupPage();
        public CustomNavigationPage CustomNavigationPage { get; } = new CustomNavigationPage();
        public CustomPage CustomPage { get; } = new CustomPage();
        public CustomTabbedPage CustomTabbedPage { get; } = new CustomTabbedPage();
        public SharedFlyoutMenuPage SharedFlyoutMenuPage { get; } = new SharedFlyoutMenuPage();
        public PerformRegistrationPage PerformRegistrationPage { get; } = new PerformRegistrationPage();
        public RenritoCustomTabbedPage RenritoCustomTabbedPage { get; } = new RenritoCustomTabbedPage();
        public QRScannerPage QRScannerPage { get; } = new QRScannerPage();
        public ReportProblemPage ReportProblemPage { get; } = new ReportProblemPage();
        public SoftwareUpdatePage SoftwareUpdatePage { get; } = new SoftwareUpdatePage();
        public VideoStreamingWebView VideoStreamingWebView { get; } = new VideoStreamingWebView();
        public SamlLoginPage SamlLoginPage { get; } = new SamlLoginPage();

        // Cell items
        public RenritoMixedListItem RenritoMixedListItem { get; } = new RenritoMixedListItem();
        /// <summary>
        /// The VelriVex SelectLockToManagePage reads this same instance through
        /// AutomationIds.Shared.
        /// </summary>
        public LockItem LockItem { get; } = new LockItem();

        // PopupPages
        public UserInputPopupPage UserInputPopupPage { get; } = new UserInputPopupPage();
        public LoadingProgressPopupPage LoadingProgressPopupPage { get; } = new LoadingProgressPopupPage();
        public MessagePopupPage MessagePopupPage { get; } = new MessagePopupPage();
        public QuestionPopupPage QuestionPopupPage { get; } = new QuestionPopupPage();
        public ShowStatusPopupPage ShowStatusPopupPage { get; } = new ShowStatusPopupPage();
        public ActionsheetPopupPage ActionsheetPopupPage { get; } = new ActionsheetPopupPage();
        public ActionsheetQuestionPopupPage ActionsheetQuestionPopupPage { get; } = new ActionsheetQuestionPopupPage();
        public AlertDialog AlertDialog { get; } = new AlertDialog();
        public SegmentControl SegmentControl { get; } = new SegmentControl();
        public FullScreenMap FullScreenMap { get; } = new FullScreenMap();
        public MapController MapController { get; } = new MapController();
    }

    public class AboutPage
    {
        public string Page => "com.renrito.Id.AboutPage";
        public string AdvancedDropdown => "com.renrito.Id.AdvancedDropdown";
    }

    public class AbstractRenritoPage
    {
        /// <summary>
        /// The id is spelled Nfc in mixed case while the property says NFC. Lookups use the string,
        /// so keep its case exactly.
        /// </summary>
        public string NFCScanIcon => "com.renrito.Id.NfcScanIcon";
    }

    public class AbstractRenritoModalPage
    {
        public string ModalBackButton => "com.renrito.Id.ModalBackButton";
    }
    public class SamlLoginPage
    {
        public string Page => "com.renrito.Id.SamlLoginPage";
    }

    public class AbstractPopupPage
    {
        public string PopupPage => "com.renrito.Id.RenritoPopupPage";
    }


    /// <summary>
    /// CustomNavigationPage, CustomPage and CustomTabbedPage declare no members, so they give no
    /// ids, although Shared still creates one of each.
    /// </summary>
    public class CustomNavigationPage
    {

    }

    public class CustomPage
    {
 
    }


    public class CustomTabbedPage
    {

    }

    /// <summary>
    /// The DalviDexPIUI FlyoutMenuPage derives from this class. It inherits every id here and adds
    /// HelpAFriendButton, so a change to a value here also changes it for that subclass.
    /// </summary>
    public class SharedFlyoutMenuPage
    {
        public string Page => "com.renrito.Id.FlyoutMenuPage";
        public string AboutButton => "com.renrito.Id.AboutButton";
        public string DeleteAllDataButton => "com.renrito.Id.DeleteAllDataButton";
        public string LogoutButton => "com.renrito.Id.LogoutButton";
        public string ReregisterButton => "com.renrito.Id.ReregisterButton";
        public string ResourceSegment => "com.renrito.Id.ResourceSegment";
        /// <summary>
        /// The id text says UpdateAppButton, not UpgradeAppButton, so search for the string value
        /// rather than the property name when tracing it in the app.
        /// </summary>
        public string UpgradeAppButton => "com.renrito.Id.UpdateAppButton";
        public string TroubleshootingDropdown => "com.renrito.Id.TroubleshootingDropdown";
        public string ChangeLogLevelButton => "com.renrito.Id.ChangeLogLevelButton";
        /// <summary>
        /// Needs one argument: string.Format(LogLevelButton, 2) gives
        /// "com.renrito.Id.ChangeLogLevel_2".
        /// </summary>
        public string LogLevelButton => "com.renrito.Id.ChangeLogLevel_{0}";
        public string HamburgerButton => "com.renrito.Id.HamburgerButton";
    }

    public class PerformRegistrationPage
    {
        /// <summary>
        /// The page id uses the RegistrationPopupPage name, and each button id appends its name
        /// after an underscore, as in RegistrationPopupPage_Verify.
        /// </summary>
        public string Page => "com.renrito.Id.RegistrationPopupPage";
        public string Verify => "com.renrito.Id.RegistrationPopupPage_Verify";
        public string SkipVerify => "com.renrito.Id.RegistrationPopupPage_SkipVerify";
        public string Cancel => "com.renrito.Id.RegistrationPopupPage_Cancel";
    }


    public class RenritoCustomTabbedPage
    {
        public string Page => "com.renrito.Id.RenritoCustomTabbedPage";
        
    }

    /// <summary>
    /// Declares no members, so it gives no ids.
    /// </summary>
    public class QRScannerPage
    {

    }

    public class ReportProblemPage
    {
        /// <summary>
        /// The page id is ReportAProblemPage, with an extra A compared with the class name. Keep it
        /// as written.
        /// </summary>
        public string Page => "com.renrito.Id.ReportAProblemPage";
        public string UnableToSendReportMessagePopup => "com.renrito.Id.UnableToSendReportPopup";
    }

    public class SoftwareUpdatePage
    {
        public string Page => "com.renrito.Id.SoftwareUpdatePage";
        public string UpdateNowButton => "com.renrito.Id.SoftwareUpdateNowButton";
        public string UpdateLaterButton => "com.renrito.Id.SoftwareUpdateLaterButton";
    }

    /// <summary>
    /// Declares no members, so it gives no ids.
    /// </summary>
    public class VideoStreamingWebView
    {

    }


    public class RenritoMixedListItem
    {
        /// <summary>
        /// Format with one argument: string.Format(Item, 4) gives
        /// "com.renrito.Id.MixedListItem_4". Calling string.Format without an argument throws
        /// FormatException.
        /// </summary>
        public string Item => "com.renrito.Id.MixedListItem_{0}";
    }
    public class LockItem
    {
        /// <summary>
        /// Follows the same one-index rule as MixedListItem; for example, 0 gives
        /// "com.renrito.Id.LockItem_0".
        /// </summary>
        public string Item => "com.renrito.Id.LockItem_{0}";
    }

    /// <summary>
    /// This popup uses an "AutomationIds.Shared." prefix rather than "com.renrito.Id.". A bulk
    /// prefix change would stop these ids matching.
    /// </summary>
    public class UserInputPopupPage
    {
        /// <summary>
        /// Each element id extends Page with a dot and the element name; for example, Page plus
        /// ".Header" gives the Header id.
        /// </summary>
        public string Page => "AutomationIds.Shared.UserInputPopupPage";
        public string Header => "AutomationIds.Shared.UserInputPopupPage.Header";
        public string Description => "AutomationIds.Shared.UserInputPopupPage.Description";
        public string OkayButton => "AutomationIds.Shared.UserInputPopupPage.OkayButton";
        public string CancelButton => "AutomationIds.Shared.UserInputPopupPage.CancelButton";
        public string Entry => "AutomationIds.Shared.UserInputPopupPage.Entry";
    }

    public class LoadingProgressPopupPage
    {
        /// <summary>
        /// Element ids append the element name to the page id with no separator, as in
        /// LoadingProgressPopupPageLoadingMessage.
        /// </summary>
        public string Page => "com.renrito.Id.LoadingProgressPopupPage";
        public string LoadingMessage => "com.renrito.Id.LoadingProgressPopupPageLoadingMessage";
        public string CancelButton => "com.renrito.Id.LoadingProgressPopupPageCancelButton";
    }

    public class MessagePopupPage
    {
        /// <summary>
        /// The page id is ShowMessagePopupPage, but the element ids drop the Page part, as in
        /// ShowMessagePopupCloseButton, so they can't be built by appending to Page.
        /// </summary>
        public string Page => "com.renrito.Id.ShowMessagePopupPage";
        public string CloseButton => "com.renrito.Id.ShowMessagePopupCloseButton";
        public string MessageLabel => "com.renrito.Id.ShowMessagePopupMessageLabel";
        public string TitleLabel => "com.renrito.Id.ShowMessagePopupTitleLabel";
    }

    public class QuestionPopupPage
    {
        /// <summary>
        /// Unlike MessagePopupPage, each element id here is the full page id followed directly by
        /// the element name.
        /// </summary>
        public string Page => "com.renrito.Id.QuestionPopupPage";
        public string NegativeButton => "com.renrito.Id.QuestionPopupPageNegativeButton";
        public string PositiveButton => "com.renrito.Id.QuestionPopupPagePositiveButton";
        public string MessageLabel => "com.renrito.Id.QuestionPopupPageMessageLabel";
        public string TitleLabel => "com.renrito.Id.QuestionPopupPageTitleLabel";
    }

    public class ShowStatusPopupPage
    {
        public string Page => "com.renrito.Id.StatusPopupPage";
    }

    public class ActionsheetPopupPage
    {
        /// <summary>
        /// The VelriVex LockControlFailedActionsheetQuestionPopupPage inherits these four ids.
        /// Header and Description append to the page id, while Cancel uses the shorter
        /// ActionsheetCancel.
        /// </summary>
        public string Page => "com.renrito.Id.ActionsheetPopupPage";
        public string Header => "com.renrito.Id.ActionsheetPopupPageHeader";
        public string Description => "com.renrito.Id.ActionsheetPopupPageDescription";
        public string Cancel => "com.renrito.Id.ActionsheetCancel";
    }

    public class ActionsheetQuestionPopupPage
    {
        /// <summary>
        /// Does not derive from ActionsheetPopupPage, so it offers only this page id and none of
        /// the header, description or cancel ids.
        /// </summary>
        public string Page => "com.renrito.Id.ActionsheetQuestionPopupPage";
    }

    public class AlertDialog
    {
        /// <summary>
        /// These are bare names with no prefix, unlike the other ids in this file. On Android,
        /// button1 and button2 are the platform ids of a dialog's positive and negative buttons.
        /// </summary>
        public string AcceptButton => "button1";
        public string DenyButton => "button2";
    }

    /// <summary>
    /// Shared does not create an instance of this class, so callers must construct one themselves
    /// to read ActionImage.
    /// </summary>
    public class InformationSegmentWithIconAndButton
    {
        public string ActionImage => "com.renrito.Id.ActionImage";
    }

    public class SegmentControl
    {
        /// <summary>
        /// Takes one argument per segment; for example, 1 gives
        /// "com.renrito.Id.SegmentControl.Segment_1".
        /// </summary>
        public string Segment => "com.renrito.Id.SegmentControl.Segment_{0}";
    }
    public class FullScreenMap
    {
        /// <summary>
        /// The id spells Fullscreen with a lower-case s, unlike the class name. Keep it as written.
        /// </summary>
        public string Page => "com.renrito.Id.FullscreenMap";
    }
    public class MapController
    {
        /// <summary>
        /// MapControl and Map are separate ids, MapController and CustomMap, for two different
        /// elements.
        /// </summary>
        public string MapControl => "com.renrito.Id.MapController";
        public string Map => "com.renrito.Id.CustomMap";
    }
}
