using System;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.ApplicationConfiguration;
using SharedCore.Device;
using SharedCore.Logging;
using SharedCore.NFC;
using SharedCore.Request;
using SharedCore.Response;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Storage.BaseSQLite;
using Xamarin.Forms;

namespace SharedCore
{
    /// <summary>
    /// The base of the app's core: it owns the database, the settings, the connection status, NFC
    /// and the periodic timer, and runs the app's requests on itself.
    /// </summary>
    public abstract class Core : ISharedCore
    {
        private const string DEBUG_TAG = "SharedCore";

        /// <summary>
        /// How often the timer ticks: often enough for the work that the modules schedule five seconds ahead.
        /// </summary>
        public static readonly TimeSpan TimerInterval = TimeSpan.FromSeconds(5);

        private readonly object timerLock = new object();
        private Timer timer;
        private int timerPauseRequests;
        private int timerTicking;
        private int foregroundRequests;

        public event CoreStatusUpdateHandler CoreStatusUpdate;

        /// <summary>
        /// Builds the core on the database contents.db3 in the app's data folder. With
        /// registerDependencies the device services are registered with the DependencyService.
        /// </summary>
        protected Core(IAnalytics analytics, IConfigurationManager<BaseConfiguration> configurationManager, string appVersion, bool registerDependencies)
        {
            Analytics = analytics;
            AppVersion = appVersion;
            Configuration = configurationManager?.Configuration;

            if (registerDependencies)
            {
                SharedEssentials.RegisterEssentials();
            }

            BaseSQLiteStorage storage = new BaseSQLiteStorage();
            BaseStorage = storage;
            Settings = new SettingsManager(storage);
            ConnectionStatus = new ConnectionStatusManager();
            NativeImplementations = DependencyService.Get<INativeImplementations>();
            SpecialFeatures = DependencyService.Get<ISpecialFeatures>() ?? new SpecialFeatures();
            NfcManager = new NfcManager();
            Coreblockers = new CoreBlockers();

            Logger.Info(DEBUG_TAG, $"Core {appVersion} created on {storage.DatabasePath}");
        }

        public string AppVersion { get; }
        public BaseConfiguration Configuration { get; }
        public ISettingsManager Settings { get; }
        public IAnalytics Analytics { get; }
        public IConnectionStatusManager ConnectionStatus { get; }
        public IBaseSQLiteStorage BaseStorage { get; }
        public INativeImplementations NativeImplementations { get; }
        public NfcManager NfcManager { get; }
        public ISpecialFeatures SpecialFeatures { get; }
        public CoreBlockers Coreblockers { get; }

        public bool InitCompleted { get; set; }

        /// <summary>
        /// True while a timer tick is being handled.
        /// </summary>
        public bool TimerIsCurrentlyTicking => Volatile.Read(ref timerTicking) == 1;

        /// <summary>
        /// True while a request from the app (not a background task) runs.
        /// </summary>
        public bool IsProcessingForegroundRequest => Volatile.Read(ref foregroundRequests) > 0;

        /// <summary>
        /// True while the app is in the background; the timer does not tick then.
        /// </summary>
        public bool IsInSleep { get; set; }

        public DateTime EnteredSleepAt { get; set; }

        /// <summary>
        /// True when this device is registered with the care service.
        /// </summary>
        public abstract bool IsCoreRegistered();

        /// <summary>
        /// Puts the app's state back to how it is before a login.
        /// </summary>
        public virtual void ResetCore()
        {
        }

        public void SetStatus(object request, CoreStatusUpdateEventArgs status)
        {
            Logger.Debug(DEBUG_TAG, $"Status from {request?.GetType().Name}: {status.Message} ({status.Progress})");
            CoreStatusUpdate?.Invoke(status.Message, status.CancelSupported, status.Progress, status.CancelText);
        }

        #region Timer
        /// <summary>
        /// Starts (or restarts) the periodic timer; the first tick comes one interval from now.
        /// </summary>
        public virtual void StartTimer()
        {
            lock (timerLock)
            {
                timer?.Dispose();
                timer = new Timer(state => OnTimer(), null, TimerInterval, TimerInterval);
            }
            Logger.Info(DEBUG_TAG, $"Timer started, ticking every {TimerInterval.TotalSeconds} s");
        }

        /// <summary>
        /// Ticks are skipped until as many RequestTimerResume as RequestTimerPause calls came.
        /// </summary>
        public void RequestTimerPause()
        {
            int pauses = Interlocked.Increment(ref timerPauseRequests);
            Logger.Debug(DEBUG_TAG, $"Timer pause requested ({pauses})");
        }

        public void RequestTimerResume()
        {
            int pauses = Interlocked.Decrement(ref timerPauseRequests);
            if (pauses < 0)
            {
                Interlocked.Exchange(ref timerPauseRequests, 0);
                pauses = 0;
            }
            Logger.Debug(DEBUG_TAG, $"Timer resume requested ({pauses})");
        }

        private async void OnTimer()
        {
            if (Volatile.Read(ref timerPauseRequests) > 0 || IsInSleep || Coreblockers.IsBlocked)
            {
                return;
            }

            // One tick at a time: a tick that comes while the previous one still runs is skipped.
            if (Interlocked.CompareExchange(ref timerTicking, 1, 0) != 0)
            {
                return;
            }

            try
            {
                await TimerTicked(null);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Timer tick failed: {e}", e);
            }
            finally
            {
                Interlocked.Exchange(ref timerTicking, 0);
            }
        }

        /// <summary>
        /// The periodic work. The base checks the internet connection, so its listeners hear of
        /// changes.
        /// </summary>
        protected virtual Task TimerTicked(object args)
        {
            _ = ConnectionStatus.HasInternetConnection;
            return Task.CompletedTask;
        }
        #endregion

        #region Requests
        /// <summary>
        /// Hands the request this core and runs it (preconditions first, then its work).
        /// </summary>
        public async Task<TResp> ProcessRequest<TReq, TResp>(TReq request) where TReq : AbstractRequest<TResp> where TResp : AbstractResponse
        {
            if (request is ICoreRequest coreRequest)
            {
                coreRequest.SetExecutingCore(this);
            }

            Interlocked.Increment(ref foregroundRequests);
            try
            {
                Logger.Debug(DEBUG_TAG, $"Processing {request.GetType().Name}");
                return await request.Process();
            }
            finally
            {
                Interlocked.Decrement(ref foregroundRequests);
            }
        }

        public Task<TResp> ProcessRequest<TResp>(AbstractRequest<TResp> request) where TResp : AbstractResponse
        {
            return ProcessRequest<AbstractRequest<TResp>, TResp>(request);
        }

        /// <summary>
        /// Runs the request on the thread pool; the returned task ends with it.
        /// </summary>
        public Task ProcessRequestAsBackgroundTask<TReq, TResp>(TReq request) where TReq : AbstractRequest<TResp> where TResp : AbstractResponse
        {
            if (request is ICoreRequest coreRequest)
            {
                coreRequest.SetExecutingCore(this);
            }

            request.IsProcessingInBackground = true;
            return Task.Run(async () =>
            {
                try
                {
                    Logger.Debug(DEBUG_TAG, $"Processing {request.GetType().Name} in the background");
                    await request.Process();
                }
                finally
                {
                    request.IsProcessingInBackground = false;
                }
            });
        }

        public Task ProcessRequestAsBackgroundTask<TResp>(AbstractRequest<TResp> request) where TResp : AbstractResponse
        {
            return ProcessRequestAsBackgroundTask<AbstractRequest<TResp>, TResp>(request);
        }
        #endregion
    }
}
