/*
 * Gathers app, device, login and server details into one object. Most properties read a typed core
 * setting through the settings manager on every access, so they show the current stored value
 * rather than a snapshot. Login strings consult the authorization object and return empty when
 * nobody is authorized. Server, NFC, Bluetooth and installer details come straight from the
 * injected managers. The only writable state is DarkSide and the server-communication switch held
 * by the connection status manager. The constructor is internal, so instances are built inside
 * this assembly, and it resolves the application configuration once from Xamarin's
 * DependencyService.
 */
using System;
using System.Reflection;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance.Settings;
using DalviDex.Bluetooth.Interfaces;
using SharedCore.ApplicationConfiguration;
using SharedCore.Authorization;
using SharedCore.Device;
using SharedCore.Logging;
using SharedCore.NFC;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using Xamarin.Forms;

namespace TellaRen.Settings
{
    public class CoreInformation
    {
        /// <summary>
        /// Tag passed to Logger.Debug by the cache expiry calculation below.
        /// </summary>
        private readonly string DEBUG_TAG = "CoreInformation";
        private readonly ISettingsManager settingsManager;
        private readonly ServerConnection serverConnection;
        private readonly INativeImplementations nativeImplementations;
        private readonly IConnectionStatusManager connectionStatusManager;
        private readonly DalviDexSupportedFeaturesManager supportedFeaturesManager;
        private readonly IBluetoothManager bluetoothManager;
        private readonly NfcManager nfcManager;
        private readonly IAssistedLivingAuthorization resourceAuthorization;

        /// <summary>
        /// The constructor only stores its collaborators. AppConfig is resolved here once, so an
        /// IApplicationConfiguration registered with DependencyService later is not picked up by
        /// this instance.
        /// </summary>
        internal CoreInformation(string appVersion,
            IAssistedLivingAuthorization authorization, ISettingsManager settings, ServerConnection server,
            INativeImplementations native, IConnectionStatusManager connectionStatus,
            NfcManager nfc, DalviDexSupportedFeaturesManager supportedFeatures, IBluetoothManager bluetoothManager)
        {
            this.AppVersion = appVersion;
            this.settingsManager = settings;
            this.serverConnection = server;
            this.nativeImplementations = native;
            this.connectionStatusManager = connectionStatus;
            this.nfcManager = nfc;
            this.supportedFeaturesManager = supportedFeatures;
            this.bluetoothManager = bluetoothManager;
            this.resourceAuthorization = authorization;

            this.AppConfig = DependencyService.Get<IApplicationConfiguration>();
        }

