/*
 * Builds the app's services from the injected storage, settings, connectivity, analytics, device
 * and permission services, and exposes them as properties. Creation order follows dependencies:
 * authorization wraps permissions, the model takes authorization, the server needs its API
 * registered first, and the sync manager takes all of them. Initialize must be awaited after
 * construction: it registers permission and setting types before the model and cache start, then
 * sets up the server and adds it to connection checks. TimerTicked, called from outside, reads and
 * moves the two background times, and a regained connection moves the report time back so the next
 * tick retries.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Model.EventManager;
using SharedCore.Notifications;
using SharedCore.ResourcePermissions;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Storage;
using SharedCore.Storage.BaseSQLite;
using SharedCore.Logging;
using SharedCore.Device;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Cache;
using DalviDex.AssistedLiving.Notifications;
using DalviDex.AssistedLiving.ResourcePermissions;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.Workspace;
using SharedCore.Time;

namespace DalviDex.AssistedLiving
{
	public class AssistedLivingManager
    {
        const string DEBUG_TAG = "AssistedLivingManager";

        /// <summary>
        /// Kept as the concrete type because TimerTicked needs its ReportHandler; Cache exposes the
        /// same object through the interface.
        /// </summary>
        internal readonly AssistedLivingSyncManager cacheManager;

        public AssistedLivingManager(IBaseSQLiteStorage baseSQLiteStorage, ISettingsManager settingsManager, IConnectionStatusManager connectionStatusManager, IAnalytics analytics, INativeImplementations nativeImplementations, IPermissionManager permissionManager)
        {
            Settings = settingsManager;
            ConnectionStatus = connectionStatusManager;
            Permissions = permissionManager;

            // Create authorization
            Authorization = new AssistedLivingAuthorization(Permissions);

            // Create model
            Model = new ModelManager(baseSQLiteStorage, Settings, Authorization);

            // Create server; its connection takes the API registered here from the DependencyService
            Xamarin.Forms.DependencyService.Register<IAssistedLivingApi, AssistedLivingApi>();
            Server = new ServerConnection(Authorization, Settings);

            // Create notifications
            NotificationManager = new NotificationManager(settingsManager, Server);

            // Created after Server because it takes the server and every other service built
            // above.
            cacheManager = new AssistedLivingSyncManager(Authorization, Model, Settings, Permissions, Server, ConnectionStatus, analytics, nativeImplementations);

						// Create workspace
						CurrentWorkspace = new WorkspaceManager(Model);

            // The handler only moves BackgroundSyncReportsTime back, so reports are sent on the
            // next TimerTicked call rather than right away.
            connectionStatusManager.InternetConnectionChanged += ConnectionStatus_InternetConnectionChanged;
        }

        /// <summary>
        /// Model with database and data.
        /// </summary>
        public ModelManager Model { get; }

        public WorkspaceManager CurrentWorkspace { get; }

        /// <summary>
        /// Server that communicates with main server.
        /// </summary>
        public ServerConnection Server { get; }

        /// <summary>
        /// Authorization for RenritoServer.
        /// </summary>
        public IAssistedLivingAuthorization Authorization { get; }

        /// <summary>
        /// Cached data.
        /// </summary>
        public IAssistedLivingSyncManager Cache { get { return cacheManager; } }

        /// <summary>
        /// Queued notifications.
        /// </summary>
        public INotificationManager NotificationManager { get; }

        /// <summary>
        /// Device permissions for resources.
        /// </summary>
        public IPermissionManager Permissions { get; }

        /// <summary>
        /// Device settings.
        /// </summary>
        public ISettingsManager Settings { get; }

        /// <summary>
        /// Connection manager.
        /// </summary>
        internal IConnectionStatusManager ConnectionStatus { get; }

		/// <summary>
		/// Earliest local time for the Android background sync; set from settings in Initialize,
		/// then moved 15 minutes or 24 hours ahead by TimerTicked.
		/// </summary>
		internal DateTime BackgroundUpdateTime { get; set; }
        /// <summary>
        /// Earliest local time for retrying unsubmitted reports; moved to DateTime.MinValue when
        /// the connection returns.
        /// </summary>
        internal DateTime BackgroundSyncReportsTime {get;set;}

        /// <summary>
        /// Registration of permission and setting types comes first so that model and cache
        /// initialization can use them.
        /// </summary>
        public async Task Initialize()
        {
            // Register device permissions used in application
            AssistedLivingPermissionType.RegisterPermisstionTypes(Permissions);

            // Register settings
            await AssistedLivingSettingTypes.RegisterCoreSettingTypes(Settings);

            // Init model
            await Model.Initialize();

            // Init cache
            await Cache.Initialize();

            // Init server
            Server.Setup();

            // Add server to connection list so automatic check can be done
            ConnectionStatus.AddServer<ServerConnection>(Server);

            // Starting at the current time means the first tick after this moment passes the
            // strict greater-than check and submits reports.
            BackgroundSyncReportsTime = TimeManager.GetTimeLocal();
						BackgroundUpdateTime = SettingsHelpers.GetNextCacheUpdateTime(Settings);
            Logger.Debug("InitCoreValues", "Next Background update at: " + this.BackgroundUpdateTime, "Initialize");

            // Check if we have a new version of the app
            if (SharedEssentials.GetVersionTracking.IsFirstLaunchForCurrentBuild)
            {
                Logger.Info(DEBUG_TAG, $"Detected first launch for current version {SharedEssentials.GetVersionTracking.CurrentVersion} build {SharedEssentials.GetVersionTracking.CurrentBuild}");
                Logger.Info(DEBUG_TAG, $"Previous version {SharedEssentials.GetVersionTracking.PreviousVersion} build {SharedEssentials.GetVersionTracking.PreviousBuild}");

                // We should remove previous syncTime, so all types are updated on next sync
                // since data received could be changed
                await Settings.UpdateCoreSetting(AssistedLivingSettingTypes.DataSyncedTime, DateTime.MinValue.ToUniversalTime());
            }
        }

        /// <summary>
        /// Runs two independent checks on each call; the report retry does not stop the background
        /// sync check.
        /// </summary>
        public async Task TimerTicked()
        {
            if (TimeManager.GetTimeLocal() > BackgroundSyncReportsTime)
            {
                // Moved forward before the await, so a slow or failing sync still waits: a tick at
                // 10:00 sets 10:15, and ticks until then skip this block.
                this.BackgroundSyncReportsTime = TimeManager.GetTimeLocal().AddMinutes(15); //prevents hitting the timer repeatedly
                try
                {
                    Logger.Debug("RenritoPhoneSharedCore.Timer", "Background reporting trying to report unsynchronized objects");
                    // Exceptions are logged and not rethrown, so the background sync check below
                    // still runs.
                    await this.cacheManager.ReportHandler.SyncAllUnsubmittedReports();
                }
                catch (Exception ex)
                {
                    Logger.Error("RenritoPhoneSharedCore.Timer", $"Exception during Background reporting: {ex}", ex);
                }
            }

            // On other platforms this block never runs, so BackgroundUpdateTime keeps the value
            // set in Initialize.
            if (TimeManager.GetTimeLocal() > this.BackgroundUpdateTime && Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android) //android update
            {
                Logger.Debug("RenritoPhoneSharedCore.Timer", $"Background update time has passed, doing background sync. Now: {TimeManager.GetTimeLocal()} > {this.BackgroundUpdateTime}");

                // A full sync only runs while no user is authorized; otherwise it is retried every
                // 15 minutes.
                if (this.Authorization.IsAuthorized)
                {
                    Logger.Debug("RenritoPhoneSharedCore.Timer", $"UserId {this.Authorization.CurrentUserId} is currently logged in, delaying backgroundupdate 15min.");
                    this.BackgroundUpdateTime = TimeManager.GetTimeLocal().AddMinutes(15);
                }
                else
                {
                    // This call is not caught here; an exception reaches the caller and leaves
                    // BackgroundUpdateTime unchanged, so the next tick tries again.
                    await Cache.DoBackgroundSync();
                    this.BackgroundUpdateTime = TimeManager.GetTimeLocal().AddHours(24);
                }

                Logger.Debug("RenritoPhoneSharedCore.Timer", "Next Background update at: " + this.BackgroundUpdateTime);
            }
        }

        /// <summary>
        /// Only the workspace is reset; model, cache and settings are left as they are.
        /// </summary>
        public void Reset()
        {
						CurrentWorkspace.ResetWorkspace();
        }

        private void ConnectionStatus_InternetConnectionChanged(object sender, ConnectionStateEventArgs e)
        {
            // When connection is regained, also do a sync
            if (e.HasInternetConnection)
            {
                Logger.Info(DEBUG_TAG, "Internet connection regained, resetting sync time");
                // set last sync to 0
                BackgroundSyncReportsTime = DateTime.MinValue;
            }
        }

        public delegate Task AsyncEventHandler();
        public delegate Task<T> AsyncEventHandler<T>();
    }
}
