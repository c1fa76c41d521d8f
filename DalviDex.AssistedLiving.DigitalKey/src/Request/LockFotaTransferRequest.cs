using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedResources.Resources;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Keeps <see cref="DalviDex.AssistedLiving.DigitalKey.Model.Lock"/>'s firmware up to date.
    /// </summary>
    public class LockFotaTransferRequest : AbstractFotaLockSessionRequest<B3FotaResponse>
    {
        /// <summary>
        /// Class debug.
        /// </summary>
        private readonly string DEBUG_TAG;
        
        /// <summary>
        /// The canceled token to use when performing a <see cref="FallbackSeconds"/> for being able to cancel it.
        /// </summary>
        protected CancellationTokenSource FallbackCancellationToken;
        
        /// <summary>
        /// Indicate if the request should not use the fallback time.
        /// </summary>
        /// <remarks>After the transfer has started, it should always use fallback for being able to check if the lock has restarted, etc.</remarks>
        public bool NoFallback { get; set; }
        
        /// <summary>
        /// Indicate if the request should fail silently. Meaning that it will not return a response with an error and delete the <see cref="AbstractSession"/>. Since this is a silent transfer, it never should throw a exception if it hasn't completed yet.
        /// </summary>
        public bool ShouldFailSilently { get; set; } = true;
        
        /// <summary>
        /// The nbr of completed consecutive transfer sessions.
        /// </summary>
        protected int NumberOfSubsequentTransferSessions;

        /// <summary>
        /// The duration of the sub session.
        /// </summary>
        internal TimeSpan SecondInitialTransferDelay { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The fallback duration between sessions when the user has the app opened and not in Fota mode.
        /// </summary>
        private int SubsequentFallbackSeconds =>
            NoFallback ? 10 : Core.Settings.GetCoreSetting<int>(DigitalKeySettingTypes.B3fotaSubsequentFallbackSeconds);

        /// <summary>
        /// The <see cref="AbstractSession"/> duration between fallbacks.
        /// </summary>
        /// <remarks>This will control the period to run the Fota session when the lock actually is in Fota mode.</remarks>
        private int SubsequentTransferSeconds =>
            NoFallback ? 2500 : Core.Settings.GetCoreSetting<int>(DigitalKeySettingTypes.B3fotaSubsequentTransferSeconds);

        /// <summary>
        /// The number of attempts to make after some other transfer attempts has failed before ending the fota session.
        /// </summary>
        private int NumberOfSubsequentConnectionAttempts =>
              NoFallback ? 3 : Core.Settings.GetCoreSetting<int>(DigitalKeySettingTypes.B3fotaNbrOfSubSeqConnectionAttempts);
        
        /// <summary>
        /// Should the initial transfer be skipped (done recently for another lock on the same DFU)
        /// </summary>
        public bool SkipInitialTransfer { get; set; }

        /// <summary>
        /// The stat of the transfer. This help determine which session duration that should be used and which so called init messaged to send in the session.
        /// </summary>
        private TransferState transferState;

        private enum TransferState
        {
            /// <summary>
            /// This is the enum's default value, so a new request starts here. When
            /// SkipInitialTransfer is set, the state is never moved on, so the loop's sessions are
            /// configured by the InitialTransfer branch.
            /// </summary>
            InitialTransfer,
            SubsequentTransfer,
        }
        
        /// <summary>
        /// Indicate if the <see cref="DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra.TyraB3fotaTransferSession"/> had to skip it's first transfer due to the b3fotaSyncId changed. Meaning that the lock idle and therefor not was in Fota mode.
        /// </summary>
        private bool b3fotaSyncIdChangedFirstTransferSkipped;

        ///<summary>
        /// Create a new <see cref="LockFotaTransferRequest"/>.
        /// </summary>
        /// <param name="lockId">The <see cref="DalviDex.AssistedLiving.DigitalKey.Model.Lock"/> id to update.</param>
        public LockFotaTransferRequest(string lockId) : base(lockId)
        {
            // The lock id is put into the tag so that log lines from several locks can be told
            // apart.
            DEBUG_TAG = $"{LockId} - {nameof(LockFotaTransferRequest)}";
        }
        
        /// <inheritdoc />
        internal override async Task ProcessRequest(AbstractTransport transport, Model.Lock lockObject)
        {
            Logger.Info(DEBUG_TAG, $"Processing FOTA request with transport {transport} for lock {lockObject}");
            // Reset for each call so the count covers only this run.
            NumberOfSubsequentTransferSessions = 0;
            try
            {
                // Initial transfer session
                if (!SkipInitialTransfer)
                {
                    await base.ProcessRequest(transport, lockObject);
                    if (b3fotaSyncIdChangedFirstTransferSkipped)
                    {
                        // Runs only when the session just destroyed reported a skipped first
                        // transfer. The state is still InitialTransfer here, so ConfigureSession
                        // waits SecondInitialTransferDelay before this second session starts.
                        await base.ProcessRequest(transport, lockObject);
                    }
                    // Set after the one or two initial sessions, so that every later session is
                    // configured by the SubsequentTransfer branch.
                    transferState = TransferState.SubsequentTransfer;
                }

                // 0 means no subsequent transfers. A negative value also skips the loop.
                if (SubsequentTransferSeconds > 0) // 0 seconds subsequent transfers, is the way of defining no subsequent transfers.
                {
                    Logger.Info(DEBUG_TAG, $"Starting subsequent transfer process with {SubsequentTransferSeconds}s, and fallback of {SubsequentFallbackSeconds}s");
                    // Set before the loop so that the repeated sessions keep running while the
                    // screen is locked.
                    IgnoreScreenLock = true;
                    var numberOfConsecutiveFailures = 0;
                    // Ends after a cancel, a completed transfer or an installed firmware. Any of
                    // these can also be set by the session that just ran.
                    while(!HasBeenCancelled && !TransferCompleted && !FotaFirmwareInstalled) 
                    {
                        // The delay is skipped when the fallback is 0 or less, so sessions then
                        // run back to back.
                        if (!HasBeenCancelled
                            && SubsequentFallbackSeconds > 0)
                        {
                            Logger.Info(DEBUG_TAG, $"Fallback time {SubsequentFallbackSeconds}s");
                            FallbackCancellationToken = new CancellationTokenSource();
                            // If Cancel() fires this token, the delay throws
                            // TaskCanceledException. The outer catch handles it, and the method
                            // returns quietly when ShouldFailSilently is set.
                            await Task.Delay(TimeSpan.FromSeconds(SubsequentFallbackSeconds), FallbackCancellationToken.Token);
                            Logger.Info(DEBUG_TAG, "Fallback done!");
                            // Cleared so that a later Cancel() does not cancel a source for a
                            // delay that has already finished.
                            FallbackCancellationToken = null;
                        }
                        
                        // A failure here is not counted as a consecutive failure. It leaves the
                        // loop at once through the outer catch.
                        await VerifyPreconditions();

                        if (!HasBeenCancelled)
                        {
                            Logger.Info(DEBUG_TAG, $"Attempt a subsequent transfer for {SubsequentTransferSeconds}s (nbrOfConsecutiveFailures = {numberOfConsecutiveFailures})");
                            try
                            {
                                // Incremented before the attempt, so it counts started sessions,
                                // including ones that throw.
                                NumberOfSubsequentTransferSessions++;
                                await base.ProcessRequest(transport, lockObject);
                                // Only consecutive failures count toward the limit. One success
                                // resets the count, e.g. fail, fail, succeed, fail leaves the
                                // count at 1.
                                numberOfConsecutiveFailures = 0;
                            }
                            catch (Exception e)
                            {
                                Logger.Warn(DEBUG_TAG, $"Subsequent transfer failed due to: {e.Message}", e);
                                numberOfConsecutiveFailures++;
                            }
                        
                            // Checked after every attempt. With NoFallback the limit is 3, so the
                            // third failure in a row ends the loop.
                            if (numberOfConsecutiveFailures >= NumberOfSubsequentConnectionAttempts)
                            {
                                Logger.Warn(DEBUG_TAG, $"Passed our upper limit of subsequent. transfer attempts ({NumberOfSubsequentConnectionAttempts})");
                                // This is caught by the outer catch below. With the default
                                // ShouldFailSilently = true, reaching the limit ends the request
                                // with only a warning logged.
                                throw new SharedCoreException(SharedCoreErrorCode.Timeout, $"Reached {NumberOfSubsequentConnectionAttempts} nbr of failed subsequent. transfer attempts");
                            }
                        }
                    }
                }
                else
                {
                    // All done
                    Logger.Info(DEBUG_TAG, $"No subsequent transfer defined -- we're done");
                }
            }
            catch (Exception e)
            {
                // The user is no longer at any location where device DFU transfer can take place, fail silently.
                if (ShouldFailSilently)
                {
                    // Any failure, including a cancellation during the fallback delay, ends here
                    // without a response error when silent.
                    Logger.Warn(DEBUG_TAG, $"Transfer requests failed silently, due to: {e.Message}", e);
                    return;
                }
                // Throw error -> abort transfer
                throw;
            }
        }

        /// <summary>
        /// Cancel the fallback and session.
        /// </summary>
        /// <returns><c>true</c> if the cancellation token is set to canceled. Or <c>false</c> if otherwise.</returns>
        public override bool Cancel()
        {
            // The fallback is cancelled only when the base cancel succeeded.
            if (base.Cancel())
            {
                Logger.Info(DEBUG_TAG, "Cancel FOTA session!");
                // Cancelling the fallback token wakes the loop from its pause, instead of leaving
                // it waiting out SubsequentFallbackSeconds.
                FallbackCancellationToken?.Cancel();
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        internal override void CreateSessionFailedReport(Exception exception)
        {
            Logger.Info(DEBUG_TAG, $"Create session failed report: {exception.Message}");
        }

        /// <inheritdoc />
        protected override async Task<B3FotaResponse> CreateResponse()
        {
            Logger.Info(DEBUG_TAG, "Creating response");
            B3FotaResponse response = await base.CreateResponse();
            return response;
        }
        
        /// <summary>
        /// Creates a <see cref="T:DalviDex.AssistedLiving.DigitalKey.Sessions.AbstractSession"/> that is a B3FOTA session.
        /// </summary>
        /// <remarks>Do remember to configure the session with <see cref="AbstractDigitalKeyRequest{TResponse}.ConfigureSession{T}"/>.</remarks>
        internal override async Task<AbstractSession> CreateLockSession(AbstractTransport transport, Model.Lock lockObject)
        {
            // FOTA sessions need a BLE central transport. Any other transport type fails before a
            // session is built.
            BleCentralSessionTransport centralSessionTransport = transport as BleCentralSessionTransport;
            if (centralSessionTransport == null)
            { 
                throw new DigitalKeyException(DigitalKeyErrorCode.IncompatibleLockTransport);
            }
            
            switch (lockObject.Protocol)
            {
                case LockProtocolType.Tyra:
                    var tyraSession = new TyraB3fotaTransferSession(centralSessionTransport, lockObject.ObjectId, Core.AssistedLivingManager.Authorization, Core.Settings, Core.Analytics, Core.DigitalKeyManager.Model, Core.BluetoothManager);
                    return await ConfigureSession(tyraSession);
                case LockProtocolType.Gunhild:
                    // The Gunhild session uses two extra transports, one for DFU and one for
                    // device information, both built from the same lock identifiers.
                    var dfuTransferTransport = new DfuSessionTransport(Core.BluetoothManager, lockObject.SerialNumber, lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);
                    var deviceInformationTransport = new DeviceInformationSessionTransport(Core.BluetoothManager, lockObject.SerialNumber, lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);
                    var gunhildSession = new GunhildFirmwareUploadSession(centralSessionTransport, dfuTransferTransport, deviceInformationTransport, lockObject.ObjectId, Core.DigitalKeyManager.Authorization, Core.Settings, Core.Analytics, Core.DigitalKeyManager.Model, Core.BluetoothManager, SmpFirmwareState.Test);
                    return await ConfigureSession(gunhildSession);
                default:
                    throw new DigitalKeyException(DigitalKeyErrorCode.DeviceDontSupportLockProtocol);                
            }
        }
        
        /// <summary>
        /// Configures the base of a <see cref="IFotaLockSession"/>.
        /// </summary>
        private async Task<T> ConfigureSession<T>(T fotaSession) where T : IFotaLockSession
        {
            // Note: This is a somewhat hackish solution to the problem, that the Tyra lock won't
            // accept a second (or more) concurrent DFU sessions (initiated by BCSs) as it will
            // return a SYNC file not older than "image_retention_time" error.
            //
            // Current approach is to run the initial DFU session (with the  Download "init"r message,
            // and the respective SYNC/DONE and INSTALL messages) for one long period with high BCS
            // session duration (t_b3fota_ext_sec_subseq = 2500 sec). If things fall appart, we'll
            // then try using the subsequent sessions (with the "apply patch" init message for
            // "durations of T_subseq).
            
            switch (transferState)
            {
                case TransferState.InitialTransfer:
                    // When previous session was abandoned after 410 sec in *OTA mode, add a (fixed) delay
                    // to the second session. This would (more or less) be required for the Lock to have
                    // reset and (later) making the call-back after being RSU'ed...
                    if (b3fotaSyncIdChangedFirstTransferSkipped)
                    {
                        // Tells the user that a firmware transfer is being prepared while the
                        // fixed delay runs.
                        Core.SetStatus(this, new CoreStatusUpdateEventArgs(SharedResource.TextInitializationCompletedPreparingFirmwareTransfer));
                        await Task.Delay(SecondInitialTransferDelay);
                    }
                    
                    // The one long period described above, with or without NoFallback; not the
                    // shorter B3fotaSubsequentTransferSeconds setting.
                    var initialTransferTime = 2500;
                    Logger.Info(DEBUG_TAG, $"Running the initial TX session for {initialTransferTime} seconds");
                    fotaSession.ExtendedExecutionSeconds = initialTransferTime;
                    break;
                
                case TransferState.SubsequentTransfer:
                    // Loop sessions use the shorter subsequent duration, which is 2500 seconds
                    // when NoFallback is set.
                    fotaSession.ExtendedExecutionSeconds = SubsequentTransferSeconds;
                    break;
                
                default:
                    // Reached only if a new TransferState value is added without a branch here.
                    throw new InvalidOperationException($"Unhandled transfer state: {transferState} during {nameof(LockFotaTransferRequest)}");
            }

            return fotaSession;
        }
    
        /// <inheritdoc />
        internal override Task DestroyLockSession(AbstractSession session)
        {
            // Only Tyra sessions report a skipped first transfer. For Gunhild sessions the flag
            // keeps its previous value.
            var b3fotaSession = session as TyraB3fotaTransferSession;
            if (b3fotaSession != null)
            {
                // This is not too pretty, but, we need a way to resume at the (correct) subsequent transfer session... ;-/
                b3fotaSyncIdChangedFirstTransferSkipped = b3fotaSession.B3fotaSyncIdChangedFirstTransferSkipped;
            }
            return Task.CompletedTask;
        }
    }
}
