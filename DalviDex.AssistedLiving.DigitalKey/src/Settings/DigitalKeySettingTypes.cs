using SharedCore.Settings;
using SharedCore.Settings.Model;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.DigitalKey.Settings
{
    /// <summary>
    /// Declares every setting of this module along with its storage key, name, default and value
    /// type. RegisterCoreSettingTypes registers each of these fields through GetAll, so a new
    /// setting only needs a new static field here. The settingKey is the persisted identifier.
    /// Renaming it loses previously stored values, while the name can change without touching
    /// stored data. The declared type must match the type of the default value, because stored
    /// values are read back as that type.
    /// </summary>
    public class DigitalKeySettingTypes : CoreSettingType
    {
        /// <summary>
        /// Counter for time taken by access syncing. It starts at 0 until the first sync stores a
        /// value.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes SyncAccessesTimeTaken = new(settingKey: "RenritoSystems_SyncAccessesTimeTaken",
                                                                                     name: "SyncAccessesTimeTaken",
                                                                                     defaultValue: 0,
                                                                                     type: typeof(int));

        /// <summary>
        /// DateTime.MinValue marks that no access sync has been recorded yet. Code that compares
        /// elapsed time against this value will therefore see a very large gap on first run.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes AccessesSyncedTime = new(settingKey: "RenritoSystems_AccessesSyncedTime",
                                                                                     name: "AccessesSyncedTime",
                                                                                     defaultValue: DateTime.MinValue,
                                                                                     type: typeof(DateTime));

        /// <summary>
        /// Defaults to false, so the popup about unconfirmed locking stays off until it is enabled.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes DisplayWarningOfNotConfirmedLockingPopup = new(settingKey: "RenritoSystems_DisplayWarningOfNotConfirmedLockingPopup",
                                                                                     name: "DisplayWarningOfNotConfirmedLockingPopup",
                                                                                     defaultValue: false,
                                                                                     type: typeof(bool));

        /// <summary>
        /// Specifies whether or not Lock Battery Status should be hidden in different GUI elements.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes DisplayLockBatteryStatus = new(settingKey: "RenritoSystems_DisplayLockBatteryStatus",
                                                                                     name: "DisplayLockBatteryStatus",
                                                                                     defaultValue: true,
                                                                                     type: typeof(bool));

        /// <summary>
        /// The amount of time that BT Classic is allowed to scan for when discovering devices in background.
        /// </summary>
        /// <remarks>Use at your own risk. Setting this needlessly high is discouraged, but is required in certain scenarios to detect class locks.</remarks>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes BluetoothClassicDiscoveryDuration = new(settingKey: "RenritoSystems_BluetoothClassicDiscoveryDuration",
                                                                                              name: "BluetoothClassicDiscoveryDuration",
                                                                                              defaultValue: new TimeSpan(hours: 0, minutes: 0, seconds: 30),
                                                                                              type: typeof(TimeSpan));

        /// <summary>
        /// The amount of time that BT LE is allowed to scan for when discovering devices in background.
        /// </summary>
        /// <remarks>Use at your own risk. Setting this needlessly high is discouraged, but is required in certain scenarios to detect class locks.</remarks>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes BluetoothLowEnergyDiscoveryDuration = new(settingKey: "RenritoSystems_BluetoothLowEnergyDiscoveryDuration",
                                                                                                name: "BluetoothLowEnergyDiscoveryDuration",
                                                                                                defaultValue: new TimeSpan(hours: 0, minutes: 0, seconds: 10),
                                                                                                type: typeof(TimeSpan));

        /// <summary>
        /// The number of attempts that Dalvidex :: AL -> D.K will attempt to resolve to connect to a lock that meets the criterias is has by checking the shared credential store.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes NbrOfCommunicationAttempts = new(settingKey: "RenritoSystems_NbrOfCommunicationAttempts",
                                                                                       name: "NbrOfCommunicationAttempts",
                                                                                       defaultValue: 3,
                                                                                       type: typeof(int));

        /// <summary>
        /// The url used when uploading KeyPositions to the server.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes UrlToLightHouseDrive = new(settingKey: "RenritoSystems_UrlToLightHouseDrive",
                                                                                        name: "UrlToLightHouseDrive",
                                                                                        defaultValue: string.Empty,
                                                                                        type: typeof(string));

        /// <summary>
        /// Whether B3FOTA (numeric token protocol for FOTA on segmented BLE MTU payloads) is active on this app build / host.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes B3fotaEnabled = new(settingKey: "RenritoSystems_B3fotaEnabled",
                                                                           name: "B3fotaEnabled",
                                                                           defaultValue: false,
                                                                           type: typeof(bool));

        /// <summary>
        /// Fixed-size segments (bytes) for token protocol — must match lock firmware (64 on current Lock B3 BLE FOTA).
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes B3fotaChunkSizeBytes = new(settingKey: "RenritoSystems_B3fotaChunkSizeBytes",
                                                                                 name: "B3fotaChunkSizeBytes",
                                                                                 defaultValue: 64,
                                                                                 type: typeof(int));

        /// <summary>
        /// Initial transfer window in seconds for the lock step. It defaults to 5, the same as the
        /// unlock, arrive and leave steps.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes B3fotaInitialLockTransferSeconds = new(settingKey: "RenritoSystems_B3fotaInitialLockTransferSeconds",
                                                                                             name: "B3fotaInitialLockTransferSeconds",
                                                                                             defaultValue: 5,
                                                                                             type: typeof(int));

        /// <summary>
        /// Initial transfer window in seconds for the unlock step, 5 by default.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes B3fotaInitialUnlockTransferSeconds = new(settingKey: "RenritoSystems_B3fotaInitialUnlockTransferSeconds",
                                                                                               name: "B3fotaInitialUnlockTransferSeconds",
                                                                                               defaultValue: 5,
                                                                                               type: typeof(int));

        /// <summary>
        /// Initial transfer window in seconds for the arrive step, 5 by default.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes B3fotaInitialArriveTransferSeconds = new(settingKey: "RenritoSystems_B3fotaInitialArriveTransferSeconds",
                                                                                               name: "B3fotaInitialArriveTransferSeconds",
                                                                                               defaultValue: 5,
                                                                                               type: typeof(int));

        /// <summary>
        /// Initial transfer window in seconds for the leave step, 5 by default.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes B3fotaInitialLeaveTransferSeconds = new(settingKey: "RenritoSystems_B3fotaInitialLeaveTransferSeconds",
                                                                                              name: "B3fotaInitialLeaveTransferSeconds",
                                                                                              defaultValue: 5,
                                                                                              type: typeof(int));

        /// <summary>
        /// The fallback for subsequent attempts defaults to 10 seconds, twice the initial 5-second
        /// windows.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes B3fotaSubsequentFallbackSeconds = new(settingKey: "RenritoSystems_B3fotaSubsequentFallbackSeconds",
                                                                                            name: "B3fotaSubsequentFallbackSeconds",
                                                                                            defaultValue: 10,
                                                                                            type: typeof(int));

        /// <summary>
        /// The subsequent transfer window also defaults to 10 seconds.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes B3fotaSubsequentTransferSeconds = new(settingKey: "RenritoSystems_B3fotaSubsequentTransferSeconds",
                                                                                            name: "B3fotaSubsequentTransferSeconds",
                                                                                            defaultValue: 10,
                                                                                            type: typeof(int));

        /// <summary>
        /// The number of subsequent connection attempts used for B3FOTA.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes B3fotaNbrOfSubSeqConnectionAttempts = new(settingKey: "RenritoSystems_B3fotaNbrOfSubSeqConnectionAttempts",
                                                                                       name: "B3fotaNbrOfSubSeqConnectionAttempts",
                                                                                       defaultValue: 3,
                                                                                       type: typeof(int));

        /// <summary>
        /// Whether a lock that has 'battery_depassivation' capability is allowed to perform battery depassivation procedures.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes EnableBatteryDepassivation = new(settingKey: "RenritoSystems_EnableBatteryDepassivation",
                                                                                      name: "EnableBatteryDepassivation",
                                                                                      defaultValue: true,
                                                                                      type: typeof(bool));

        /// <summary>
        /// The delay that should be introduced between LockCommunication attempts when lock is Critical Battery.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes CriticalBatteryDenyLockCommunicationDelay = new(settingKey: "RenritoSystems_CriticalBatteryDenyLockCommunicationDelay",
                                                                                      name: "CriticalBatteryDenyLockCommunicationDelay",
                                                                                      defaultValue: new TimeSpan(days: 60, hours: 0, minutes: 0, seconds: 0),
                                                                                      type: typeof(TimeSpan));

        /// <summary>
        /// The delay that should be introduced between LockCommunication warnings when lock is Critical Battery.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes CriticalBatteryDenyLockCommunicationWarningDelay = new(settingKey: "RenritoSystems_CriticalBatteryDenyLockCommunicationWarningDelay",
                                                                              name: "CriticalBatteryDenyLockCommunicationWarningDelay",
                                                                              defaultValue: new TimeSpan(days: 7, hours: 0, minutes: 0, seconds: 0),
                                                                              type: typeof(TimeSpan));


        /// <summary>
        /// Whether LockCommunication should be denied when lock is Critical Battery.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes CriticalBatteryDenyLockCommunication = new(settingKey: "RenritoSystems_CriticalBatteryDenyLockCommunication",
                                                                                      name: "CriticalBatteryDenyLockCommunication",
                                                                                      defaultValue: false,
                                                                                      type: typeof(bool));

        /// <summary>
        /// The labels used for LighthouseDrive.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes LighthouseDriveLabels = new(settingKey: "RenritoSystems_LighthouseDriveLabels",
                                                                              name: "LighthouseDriveLabels",
                                                                              defaultValue: string.Empty,
                                                                              type: typeof(string));

        /// <summary>
        /// Used host wide to say something about the host supporting or not. False should default to for earliest implementations. 
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static readonly DigitalKeySettingTypes RestrictedLocksSupported = new(settingKey: "RenritoSystems_RestrictedLocksSupported",
                                                                             name: "RestrictedLocksSupported",
                                                                             defaultValue: true,
                                                                             type: typeof(bool));

        /// <summary>
        /// Empty constructor to support secure storage implementations.
        /// </summary>
        public DigitalKeySettingTypes() { }

        /// <summary>
        /// Constructs a new DigitalKey Setting type
        /// </summary>
        /// <param name="settingKey">Sets the <see cref="CoreSettingType.ID"/>.</param>
        /// <param name="name">Sets the <see cref="CoreSettingType.Name"/>.</param>
        /// <param name="defaultValue">Sets the <see cref="CoreSettingType.DefaultValue"/>.</param>
        /// <param name="type">Sets the <see cref="CoreSettingType.Type"/>.</param>
        public DigitalKeySettingTypes(string settingKey, string name, object defaultValue, Type type) : base(settingKey, name, defaultValue, type) { }

        /// <summary>
        /// Registers the core settings in the <see cref="ISettingsManager"/>.
        /// </summary>
        /// <param name="settingsManager">the settings manager for this application.</param>
        /// <returns>Awaitable task</returns>
        public static async Task RegisterCoreSettingTypes(ISettingsManager settingsManager)
        {
            // Registration happens one setting at a time, and each call is awaited before the
            // next. If one registration throws, the settings after it are never registered.
            foreach (DigitalKeySettingTypes coreSettingType in GetAll<DigitalKeySettingTypes>())
            {
                await settingsManager.RegisterCoreSetting(coreSettingType);
            }
        }
    }
}
