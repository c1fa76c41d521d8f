/*
 * Gives image file names as static properties, so callers ask for a picture by what it is for
 * rather than by file. Several properties choose a light or a dark variant from
 * SharedStyles.IsDarkMode. Because the getters are expression-bodied, they test the flag on every
 * read. A caller gets the variant for the mode at that moment, and a name read earlier does not
 * change when the mode changes.
 */
using SharedResources.Images;
using SharedResources.Styles;

namespace VelriVex.Appearance
{
    public class DalviDexSharedImages : SharedImages
    {
        public static string SearchLocks => "DoorsAndLocks.png";

        /// <summary>
        /// Light mode gives SceneHedgehogKeychain.png and dark mode the same name with a Dark
        /// suffix; the other theme-aware properties below use the same pattern.
        /// </summary>
        public static string NoDevicesImage => !SharedStyles.IsDarkMode ? "SceneHedgehogKeychain.png" : "SceneHedgehogKeychainDark.png";

        public static string ThumbsUpImage => "ThumbsUp.png";

        internal static string BatteryChangeImage => "BatteryChange.png";

        internal static string ButtonGreenLightImage => "ButtonGreenLight.png";

        internal static string ButtonNoLightImage => "ButtonNoLight.png";

        internal static string PressLockButtonGreenImage => "PressLockButtonGreen.png";

        internal static string LockAppCommunicationImage => "AppLockCommunication.png";

        public static string GetLockAppCommunicationCloseImage => "AppLockCommunicationClose.png";

        public static string LockBatteryUnusable => !SharedStyles.IsDarkMode ? "BatteryUnusable.png" : "BatteryUnusableDark.png";
        public static string LockBatteryWarnings => !SharedStyles.IsDarkMode ? "BatteryWarning.png" : "BatteryWarningDark.png";

        internal static string FirmwareUpgradeConfirmation5min => "UpgradeConfirmation5min.png";

        internal static string FirmwareUpgradeConfirmation15min => "UpgradeConfirmation15min.png";

        internal static string FirmwareUpgradeQuestion5min => "UpgradeQuestion5min.png";

        internal static string FirmwareUpgradeQuestion15min => "UpgradeQuestion15min.png";

        internal static string BatteryDisconnectionWhenInTroubleImage => "BatteryChangeOrange.png";

        /// <summary>
        /// Here the dark variant is a different base name, not the light name with a Dark suffix;
        /// the same holds for HcFlyoutLoggedOut.
        /// </summary>
        public static string HcFlyoutLoggedIn => !SharedStyles.IsDarkMode
            ? "HC_Flyout_LoggedIn"
            : "PanoramaAccountCityscapeDark.png";

        public static string HcFlyoutLoggedOut => !SharedStyles.IsDarkMode
            ? "HC_Flyout_LoggedOut"
            : "PanoramaCityscapeDark.png";

        public static string NoInternet => !SharedStyles.IsDarkMode ? "ScenePhoneLeaves.png" : "ScenePhoneLeavesDark.png";
        public static string FenrarenMcss => "MCSS.png";
    }
}