        /// <summary>
        /// Returns an empty string while not authorized, whatever name the authorization object may
        /// still hold.
        /// </summary>
        public string LoggedinResource
        {
            get
            {
                if (this.resourceAuthorization.IsAuthorized)
                {
                    return this.resourceAuthorization.CurrentLoggedInResourceName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same authorization gate as LoggedinResource: empty string unless authorized.
        /// </summary>
        public string LoggedInResourceId
        {
            get
            {
                if (this.resourceAuthorization.IsAuthorized)
                {
                    return this.resourceAuthorization.CurrentUserId;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same authorization gate: the active organization name, or empty when not
        /// authorized.
        /// </summary>
        public string Organization
        {
            get
            {
                if (this.resourceAuthorization.IsAuthorized)
                {
                    return this.resourceAuthorization.ActiveOrganizationName;
                }

                return string.Empty;
            }
        }

        public IApplicationConfiguration AppConfig { get; private set; }

        public string AppVersion { get; private set; }

        public string CoreVersion
        {
            get
            {
                Assembly executingAssembly = typeof(CoreInformation).GetTypeInfo().Assembly;
                var assemblyName = new AssemblyName(executingAssembly.FullName);
                var coreVersionName = assemblyName.Version.ToString();
                return coreVersionName;
            }
        }

        /// <summary>
        /// Uses the same IsAuthorized check that decides whether the login strings above are empty.
        /// </summary>
        public bool LoginCompleted => this.resourceAuthorization.IsAuthorized;

        /// <summary>
        /// This and the setting-backed properties below query the settings manager on each get;
        /// none is cached here.
        /// </summary>
        public int ScreenLockTime => this.settingsManager.GetCoreSetting<int>(AssistedLivingSettingTypes.LockScreenDelay);

        public TimeSpan AutoLogoutDelay => this.settingsManager.GetCoreSetting<TimeSpan>(SharedSettingTypes.AutoLogoutDelay);

        public string CustomerName => this.settingsManager.GetCoreSetting<string>(SharedSettingTypes.CustomerName);

        public string RegisteredPhoneName => this.settingsManager.GetCoreSetting<string>(SharedSettingTypes.DeviceName);

        public string RegisteredPhoneNumber => this.settingsManager.GetCoreSetting<string>(SharedSettingTypes.PhoneNumber);

        /// <summary>
        /// Marked obsolete with error set to true, so any code that references this property fails
        /// to compile.
        /// </summary>
        [Obsolete("Will soon be removed", true)]
        public string UsedLicenseKey => this.settingsManager.GetCoreSetting<string>(SharedSettingTypes.LicenseKey);

        public string DeviceId => this.settingsManager.GetCoreSetting<string>(SharedSettingTypes.DeviceId);

        public SystemLockProtocols SystemLockProtocol => this.settingsManager.GetCoreSetting<SystemLockProtocols>(AssistedLivingSettingTypes.SystemLockProtocolType);

        public string Identifier => this.settingsManager.GetCoreSetting<string>(SharedSettingTypes.Identifier);

        public string BluetoothAddress => this.settingsManager.GetCoreSetting<string>(AssistedLivingSettingTypes.DeviceBluetoothAddress);

        /// <summary>
        /// The cached data's expiry is the last data sync time plus the configured cache duration
        /// in minutes. For example, a sync at 10:00 with a duration of 30 gives 10:30. A duration
        /// of 0, or a sync time that was never set, gives a MinValue result. The stored sync time
        /// is used as is, without the ToLocalTime conversion applied by
        /// LastDataSynchronizationTime.
        /// </summary>
        public DateTime CacheExpirationDate
        {
            get
            {
                int cacheDurationMinutes = this.settingsManager.GetCoreSetting<int>(AssistedLivingSettingTypes.CacheDuration);
                Logger.Debug(this.DEBUG_TAG, $"Cache valid duration {cacheDurationMinutes}");
                // A cache duration of zero skips the sync-time lookup entirely.
                if (cacheDurationMinutes != 0)
                {
                    DateTime sinceDate = this.settingsManager.GetCoreSetting<DateTime>(AssistedLivingSettingTypes.DataSyncedTime);
                    Logger.Debug(this.DEBUG_TAG, $"Latest data Utc sync time {sinceDate}");
                    // A sync time of MinValue means no sync has been recorded. The method then
                    // returns MinValue instead of MinValue plus the duration.
                    if (sinceDate == DateTime.MinValue)
                    {
                        return DateTime.MinValue;
                    }

                    DateTime timeValue = sinceDate.AddMinutes(cacheDurationMinutes);
                    Logger.Debug(this.DEBUG_TAG, $"CacheValidTo Utc: {timeValue}");
                    return timeValue;
                }

                return DateTime.MinValue.ToUniversalTime();
            }
        }

        /// <summary>
        /// Converted to local time, unlike the raw value used in CacheExpirationDate.
        /// </summary>
        public DateTime LastDataSynchronizationTime
        {
            get
            {
                return this.settingsManager.GetCoreSetting<DateTime>(AssistedLivingSettingTypes.DataSyncedTime).ToLocalTime();
            }
        }

        /// <summary>
        /// Comes from the digital key settings rather than the assisted living ones, and is also
        /// converted to local time.
        /// </summary>
        public DateTime LastAccessesSynchronizationTime
        {
            get
            {
                return this.settingsManager.GetCoreSetting<DateTime>(DalviDex.AssistedLiving.DigitalKey.Settings.DigitalKeySettingTypes.AccessesSyncedTime).ToLocalTime();
            }
        }

        /// <summary>
        /// Returns the stored integer unchanged.
        /// </summary>
        public int ServerSyncCalculatedSecondsTaken
        {
            get
            {
                return this.settingsManager.GetCoreSetting<int>(AssistedLivingSettingTypes.SyncAllTimeTaken);
            }
        }

        /// <summary>
        /// True only when the setting equals NumbersOnly; every other password character type gives
        /// false.
        /// </summary>
        public bool IsPasswordNumeric => this.settingsManager.GetCoreSetting<SharedCore.Settings.Model.PasswordCharacters>(SharedSettingTypes.PasswordCharactersType) == SharedCore.Settings.Model.PasswordCharacters.NumbersOnly;

        /// <summary>
        /// True only when the setting equals NumbersOnly; every other login name character type
        /// gives false.
        /// </summary>
        public bool IsUserNameNumeric => this.settingsManager.GetCoreSetting<LoginNameCharacters>(SharedSettingTypes.LoginNameCharactersType) == LoginNameCharacters.NumbersOnly;

        public DefaultClientsTab DefaultClientsTab
        {
            get { return this.settingsManager.GetCoreSetting<DefaultClientsTab>(AssistedLivingSettingTypes.DefaultTab); }
        }

        public LoginMethod LoginMethod
        {
            get { return this.settingsManager.GetCoreSetting<LoginMethod>(AssistedLivingSettingTypes.LoginMethodType); }
        }

        /// <summary>
        /// Exposes the injected manager itself, which also stores the DisableAllServerCommunication
        /// flag.
        /// </summary>
        public IConnectionStatusManager Connection => this.connectionStatusManager;

        public string RenritoCareApplicationName => this.serverConnection.ServerName;

        /// <summary>
        /// ServerVersion is converted to a string again on every access.
        /// </summary>
        public string RenritoCareApplicationVersion => this.serverConnection.ServerVersion.ToString();

        public string LastKnownServerTime => this.serverConnection.LastHeartbeatUtcString;

        /// <summary>
        /// A fixed value, not read from settings.
        /// </summary>
        public int MainViewStartPage => 0;

        /// <summary>
        /// A fixed value, not read from settings.
        /// </summary>
        public int ClientViewStartPage => 2;

        /// <summary>
        /// A plain auto-property that this object keeps itself; it is not written through the
        /// settings manager.
        /// </summary>
        public bool DarkSide { get; set; }

        /// <summary>
        /// The getter and setter both go through the connection status manager, keyed by the
        /// ServerConnection type. Anyone else who queries that manager for ServerConnection
        /// therefore sees the same flag.
        /// </summary>
        public bool DisableAllServerCommunication
        {
            get { return this.connectionStatusManager.IsServerCommunicationDisabled<ServerConnection>(); }
            set { this.connectionStatusManager.SetServerCommunicationDisabled<ServerConnection>(value); }
        }

        public bool ShowCriticalBatteryInformationIcons => this.settingsManager.GetCoreSetting<bool>(DigitalKeySettingTypes.DisplayLockBatteryStatus);

        public ServicesDisplayMode ServicesDisplayMode => this.settingsManager.GetCoreSetting<ServicesDisplayMode>(TimeAndAttendanceSettingTypes.ServicesDisplayModeType);

        public bool DisplayTravelTime => this.settingsManager.GetCoreSetting<bool>(TimeAndAttendanceSettingTypes.DisplayPlannedTravelTime);

        /// <summary>
        /// The NFC and Bluetooth capability flags below are read live from their managers on each
        /// access.
        /// </summary>
        public bool NfcSupported => this.nfcManager.IsAvailable;

        public bool NfcEnabled => this.nfcManager.IsEnabled;

        public bool TransportBLESupported => this.bluetoothManager.IsBluetoothLESupported;

        public bool TransportClassicSupported => this.bluetoothManager.IsBluetoothClassicSupported;

        public bool LockingFailedWarningDialogEnabled => this.settingsManager.GetCoreSetting<bool>(DigitalKeySettingTypes.DisplayWarningOfNotConfirmedLockingPopup);

        public bool IsB3FotaEnabled => this.settingsManager.GetCoreSetting<bool>(DigitalKeySettingTypes.B3fotaEnabled);

        /// <summary>
        /// Installer name and type are queried from the native implementations each time they are
        /// read.
        /// </summary>
        public string InstallerName => this.nativeImplementations.GetInstallationSourceName();

        public InstallationSourceType InstallerType => this.nativeImplementations.GetInstallationSourceType();

        public bool IsCriticalBatteryDenyLockCommunication => this.settingsManager.GetCoreSetting<bool>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunication);
    }
}
