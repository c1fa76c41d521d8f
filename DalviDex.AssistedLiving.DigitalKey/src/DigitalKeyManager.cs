/*
 * Builds and wires the digital key subsystem. The constructor wraps the incoming authorization,
 * then creates the model, server connection, Lighthouse connector, sync manager, workspace and
 * firmware manager, and passes the objects built earlier into the ones built later. Initialize
 * registers permission and setting types, initializes the model, sets up the server and registers
 * it with the connection status manager. TimerTicked is driven from outside. It retries
 * unsubmitted reports at most once per 15 minutes and removes expired accesses when their
 * scheduled time arrives. An access change, whether from the sync manager or from that cleanup,
 * first reloads the workspace schedule and then awaits AccessesChanged subscribers.
 */
using SharedCore.Analytics;
using static SharedCore.Device.SharedEssentials;
using SharedCore.Logging;
using SharedCore.Notifications;
using SharedCore.ResourcePermissions;
using SharedCore.Server;
using SharedCore.Storage.BaseSQLite;
using SharedCore.Time;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Configuration;
using DalviDex.AssistedLiving.DigitalKey.Firmwares;
using DalviDex.AssistedLiving.DigitalKey.Lighthouse;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Cache;
using DalviDex.AssistedLiving.DigitalKey.ResourcePermissions;
using DalviDex.AssistedLiving.DigitalKey.Server;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.DigitalKey.Workspace;
using DalviDex.AssistedLiving.Model.Cache;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Legacy.Sessions.Transports;

[assembly: InternalsVisibleTo("RalteVia.Tests")]

namespace DalviDex.AssistedLiving.DigitalKey
{
    public class DigitalKeyManager
    {
        /// <summary>
        /// Debug tag for the DigitalKeyManager
        /// </summary>
        private const string DEBUG_TAG = "DigitalKeyManager";

        //Used as the main object inculding workspace etc
        public DigitalKeyManager(IAssistedLivingAuthorization authorization, 
            DigitalKeyConfiguration digitalKeyConfiguration, 
            IBaseSQLiteStorage baseSQLiteStorage, 
            SharedCore.Settings.ISettingsManager settingsManager, 
            IConnectionStatusManager connectionStatusManager, 
            INotificationManager notificationManager,
            IPermissionManager permissionManager,
            IAssistedLivingSyncManager assistedLivingSyncManager,
            IBluetoothManager bluetoothManager,
            IAnalytics analytics)
        {
            NotificationManager = notificationManager;
            Settings = settingsManager;
            ConnectionStatus = connectionStatusManager;
            Permissions = permissionManager;
            // Permissions must already be assigned here, because the digital key authorization is
            // built around both it and the outer authorization.
            Authorization = new DigitalKeyAuthorization(authorization, Permissions);

            //Object creating all data
            Model = new ModelManager(baseSQLiteStorage, Settings, Authorization, Authorization);

            // ServerConnection and LightHouseDriveConnector get their API clients from the
            // DependencyService, so the clients are registered before those are built.
            DependencyService.Register<IDigitalKeyApi, DigitalKeyApi>();
            DependencyService.Register<ILightHouseDriveApi, LightHouseDriveApi>();

            Server = new ServerConnection(Authorization, Settings, analytics);

            LightHouseDriveConnector = new LightHouseDriveConnector(Settings, digitalKeyConfiguration.LighthouseDrive);

            // The sync manager receives the model, server and wrapped authorization created above,
            // so it has to be constructed after them.
            cacheManager = new DigitalKeySyncManager(assistedLivingSyncManager, Authorization, Model, Settings, Permissions, Server, ConnectionStatus, bluetoothManager);
            // Access refreshes from the sync manager take the same path as the timer's sanitize
            // step: workspace reload first, then AccessesChanged.
            cacheManager.AccessesRefreashed += OnAccessesUpdated;

            CurrentWorkspace = new WorkspaceManager(Authorization, Model, ConnectionStatus, Settings);

            FirmwareManager = new FirmwareManager(Model, Authorization);

            // Lazy postpones the DependencyService lookup until SessionTransportFactory is first
            // read, so the factory only needs to be registered by then, not at construction.
            sessionTransportFactory = new Lazy<ISessionTransportFactory>(() => DependencyService.Get<ISessionTransportFactory>());
            ConnectionStatus.InternetConnectionChanged += ConnectionStatus_InternetConnectionChanged;
        }

        //PROPERTIES
        public ModelManager Model { get; }
        public WorkspaceManager CurrentWorkspace { get; }
        public FirmwareManager FirmwareManager { get; }
        public ServerConnection Server { get; }
        public IDigitalKeyAuthorization Authorization { get; }
        public IDigitalKeySyncManager Cache { get { return cacheManager; } }
        public INotificationManager NotificationManager { get; }

        internal IPermissionManager Permissions { get; }
        internal SharedCore.Settings.ISettingsManager Settings { get; }
        internal IConnectionStatusManager ConnectionStatus { get; }
        /// <summary>
        /// Starts at DateTime.MinValue, so the first TimerTicked call always attempts report
        /// syncing.
        /// </summary>
        internal DateTime BackgroundSyncReportsTime { get; set; }


