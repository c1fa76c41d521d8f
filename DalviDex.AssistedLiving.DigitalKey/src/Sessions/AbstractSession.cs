using System;
using System.Diagnostics;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Analytics;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Settings;
using SharedResources.Resources;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.Bluetooth;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    /// <summary>
    /// Base class for all sessions
    /// </summary>
    abstract class AbstractSession : IDisposable
    {
        /// <summary>
        /// Event raised when session starts setting up
        /// </summary>
        public event Action OnSettingUp;

        /// <summary>
        /// Event raised when session has been set up
        /// </summary>
        public event Action<ConnectionResult> OnSetupComplete;

        /// <summary>
        /// Event raised when the session is being cleaned up
        /// </summary>
        public event Action OnCleaningUp;

        /// <summary>
        /// Event raised when the session is cancelled
        /// </summary>
        public event Action OnCancelled;

        /// <summary>
        /// Event raised when the session status is updated
        /// </summary>
        public event EventHandler<CoreStatusUpdateEventArgs> OnSessionStatusUpdate;

        /// <summary>
        /// Event raised when a lock report is created (lock/unlock)
        /// </summary>
        public event EventHandler<LockReportCreatedEventArgs> OnLockReportCreated;

        /// <summary>
        /// Event raised when an event is to be sent to App Center
        /// </summary>
        public event AsyncEventHandlerHelper.MultiAsyncEventHandler<Bluetooth.Transport.TrackAppCenterEventEventArgs> OnAppCenterTrackEvent;

        /// <summary>
        /// Is the session cancelled?
        /// </summary>
        internal bool IsCancelled { get; set; }

        /// <summary>
        /// Debug tag
        /// </summary>
        private readonly string DEBUG_TAG = nameof(AbstractSession);
        /// <summary>
        /// The current result of the session
        /// </summary>
        protected SessionResult Result { get; set; } = SessionResult.Unknown;

        /// <summary>
        /// The time before a setup attempt times out
        /// </summary>
        internal virtual TimeSpan SetupAttemptTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The number of setup attempts we'll make before giving up
        /// </summary>
        internal virtual int NbrOfSetupAttempts { get; set; } = 4;

        /// <summary>
        /// The settings manager
        /// </summary>
        protected readonly ISettingsManager settingsManager;

        /// <summary>
        /// The analytics manager
        /// </summary>
        protected readonly IAnalytics analyticsManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractSession"/> class.
        /// </summary>
        /// <param name="settings">The settings manager</param>
        /// <param name="analytics">The analytics manager</param>
        protected AbstractSession(ISettingsManager settings, IAnalytics analytics)
        {
            // The arguments are stored as given, with no null check.
            settingsManager = settings;
            analyticsManager = analytics;
        }

        /// <summary>
        /// This class declares no finalizer. SuppressFinalize matters only if a derived class adds
        /// one.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the session
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DigitalKeyException"></exception>
        public async Task Run()
        {
            Logger.Debug(DEBUG_TAG, $"Running!");

            // Start a stopwatch to track how long it takes to connect
            var connectionStopwatch = Stopwatch.StartNew();

            // Check if the session is cancelled before we even get started
            if (!IsCancelled)
            {
                // Track number of attempts
                int numberOfSetupAttemptsLeft = NbrOfSetupAttempts;
                // Have we setup the session?
                bool setupSuccessful = false;
                // The exception that caused us to fail setting up the session
                DigitalKeyException caughtException = null;

                // Call the setting up event
                OnSettingUp?.Invoke();

                // Set the initial setup status
                await SetSettingsUpStatus(false, numberOfSetupAttemptsLeft);

                // Setup the session
                while (numberOfSetupAttemptsLeft > 0 && !setupSuccessful && !IsCancelled)
                {
                    // The loop ends on success, on no attempts left, or on cancellation.
                    // Cancellation is seen only between attempts.
                    Logger.Info(DEBUG_TAG, "Setting up session!");

                    // Decrement the number of attempts
                    numberOfSetupAttemptsLeft--;

                    try
                    {
                        setupSuccessful = await Setup();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(DEBUG_TAG, $"Failed setting up session... {ex} ", ex);
                        // Only the exception from the most recent throwing attempt is kept. If
                        // every attempt returns false without throwing, this stays null and the
                        // final failure carries no inner exception.
                        caughtException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionFailed, "Session Setup failed: " + ex.Message, ex);
                    }

                    // If we didn't setup the session - we'll retry
                    if (!setupSuccessful)
                    {
                        // A retry status is shown only if another attempt will follow. After the
                        // last attempt, the failed status is set instead.
                        Logger.Info(DEBUG_TAG, $"Session NOT setup (yet) ... there are {numberOfSetupAttemptsLeft} attempts/retries left");

                        // If attempts left - notify the user about it
                        if (numberOfSetupAttemptsLeft > 0 && !IsCancelled)
                        {
                            // Set setup retry status to the user using retries left
                            await SetSettingsUpStatus(true, numberOfSetupAttemptsLeft);
                        }
                    }
                }

                // Only the setup phase is timed, including all retries and the retry status
                // updates.
                connectionStopwatch.Stop();

                // Check if we've failed setting up the session
                if (!setupSuccessful && !IsCancelled)
                {
                    // Order on failure is metrics, then the event, then the status, then cleanup,
                    // then the throw. The caller therefore only gets the exception after cleanup
                    // has finished. The attempts-left count is normally 0 here.
                    await AppCenterTrackBluetoothConnectionEvent("Failed", numberOfSetupAttemptsLeft, connectionStopwatch);

                    // Failed setting up session -- time to bail!
                    Logger.Warn(DEBUG_TAG, "Session setup failed -- abort!");

                    // Fire setup complete with failure
                    OnSetupComplete?.Invoke(ConnectionResult.Failed);

                    // Set setup failed status (to notify the user)
                    SetSetupFailedStatus();

                    // Perform graceful cleanup
                    await Cleanup(SessionCleanupBehaviour.Gracefully);

                    // Throw caught exception (for the "caller" knows the reason for the failure)
                    throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionFailed, caughtException);
                }
                else if (IsCancelled)
                {
                    // This branch is also taken when setup succeeded but the session was cancelled
                    // before this check. The caller then sees Canceled, not Successfull.
                    Logger.Info(DEBUG_TAG, "Session Setup Cancelled during setup");

                    // The cancelled path does not throw. Run carries on to the cancelled cleanup
                    // further down.
                    OnSetupComplete?.Invoke(ConnectionResult.Canceled);
                    await AppCenterTrackBluetoothConnectionEvent("Cancelled", numberOfSetupAttemptsLeft, connectionStopwatch);
                }
                else
                {
                    Logger.Info(DEBUG_TAG, "Session Setup Successfull!");

                    OnSetupComplete?.Invoke(ConnectionResult.Successfull);
                    await AppCenterTrackBluetoothConnectionEvent("Successfull", numberOfSetupAttemptsLeft, connectionStopwatch);
                }
            }
            else
            {
                // Nothing is raised, tracked or cleaned up when the session is cancelled before
                // setup starts.
                Logger.Info(DEBUG_TAG, "Cancelled before we even got started!");
                return;
            }

            // Carry on executing - if not cancelled
            if (!IsCancelled)
            {
                // Any exception caught during execution
                AbstractException caughtException = null;

                // Start executing the session
                try
                {
                    // IsCancelled is checked again after the setup events. A Cancel from an
                    // OnSetupComplete handler therefore skips Execute entirely.
                    Logger.Debug(DEBUG_TAG, "Kicking execution of session");
                    var executedResult = await Execute();
                    if (executedResult)
                    {
                        Result = SessionResult.Successful;
                    }
                    else
                    {
                        Result = SessionResult.Failed;
                    }
                }
                catch (BluetoothException bex)
                {
                    Logger.Error(DEBUG_TAG, "BluetoothException exception during execution of session. Message: " + bex.Message, bex);
                    caughtException = new DigitalKeyException(DigitalKeyErrorCode.Unknown, bex);
                }
                catch (TimeoutException tex)
                {
                    Logger.Error(DEBUG_TAG, "TimeoutException exception during execution of session. Message: " + tex.Message, tex);
                    caughtException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandTimeout, tex);
                }
                catch (DigitalKeyException ex)
                {
                    Logger.Error(DEBUG_TAG, $"DALVIDEX exception during execution of session. Code: {ex.ErrorCode} Minor: {ex.MinorErrorCode} Message: {ex}", ex);
                    caughtException = ex;
                }
                catch (SharedCoreException ex)
                {
                    Logger.Error(DEBUG_TAG, $"Shared core exception during execution of session. Code: {ex.ErrorCode} Minor: {ex.MinorErrorCode} Message: {ex}", ex);
                    // check if cancelled before we bubble up any exception
                    if (ex.GetEnumErrorCode() == SharedCoreErrorCode.Cancelled && IsCancelled)
                    {
                        Logger.Debug(DEBUG_TAG, "...ignored as we're cancelled AND got a 'cancelled' exception...");
                    }
                    else
                    {
                        caughtException = ex;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Unhandled Exception during execution of session. Ex: {ex}", ex);
                    caughtException = new DigitalKeyException(DigitalKeyErrorCode.Unknown, "Session execution failed: " + ex.Message, ex);
                }

                Logger.Debug(DEBUG_TAG, "Cleaning up session");
                // Cleanup runs whether Execute returned or threw, and always before any rethrow.
                // When Execute threw, Result is still Unknown, so no Finalizing status is shown.
                await Cleanup(SessionCleanupBehaviour.Gracefully);

                // If an exception was caught - throw it for the caller (so it knows what happened)
                if (caughtException != null)
                {
                    throw caughtException;
                }
            }
            else
            {
                // We've been cancelled - time to wrap things up asap (session "remains" when cancelled during setup phase)
                Logger.Debug(DEBUG_TAG, "Cancelled while setting up - time to clean up");
                // Result is still Unknown on this path, so Cleanup does not report Finalizing.
                await Cleanup(SessionCleanupBehaviour.Gracefully);
            }
        }

        /// <summary>
        /// Tells whether the session is cancellable (if we've passed the "point of no return" - we're not cancellable)
        /// </summary>
        /// <returns></returns>
        public virtual bool IsCancellable()
        {
            // By default a session is always cancellable. Override this to return false once the
            // session must run to completion.
            return true;
        }

        /// <summary>
        /// Cancels the session
        /// </summary>
        /// <returns></returns>
        public virtual bool Cancel()
        {
            Logger.Debug(DEBUG_TAG, "Cancel session requested");

            // Can we cancel?
            if (IsCancellable())
            {
                // We're cancelled (abort any future session actions and cleanup asap)
                IsCancelled = true;

                // Fire cancel event
                OnCancelled?.Invoke();

                // Yep we can (and have) cancelled
                return true;
            }

            Logger.Debug(DEBUG_TAG, "Cancel ignored -- we've passed the point of no return");

            // Can't cancel session as it's not cancellable -- we've passed the "point of no return"
            return false;
        }

        /// <summary>
        /// Update the session status (which happens when a session executes (unlocking, shutdown etc))
        /// </summary>
        /// <param name="status"></param>
        /// <param name="cancelSupported"></param>
        /// <param name="progress"></param>
        protected void UpdateSessionStatus(string status, bool cancelSupported = false, int progress = -1)
        {
            // By default the update is not cancellable and uses -1 as the progress value.
            OnSessionStatusUpdate?.Invoke(this, new CoreStatusUpdateEventArgs(status, cancelSupported, progress));
        }

        /// <summary>
        /// Create a lock report 
        /// </summary>
        /// <param name="report"></param>
        protected void CreateLockReport(LockReport report)
        {
            OnLockReportCreated?.Invoke(this, new LockReportCreatedEventArgs(report));
        }

        #region Abstracts & virtuals

        /// <summary>
        /// Set the setup status
        /// </summary>
        /// <param name="isRetry"></param>
        /// <param name="nbrOfAttemptsLeft"></param>
        /// <returns></returns>
        internal abstract Task SetSettingsUpStatus(bool isRetry, int nbrOfAttemptsLeft);

        /// <summary>
        /// Set setup failed status
        /// </summary>
        internal abstract void SetSetupFailedStatus();

        /// <summary>
        /// Setups the session
        /// </summary>
        protected virtual Task<bool> Setup()
        {
            // The base implementation only logs SetupAttemptTimeout. Applying it is left to
            // overrides. It reports false once the session is cancelled.
            Logger.Debug(DEBUG_TAG, $"Setting up session using timeout: { SetupAttemptTimeout}");
            if (!IsCancelled)
            {
                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }

        /// <summary>
        /// Executes the session
        /// </summary>

        protected virtual Task<bool> Execute()
        {
            // The base implementation reports false when the session is cancelled, which Run
            // records as SessionResult.Failed.
            if (!IsCancelled)
            {
                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }

        /// <summary>
        /// Cleans up the session
        /// </summary>
        protected virtual Task<bool> Cleanup(SessionCleanupBehaviour behaviour = SessionCleanupBehaviour.Gracefully)
        {
            // OnCleaningUp is raised on every call, including on the failed and cancelled paths of
            // Run.
            Logger.Debug(DEBUG_TAG, $"Cleaning up session (cleanup behaviour: {behaviour}, result: {Result})");

            // Raise cleaning up event
            OnCleaningUp?.Invoke();

            // Finalizing is only shown after a successful Execute, since only that sets Result to
            // Successful.
            if (Result == SessionResult.Successful)
            {
                UpdateSessionStatus(SharedResource.Finalizing);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Disposes the session
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Logger.Debug(DEBUG_TAG, "Dispsosing");

                // Dropping all subscribers lets handlers be collected with their owners. Events
                // raised after Dispose reach no one.
                OnSettingUp = null;
                OnSetupComplete = null;
                OnCleaningUp = null;
                OnCancelled = null;
                OnSessionStatusUpdate = null;
                OnLockReportCreated = null;
                OnAppCenterTrackEvent = null;
            }
        }
        #endregion

        /// <summary>
        /// Track Bluetooth connection metrics
        /// </summary>
        /// <param name="result"></param>
        /// <param name="numberOfSetupAttemptsLeft"></param>
        /// <param name="connectionStopwatch"></param>
        /// <returns></returns>
        private Task AppCenterTrackBluetoothConnectionEvent(string result, int numberOfSetupAttemptsLeft, Stopwatch connectionStopwatch)
        {
            // Track event regarding connection result
            var properties = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "ConnectionResult", result },
                    { "SessionType", GetType().ToString() },
                    { "SetupAttempsLeft", numberOfSetupAttemptsLeft.ToString() },
                    { "ConnectionTimeTaken", TimeCounterHelper.GetTimeCategory(connectionStopwatch.Elapsed.TotalSeconds) }
                };

            // With no subscribers, a completed task is returned so that Run can always await the
            // result.
            return OnAppCenterTrackEvent?.InvokeAllAsync(new Bluetooth.Transport.TrackAppCenterEventEventArgs("Bluetooth connection", properties)) ?? Task.CompletedTask;

        }

    }
}
