/*
 * Brings the app core from a cold start to ready-for-login. It migrates settings and storage
 * first, then creates each manager on the shared Core object only if it is not already set, and
 * initializes each one. The order matters because later managers take earlier managers'
 * Authorization, Cache, NotificationManager or Bluetooth manager in their constructors. After
 * setting the log level, the request throws if the core is not registered; otherwise it starts the
 * core timer and marks init complete. When the stored app or OS version differs from the current
 * one, it saves the new values and sends an app version report.
 */
using System.Threading.Tasks;
using System.Diagnostics;
using Xamarin.Forms;
using SharedCore;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Time;
using SharedResources.Resources;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.Communication;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.Helpers;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.PersonalAssistance;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Interfaces;
using TellaRen.Response;
using TellaRen.Settings;
using TellaRen.Storage;

namespace TellaRen.Request
{
    public class InitRequest : AbstractInitRequest<InitResponse, RenritoPhoneCoreApi>
    {
        /// <summary>
        /// Tag passed as the source of every log entry written by this request.
        /// </summary>
        const string DEBUG_TAG = nameof(InitRequest);
        
        public bool CoreOnlyMode { get; set; }
        
        /// <summary>
        /// Copied into Core.IsIntegratedMode at the start of ProcessRequest, so it must be set
        /// before the request is processed.
        /// </summary>
        public bool IsIntegration { get; set; }

        /// <summary>
        /// Nothing is checked before processing; the returned task is already complete.
        /// </summary>
        protected override Task VerifyPreconditions()
        {
            return Task.CompletedTask;
        }

        protected override async Task<InitResponse> ProcessRequest()
        {
            // The base init runs before any Core state is changed here.
            await base.ProcessRequest();
            Core.IsIntegratedMode = IsIntegration;
            Core.ScreenLockActive = false;
            UpdateStatus(SharedResource.TextPreparingAppForLogin);
            // Times the whole init; the elapsed milliseconds are logged just before the response
            // is returned.
            Stopwatch stopwatch = Stopwatch.StartNew();
            Logger.Info(DEBUG_TAG, "Init started");
            
            // Unlike the managers below, a new features manager is assigned on every init rather
            // than reused. CoreInfo later receives this instance.
            Core.SupportedFeaturesManager = new DalviDexSupportedFeaturesManager();

            Logger.Debug(DEBUG_TAG, "Loading settings.");
            // Setting types are registered and the core token is migrated only when the settings
            // manager is initialized. Otherwise only a warning is logged and init continues with
            // the same settings object.
            if (Core.Settings.IsInitialized)
            {
                Logger.Debug(DEBUG_TAG, "Successfully Initialize settings manager.");

                await CoreSettingTypes.RegisterCoreSettingTypes(Core.Settings);

                await SettingsHelpers.MigrateCoreTokenToSecureStorage(Core.Settings,
                    SharedEssentials.GetSecureStorage);
            }
            else
            {
                Logger.Warn(DEBUG_TAG, "Settings Manager was not initialized.");
            }

            // Purely informational: logs the current and previous version and build on the first
            // launch of a build.
            if (SharedEssentials.GetVersionTracking.IsFirstLaunchForCurrentBuild)
            {
                Logger.Info(DEBUG_TAG,
                    $"Detected first launch for current version {SharedEssentials.GetVersionTracking.CurrentVersion} build {SharedEssentials.GetVersionTracking.CurrentBuild}");
                Logger.Info(DEBUG_TAG,
                    $"Previous version {SharedEssentials.GetVersionTracking.PreviousVersion} build {SharedEssentials.GetVersionTracking.PreviousBuild}");
            } 

            // this should be done before loading any storage!
            if (SecureDatabaseToEncryptedDatabaseMigration.IsMigrationNeeded())
            {
                await SecureDatabaseToEncryptedDatabaseMigration.DoMigration(Core.Settings, Core.BaseStorage);
            }

            Logger.Debug(DEBUG_TAG, "Loading permissions.");
            // Each manager follows the same pattern: an instance already on Core is kept, and only
            // a null one is created. Either way, its Initialize or Init is awaited before the next
            // manager is built.
            if(Core.Permissions == null)
            {
                Core.Permissions = new PermissionManager(Core.BaseStorage);
            }

            await Core.Permissions.Initialize();

           
            // Must be created and initialized before the digital key, communication, time and
            // attendance, and personal assistance managers, which take its Authorization, Cache or
            // NotificationManager.
            if (Core.AssistedLivingManager == null)
            {
                Core.AssistedLivingManager = new AssistedLivingManager(Core.BaseStorage, Core.Settings,
                    Core.ConnectionStatus, Core.Analytics, Core.NativeImplementations, Core.Permissions);
            }
            
            await Core.AssistedLivingManager.Initialize();
           
            if(Core.BluetoothManager == null)
            {
                // Resolved from the Xamarin.Forms DependencyService, which supplies the
                // platform-registered implementation.
                Core.BluetoothManager = DependencyService.Get<IBluetoothManager>();
            }
                
            await Core.BluetoothManager.Init();
           
            if (Core.DigitalKeyManager == null)
            {
                // Depends on the Bluetooth manager initialized just above and on the assisted
                // living manager's notification manager and cache.
                Core.DigitalKeyManager =
                    new DigitalKeyManager(Core.AssistedLivingManager.Authorization, Core.Configuration.DigitalKey,
                        Core.BaseStorage, Core.Settings,
                        Core.ConnectionStatus, Core.AssistedLivingManager.NotificationManager, Core.Permissions,
                        Core.AssistedLivingManager.Cache,
                        Core.BluetoothManager,
                        Core.Analytics);
            }

            await Core.DigitalKeyManager.Initialize();
            
            if (Core.CommunicationManager == null)
            {
                Core.CommunicationManager = new CommunicationManager(Core.BaseStorage, Core.Permissions,
                    Core.ConnectionStatus, Core.Settings, Core.AssistedLivingManager.Authorization,
                    Core.AssistedLivingManager.Cache);
            }


            await Core.CommunicationManager.Init();

            if (Core.TimeAndAttendance == null)
            {
                Core.TimeAndAttendance = new TimeAndAttendanceManager(Core.AssistedLivingManager.Authorization, Core.BaseStorage, Core.Permissions,
                    Core.ConnectionStatus, Core.Settings, Core.AssistedLivingManager.NotificationManager, Core.Analytics, Core.AssistedLivingManager.Cache);
            }

            await Core.TimeAndAttendance.Initialize();

            if(Core.PersonalAssistanceManager == null)
            {
                // Takes TimeAndAttendance.Cache, so it must come after that manager is
                // initialized.
                Core.PersonalAssistanceManager = new PersonalAssistanceManager(Core.TimeAndAttendance.Cache, Core.AssistedLivingManager.Authorization, Core.BaseStorage,
                    Core.Settings, Core.ConnectionStatus, Core.Permissions);
            }

            await Core.PersonalAssistanceManager.Initialize();

            if(Core.CoreInfo == null)
            {
                // Constructed but not initialized here. It holds references to the version,
                // server, connectivity, NFC, feature and Bluetooth objects already on Core.
                Core.CoreInfo = new CoreInformation(Core.AppVersion, Core.AssistedLivingManager.Authorization, Core.Settings, Core.AssistedLivingManager.Server, Core.NativeImplementations, Core.ConnectionStatus, Core.NfcManager, Core.SupportedFeaturesManager, Core.BluetoothManager);
            }

            // With special features enabled the log level is forced to Debug. Otherwise the level
            // stored in the LogLevel core setting is applied.
            if (Core.SpecialFeatures.SpecialFeaturesEnabled)
            {
                await Logger.SetLogLevel("Debug", Core.Settings);
            }
            else
            {
                await Logger.SetLogLevel(Core.Settings.GetCoreSetting<string>(SharedSettingTypes.LogLevel), Core.Settings);
            }
            
            // Checked only after every manager is initialized. An unregistered core throws here,
            // so the timer is not started and InitCompleted stays unset.
            if(!SettingsHelpers.IsCoreRegistered(Core.Settings))
            {
                throw new SharedCoreException(SharedCoreErrorCode.DockerCoreNotActivated);
            }

            LogDeviceInfo();
            TrackBatteryInfo();
            Core.StartTimer();
            Core.InitCompleted = true;

            // The stored values are compared with the running ones. For example, a stored "1.2"
            // against a current "1.3", or a changed OS release, triggers the update. Both settings
            // are rewritten and one report is sent even if only one value changed.
            string appVersion = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.AppVersion);
            string currentOperatingSystemVersion = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.OperatingSystemVersion);
            string newOperatingSystemVersion = Core.NativeImplementations.GetOperatingSystem().ReleaseVer;
            