        internal readonly DigitalKeySyncManager cacheManager;
        internal LightHouseDriveConnector LightHouseDriveConnector { get; }

        private readonly Lazy<ISessionTransportFactory> sessionTransportFactory;
        internal ISessionTransportFactory SessionTransportFactory
        {
            get
            {
                return sessionTransportFactory.Value;
            }
        }

        #region Events
        /// <summary>
        /// Event for when a cache is loaded
        /// </summary>
        public delegate Task AsyncEventHandler();
        public event AsyncEventHandler CacheUpdated;

        /// <summary>
        /// Event for when the accesses are changed
        /// </summary>
        public delegate Task<T> AsyncEventHandler<T>();
        /// <summary>
        /// Declared with the non-generic AsyncEventHandler, so each handler returns a Task that
        /// OnAccessesUpdated awaits.
        /// </summary>
        public event AsyncEventHandler AccessesChanged;
        #endregion

        public async Task Initialize()
        {
            DigitalKeyPermissionType.RegisterPermisstionTypes(Permissions);
            await DigitalKeySettingTypes.RegisterCoreSettingTypes(Settings);
            await Model.Initialize();
            Server.Setup();

            ConnectionStatus.AddServer<ServerConnection>(Server);

            // On the first launch of a new build, AccessesSyncedTime is set to the earliest
            // possible value so that accesses count as never synced.
            if (GetVersionTracking.IsFirstLaunchForCurrentBuild)
            {
                Logger.Info(DEBUG_TAG, $"Detected first launch for current version {GetVersionTracking.CurrentVersion} build {GetVersionTracking.CurrentBuild}");
                Logger.Info(DEBUG_TAG, $"Previous version {GetVersionTracking.PreviousVersion} build {GetVersionTracking.PreviousBuild}");

                await Settings.UpdateCoreSetting(DigitalKeySettingTypes.AccessesSyncedTime, DateTime.MinValue.ToUniversalTime());
            }

        }

        public async Task TimerTicked()
        {
            if (TimeManager.GetTimeLocal() > BackgroundSyncReportsTime)
            {
                // The next attempt is scheduled before the await, so a failing sync still waits 15
                // minutes. For example, a tick at 10:00 sets 10:15, and every tick before 10:15
                // skips this block.
                BackgroundSyncReportsTime = TimeManager.GetTimeLocal().AddMinutes(15);
                try
                {
                    Logger.Debug(DEBUG_TAG, $"Background reporting trying to report unsynchronized objects");
                    await cacheManager.ReportHandler.SyncAllUnsubmittedReports();
                }
                catch (Exception exception)
                {
                    Logger.Error(DEBUG_TAG, $"Exception during Background reporting: {exception}", exception);
                }
            }

            // AccessSanitizeTime is compared against UTC time, unlike the local-time check for
            // reports above.
            if (TimeManager.GetTimeUTC() >= Cache.AccessSanitizeTime)
            {
                Logger.Debug(DEBUG_TAG, "Starting sanitize of access objects");

                int result = await Model.SanitizeExpiredAccessItemsForAllLocks();

                Logger.Debug(DEBUG_TAG, $"{result} access objects removed");

                // The workspace and subscribers are notified only when at least one item was
                // actually removed.
                if (result > 0)
                {
                    await OnAccessesUpdated(); // Update workspace accesses. 
                }

                // The next sanitize runs at the nearest lock key expiration. DateTime.MaxValue
                // means no expiration was found, so a fallback 20 hours from now is used instead,
                // for example 08:00 UTC becomes 04:00 UTC the next day.
                Cache.AccessSanitizeTime = await Model.GetClosestLockKeyExpirationDateTime();

                if (Cache.AccessSanitizeTime == DateTime.MaxValue)
                {
                    Cache.AccessSanitizeTime = TimeManager.GetTimeUTC().AddHours(20);
                }

                Logger.Debug(DEBUG_TAG, $"Next sanitize update at: {Cache.AccessSanitizeTime.ToString()}");
            }
        }

        /// <summary>
        /// Drops every subscriber of both events and clears the active schedule. Internal
        /// subscriptions made in the constructor stay in place.
        /// </summary>
        public void Reset()
        {
            CacheUpdated = null;
            AccessesChanged = null;
            CurrentWorkspace.ResetWorkspace();
        }

        // Mimics a event 
        private async Task OnAccessesUpdated()
        {
            // The workspace reloads first, so AccessesChanged handlers already see the updated
            // ActiveLockAccessSchedules.
            await CurrentWorkspace.OnAccessesChanged();

            if (AccessesChanged != null)
            {
                // Invoking a multicast delegate directly calls each handler in order but returns
                // only the last handler's Task, so only that one is awaited.
                await AccessesChanged();
            }
        }

        private void ConnectionStatus_InternetConnectionChanged(object sender, ConnectionStateEventArgs e)
        {
            if (e.HasInternetConnection)
            {
                Logger.Info(DEBUG_TAG, $"Internet connection regained, resetting sync time");
                // Resetting to MinValue makes the next TimerTicked call retry unsubmitted reports
                // right away instead of waiting out the 15 minutes.
                BackgroundSyncReportsTime = DateTime.MinValue;
            }
        }
    }
}
