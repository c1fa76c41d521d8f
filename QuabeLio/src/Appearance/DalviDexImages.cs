/*
 * Supplies image file names for the app's screens. Most names are light or dark variants chosen on
 * each read of SharedResources.Styles.SharedStyles.IsDarkMode, so a theme change shows up the next
 * time the property is read. A name already stored by a caller keeps the variant that was current
 * when it was read. Names without a dark variant are the same in both themes.
 */
namespace QuabeLio.Appearance;

using VelriVex.Appearance;

/// <summary>
/// Each member hides the base image of the same name with `new`. Callers get these names only
/// through the DalviDexImages type, not through DalviDexSharedImages.
/// </summary>
public class DalviDexImages : DalviDexSharedImages
{
    public static new string RenritoLogoImage => "ic_renrito_logo.png";

    public static new string BouncingOffPaperBin => "BouncingOffPaperBin.png";

    public static new string ColouredSpeechBubbles => "ColouredSpeechBubbles.png";

    public static new string PaperPlaneFlying => "PaperPlaneFlying.png";

    /// <summary>
    /// The check is negated, so the light file is the first choice: IsDarkMode false gives
    /// "SceneFika.png" and true gives "SceneFikaDark.png". Every themed property below follows this
    /// pattern.
    /// </summary>
    public static new string NoPlanningImage => !SharedResources.Styles.SharedStyles.IsDarkMode ? "SceneFika.png" : "SceneFikaDark.png";

    public static new string EmptyStateImage => !SharedResources.Styles.SharedStyles.IsDarkMode ? "SceneClientWheelchairStaff.png" : "SceneClientWheelchairStaffDark.png";

    public static new string NoNotes => !SharedResources.Styles.SharedStyles.IsDarkMode ? "SceneStaffClientPhone.png" : "SceneStaffClientPhoneDark.png";

    public static new string WorkshiftNoCareImage => !SharedResources.Styles.SharedStyles.IsDarkMode ? "SceneCatWorkshift.png" : "SceneCatWorkshiftDark.png";

    public static new string PABackgroundImage => !SharedResources.Styles.SharedStyles.IsDarkMode ? "PanoramaCityLarge.png" : "PanoramaCityLargeDark.png";

    public static new string BankIDImage => "com_bankid_bus.jpeg";

    public static new string CommunicationEmptyState => !SharedResources.Styles.SharedStyles.IsDarkMode ? "SceneCatColleagues.png" : "SceneCatColleaguesDark.png";

    public static new string PanoramaCommunication => !SharedResources.Styles.SharedStyles.IsDarkMode ? "PanoramaCommunication.png" : "PanoramaCommunicationDark.png";

    public static new string PanoramaOneWorkshift => !SharedResources.Styles.SharedStyles.IsDarkMode ? "PanoramaOneWorkshift.png" : "PanoramaOneWorkshiftDark.png";

    public static new string PanoramaWorkshifts => !SharedResources.Styles.SharedStyles.IsDarkMode ? "PanoramaWorkshifts.png" : "PanoramaWorkshiftsDark.png";

    public static new string Divider => !SharedResources.Styles.SharedStyles.IsDarkMode ? "Divider.png" : "DividerDark.png";

    public static new string ClientDocumentation => !SharedResources.Styles.SharedStyles.IsDarkMode ? "ClientDocumentation.png" : "ClientDocumentationDark.png";

    public static new string ClientNotes => !SharedResources.Styles.SharedStyles.IsDarkMode ? "ClientNotes.png" : "ClientNotesDark.png";

    /// <summary>
    /// There is no dark variant, so both themes get the same file.
    /// </summary>
    public static new string ClocksAndLeaves => "ClocksAndLeaves.png";

    public static new string SceneHamsterLetterbox => !SharedResources.Styles.SharedStyles.IsDarkMode ? "SceneHamsterLetterbox.png" : "SceneHamsterLetterboxDark.png";
}
