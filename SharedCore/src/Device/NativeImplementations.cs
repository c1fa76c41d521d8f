using System.Threading.Tasks;

namespace SharedCore.Device
{
    /// <summary>
    /// Where the app was installed from.
    /// </summary>
    public enum InstallationSourceType
    {
        Unknown,
        GooglePlay,
        Huawei,
        AlphaBeta,
        TestFlight
    }

    /// <summary>
    /// The operating system release the app runs on.
    /// </summary>
    public class OperatingSystemInfo
    {
        /// <summary>
        /// The release, for example "13".
        /// </summary>
        public string ReleaseVer { get; set; } = string.Empty;

        /// <summary>
        /// The build id.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// The incremental build number.
        /// </summary>
        public string Incremental { get; set; } = string.Empty;
    }

    /// <summary>
    /// A newer app version that the installation source offers.
    /// </summary>
    public class SoftwareUpgradeInformation
    {
        public bool VersionAvailable { get; set; }

        public string Version { get; set; } = string.Empty;

        public InstallationSourceType UpdateType { get; set; }

        public string AvailableVersionReleaseNotes { get; set; } = string.Empty;
    }

    /// <summary>
    /// What the platform (Android) does for the core; registered with the DependencyService by
    /// the platform project.
    /// </summary>
    public interface INativeImplementations
    {
        InstallationSourceType GetInstallationSourceType();

        string GetInstallationSourceName();

        OperatingSystemInfo GetOperatingSystem();

        /// <summary>
        /// Keeps the app running in the background (for example as a foreground service).
        /// </summary>
        Task EnableBackgroundMode();

        Task DisableBackgroundMode();

        void ExitApplication();

        void HideKeyboard();

        /// <summary>
        /// Asks the installation source for a newer version of the app.
        /// </summary>
        Task<SoftwareUpgradeInformation> CheckForSoftwareUpgrade();

        /// <summary>
        /// Starts installing the offered version.
        /// </summary>
        Task StartSoftwareUpgrade(SoftwareUpgradeInformation softwareUpgradeInformation);
    }
}