            if(appVersion != Core.AppVersion || currentOperatingSystemVersion != newOperatingSystemVersion)
            {
                Logger.Info(DEBUG_TAG, $"Updating setting AppVersion from {appVersion} to {Core.AppVersion}");
                await Core.Settings.UpdateCoreSetting(SharedSettingTypes.AppVersion, Core.AppVersion);
                
                Logger.Info(DEBUG_TAG,
                    $"Updating setting OperatingSystemVersion ({Xamarin.Forms.Device.RuntimePlatform}) from {currentOperatingSystemVersion} to {newOperatingSystemVersion}");
                await Core.Settings.UpdateCoreSetting(SharedSettingTypes.OperatingSystemVersion,
                    newOperatingSystemVersion);
                
                // DeviceId comes from settings, and the timestamp is taken in UTC from
                // TimeManager.
                AppVersionReport report = new AppVersionReport
                {
                    DeviceId = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceId),
                    Version = Core.AppVersion,
                    UpdatedAt = TimeManager.GetTimeUTC(),
                    OperatingSystemName = Xamarin.Forms.Device.RuntimePlatform,
                    OperatingSystemVersion = newOperatingSystemVersion,
                    AppType = AppTypeHelper.GetAppType()
                };
                // The report request carries the stored CoreToken and runs against this same Core.
                CreateReportRequest request = new CreateReportRequest(report)
                {
                    Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken),
                };
                request.SetExecutingCore(Core);
                // Process is called without await, so init goes on to report readiness without
                // waiting on this call.
                request.Process();
            }

            UpdateStatus(SharedResource.TextAppIsReadyForLogin);

            Logger.Info(DEBUG_TAG, "Init finished, took " + stopwatch.ElapsedMilliseconds + " ms to execute");
            // The response carries no data; completing without an exception is what signals a
            // successful init.
            return new InitResponse();
        }
    }
}
