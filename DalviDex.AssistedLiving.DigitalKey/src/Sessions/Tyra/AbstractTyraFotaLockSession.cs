using SharedCore.Analytics;
using SharedCore.Exceptions;
using SharedCore.Helpers.Progress;
using SharedCore.Logging;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedResources.Resources;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    /// <summary>
    /// Abstract Digital Key lock-session for authenticating and interacting with a Tyra-based lock
    /// </summary>
    internal abstract class AbstractTyraFotaLockSession : AbstractAuthenticatedTyraLockSession, IFotaLockSession
    {
        /// <summary>
        /// The debug tag for logging
        /// </summary>
        private readonly string DEBUG_TAG;

        /// <summary>
        /// Set once the lock's sync id differed from ours at start; while true, B3fotaStart returns
        /// false without talking to the lock again.
        /// </summary>
        internal bool B3fotaSyncIdChangedFirstTransferSkipped;

        /// <summary>
        /// Upper bound for a data chunk; each reply is also capped by the size the lock asks for,
        /// so the smaller of the two wins.
        /// </summary>
        internal int MaxChunkSize { get; set; } = 64;

        internal int EstimatePeriodSeconds { get; set; } = 3;

        public IEtaCalculator EtaCalculator { get; }

        public int ExtendedExecutionSeconds { get; set; }

        protected B3FotaSessionState B3fotaSessionState { get; private set; }

        internal B3fotaSyncState B3fotaLockSyncState { get; private set; }

        /// <summary>
        /// Zero means no sync yet: B3fotaStart then derives one from the file and B3fotaStop does
        /// nothing.
        /// </summary>
        internal int SyncId { get; set; }

        /// <summary>
        /// The bytes to send, if/when started
        /// </summary>
        protected byte[] FirmwareData;

        /// <summary>
        /// Running counter specifying the amount of bytes sent
        /// </summary>
        protected int NbrOfSentBytes;

        /// <summary>
        /// Firmware-file as assigned by client
        /// </summary>
        protected FirmwareFile firmwareFile;

        /// <summary>
        /// Cancellation-token for breaking extended execution-wait
        /// </summary>
        protected CancellationTokenSource ExtendedExecutionCancellationToken;

        public event EventHandler<FotaSessionFirmwareInstalledEventArgs> FirmwareInstalled;
        public event EventHandler<FotaSessionTransferProgressEventArgs> FotaUpgradeProgressChanged;
        public event EventHandler<FotaSessionTransferCompleteEventArgs> FotaTransferComplete;
        public event EventHandler<FotaSessionStartedEventArgs> FotaTransferStarted;

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractTyraFotaLockSession"/> class
        /// </summary>
        /// <param name="transport">The transport instance to used when communicating</param>
        /// <param name="lockId">Session Lock ID</param>
        /// <param name="authorization">The authorization handler instance</param>
        /// <param name="settings">Setings manager for determining whether or not to invoke PFS</param>
        /// <param name="analytics">Analytics manager</param>
        /// <param name="model">Model manager</param>
        /// <param name="bluetoothManager">Bluetooth manager</param>
        internal AbstractTyraFotaLockSession(AbstractTransport transport, string lockId, IAssistedLivingAuthorization authorization, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager) : base(transport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            // Prefixing the lock id keeps log lines from parallel sessions apart.
            this.DEBUG_TAG = lockId + " - AbstractTyraFotaLockSession";
            Logger.Debug(DEBUG_TAG, $"Created!");

            // Starts empty rather than null so the Length checks in B3fotaStart and the data
            // handler work before any file is loaded.
            this.FirmwareData = new byte[0];
            this.NbrOfSentBytes = 0;
            this.EtaCalculator = new EtaCalculator(5, 5);
        }


        /// <summary>
        /// Sets the firmware file to use when transferring to the lock
        /// </summary>
        /// <param name="firmwareFile">Firmware file instance</param>
        public void SetFirmwareFile(FirmwareFile firmwareFile)
        {
            this.firmwareFile = firmwareFile;
        }

        public override bool Cancel()
        {
            Logger.Debug(DEBUG_TAG, $"B3FOTA compliant session asked to cancel");

            // The flag is set right away so callers see the cancel at once; stopping the transfer
            // and the base cancel run later on a background task, and their failures are not
            // observed here.
            if (IsCancellable())
            {
                IsCancelled = true;

                // issue this in the background
                Task.Run(async () =>
                {
                    Logger.Debug(DEBUG_TAG, $"Cancel any ongoing B3FOTA");
                    // The lock-side sync is stopped before the base session is cancelled, so the
                    // stop command can still go out over the open link.
                    await B3fotaStop();

                    Logger.Debug(DEBUG_TAG, $"Cancel base");
                    base.Cancel();
                });

                return true;
            }

            return false;
        }

        internal B3FotaSessionState GetSessionB3fotaState()
        {
            return B3fotaSessionState;
        }

        internal bool IsB3fotaActive()
        {
            var state = B3fotaSessionState;
            // Only STARTING, TRANFERRING and unknown values count as active; the transfer session
            // uses this to decide whether to wait for the lock.
            return state switch
            {
                B3FotaSessionState.IDLE => false,
                B3FotaSessionState.STARTING => true,
                B3FotaSessionState.TRANFERRING => true,
                B3FotaSessionState.TRANSFER_COMPLETE => false,
                B3FotaSessionState.STOPPED => false,
                _ => true,
            };
        }

        #region AbstractTyraLockSession
        /// <summary>
        /// The handlers are attached only once base setup succeeds, and Cleanup detaches the same
        /// three.
        /// </summary>
        protected override async Task<bool> Setup()
        {
            bool b = await base.Setup();
            if (b)
            {
                // listen for SessionExecutingEvents
                Communicator.OnB3fotaRequestData += Communicator_OnB3fotaRequestData;
                Communicator.OnB3fotaTransferComplete += Communicator_OnB3fotaTransferComplete;
                Communicator.OnB3fotaError += Communicator_OnB3fotaError;

                return true;
            }

            return false;
        }

        protected override async Task<bool> Cleanup(SessionCleanupBehaviour behaviour = SessionCleanupBehaviour.Gracefully)
        {
            Logger.Debug(DEBUG_TAG, $"Cleaning up Session");

            // Stopping goes first so the lock is told to end the sync while the handlers still
            // track its state.
            await B3fotaStop();
            Communicator.OnB3fotaRequestData -= Communicator_OnB3fotaRequestData;
            Communicator.OnB3fotaTransferComplete -= Communicator_OnB3fotaTransferComplete;
            Communicator.OnB3fotaError -= Communicator_OnB3fotaError;

            bool ret = await base.Cleanup(behaviour);
            return ret;
        }

        #region IDisposable

        /// <summary>
        /// Performs the actual dispose invoked from the default <see cref="Dispose()"/> method
        /// </summary>
        /// <param name="disposing">If set to true managed resources should be disposed, if set to false only unmanaged resources should be released.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                FotaUpgradeProgressChanged = null;
                FotaTransferComplete = null;
                FirmwareInstalled = null;
                FotaTransferStarted = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion

        #region AbstractAuthenticatedTyraLockSession
        /// <summary>
        /// Runs before authentication so a missing, unsupported or invalid file fails the session
        /// before any lock traffic; with no file, FirmwareData stays empty and B3fotaStart later
        /// skips.
        /// </summary>
        protected override Task ExecutePreAuthenticatedSession()
        {
            Logger.Debug(DEBUG_TAG, $"Loading firmware-file contents, if any!");

            // Check that the file is valid
            if (this.firmwareFile != null && this.firmwareFile.FileContent != null)
            {
                AbstractIntelHexFile intelHexFile = null;
                switch (this.firmwareFile.ArchitectureType)
                {
                    case FirmwareArchitectureType.Arm:
                        Logger.Debug(DEBUG_TAG, $"Creating IntelHex-file for ARM!");
                        intelHexFile = new ArmIntelHexFile(this.firmwareFile.FileContent.Content);
                        break;
                }

                if (intelHexFile == null)
                {
                    Logger.Warn(DEBUG_TAG, "Failed creating IntelHex file -- unsupported type: " + this.firmwareFile.ArchitectureType);
                    throw new DigitalKeyException(DigitalKeyErrorCode.B3FotaFirmwareUpgradeFailed, "Unsupported type: " + this.firmwareFile.ArchitectureType);
                }

                if (!intelHexFile.CheckValidFile())
                {
                    Logger.Debug(DEBUG_TAG, $"IntelHex-file is invalid!");
                    throw new DigitalKeyException(DigitalKeyErrorCode.B3FotaFirmwareUpgradeFailed, "Created IntelHex-file is invalid!");
                }
                else
                {
                    Logger.Debug(DEBUG_TAG, $"Valid IntelHexFile!");
                    FirmwareData = intelHexFile.GetFileData();
                    Logger.Debug(DEBUG_TAG, $"FirmwareData length: {FirmwareData.Length}");
                }

            }

            return Task.CompletedTask;
        }

        protected override Task ExecutePostAuthenticatedSession()
        {
            // A report is only sent if at least one chunk went out; it records how far the
            // transfer got, e.g. offset 6400 of 12800.
            if (NbrOfSentBytes > 0)
            {
                CreateLockReport(new B3FotaSessionEndedLockReport()
                {
                    FirmwareDistributionStatus = (int)this.B3fotaLockSyncState,
                    FirmwareLength = FirmwareData.Length,
                    FirmwareOffset = NbrOfSentBytes,
                    SyncId = SyncId.ToString()
                });
            }

            return Task.CompletedTask;
        }
        #endregion
        #region B3Fota

        protected async Task<bool> B3fotaStart()
        {
            // Each check returns false without contacting the lock; the transfer session turns
            // false into an exception.
            if (!settingsManager.GetCoreSetting<bool>(DigitalKeySettingTypes.B3fotaEnabled))
            {
                Logger.Info(DEBUG_TAG, $"B3FOTA not Enabled, unable to Start");
                return false;
            }

            // check if lock is B3fota capable
            if (!LockProperties.SupportsB3fota)
            {
                Logger.Info(DEBUG_TAG, $"B3FOTA Ignored - not supported by Lock properties");
                return false;
            }

            if (this.B3fotaSyncIdChangedFirstTransferSkipped)
            {
                Logger.Info(DEBUG_TAG, $"B3Fota skipped due to previous SyncId Missmatch");
                return false;
            }


            // check if we have any firmware-data
            if (FirmwareData.Length == 0 || this.firmwareFile == null || this.firmwareFile.FileContent == null)
            {
                Logger.Debug(DEBUG_TAG, $"B3FOTA Ignored - no FW file to sync!");
                return false;
            }
            else
            {
                Logger.Info(DEBUG_TAG, "Request to start B3FOTA with file: " + this.firmwareFile);
            }

            // create a new syncId, if not set
            if (SyncId == 0)
            {
                Logger.Debug(DEBUG_TAG, $"Creating sync-id from file");
                // A hash of the firmware bytes is taken as the id, so the same file gives the same
                // id in every session; once set, SyncId is reused on later starts.
                using (var sha = SHA256.Create())
                {
                    SyncId = BitConverter.ToInt32(sha.ComputeHash(FirmwareData), 0);
                }
            }
            Logger.Debug(DEBUG_TAG, $"Initiate sync with syncId: {SyncId}");

            // Short pause before the start command is sent to the lock.
            await Task.Delay(TimeSpan.FromMilliseconds(150));

            try
            {
                B3fotaSessionState = B3FotaSessionState.STARTING;
                EtaCalculator.Reset();
                var syncState = await Communicator.B3fotaStartSync(SyncId, FirmwareData.Length);
                B3fotaLockSyncState = syncState;
                Logger.Info(DEBUG_TAG, "Extracted sync-state: " + syncState);

                // A different id on the lock means it must erase flash first, so the sync is
                // stopped and this session counts as started; the next start is skipped through
                // the flag.
                if (LockInformation.B3FotaSyncId != SyncId)
                {
                    Logger.Info(DEBUG_TAG, $"Stopping B3fota due to changing Syncid From: {LockInformation.B3FotaSyncId} To: {SyncId} Lock will be busy wil erasing flash" );
                    await B3fotaStop();
                    B3fotaSyncIdChangedFirstTransferSkipped = true;
                    return true;
                }

                Logger.Info(DEBUG_TAG, $"Started B3fota and continuing with Syncid: {SyncId}" );
                FotaTransferStarted?.Invoke(this, new FotaSessionStartedEventArgs());

                // special handling for LockSyncState
                switch (syncState)
                {
                    // The lock already holds the whole image, so completion is raised locally
                    // instead of waiting for a callback that will not arrive.
                    case B3fotaSyncState.TRANSFER_COMPLETE:
                        // Manually inject _complete_ state only - leave rest to lock callback
                        Logger.Debug(DEBUG_TAG, $"Manually inject 'Transfer-complete'");
                        B3fotaSessionState = B3FotaSessionState.TRANSFER_COMPLETE;
                        Communicator_OnB3fotaTransferComplete(this, new B3FotaTransferCompleteEventArgs()
                        {
                            SyncId = SyncId,
                            Result = B3fotaTransferCompleteResult.OK,
                            Message = 0
                        });
                            // make sure we do not respond with EOT to lock when sync complete - its not needed..
                            Communicator.B3fotaSyncId = 0;

                        break;
                    // Firmware is reported as installed without any transfer or apply step.
                    case B3fotaSyncState.ALREADY_APPLIED:
                        Logger.Info(DEBUG_TAG, $"Already applied");
                        B3fotaSessionState = B3FotaSessionState.IDLE;
                        await OnFirmwareInstalled(new FotaSessionFirmwareInstalledEventArgs(firmwareFile.Name, true));

                        // make sure we do not respond with EOT to lock when sync complete - its not needed..
                        Communicator.B3fotaSyncId = 0;
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn(DEBUG_TAG, "Failed starting B3FOTA (" + ex.Message + ")", ex);
            }

            // Reached only when the start threw; the state goes back to IDLE so IsB3fotaActive
            // reports false.
            B3fotaSessionState = B3FotaSessionState.IDLE;
            return false;
        }

        /// <summary>
        /// No-op when no sync id exists or the sync is already stopped, so Cancel and Cleanup may
        /// both call it.
        /// </summary>
        protected async Task B3fotaStop()
        {
            Logger.Info(DEBUG_TAG, $"Request to stop B3FOTA");

            // check if we are B3 fota-'ing
            if (SyncId == 0)
            {
                Logger.Debug(DEBUG_TAG, $"Ignored - no FW SyncId!");
                return;
            }

            var bfotaSessionState = B3fotaSessionState;
            if (bfotaSessionState == B3FotaSessionState.STOPPED)
            {
                Logger.Debug(DEBUG_TAG, $"Ignored - already stoppen");
                return;
            }

            Logger.Debug(DEBUG_TAG, $"Stop sync with syncId: {SyncId}");

            //ignore timeout there is nothing we can stop if timeout happens
            await Communicator.B3fotaStopSync(30);

            // STOPPED is set even if the stop command timed out, and any extended wait is
            // released.
            B3fotaSessionState = B3FotaSessionState.STOPPED;
            ExtendedExecutionCancellationToken?.Cancel();
        }

        /// <summary>
        /// Implemented for any extending classes to execute extended exeuction time, if any
        /// </summary>
        /// <returns>Whether any extended execution time has been successfully performed without breaking cancelled</returns>
        protected async Task<bool> ExecuteExtendedExecution()
        {
            // Returns false when no time is configured as well as when the wait is cut short, so
            // callers also check the session state.
            bool ret = false;

            Logger.Debug(DEBUG_TAG, $"Executing extended execution ({ExtendedExecutionSeconds}s)");

            // check if any action should be taken
            if (ExtendedExecutionSeconds > 0)
            {
                // prepare cancellation token for breaking extended execution on base class cancel
                ExtendedExecutionCancellationToken = new CancellationTokenSource();

                // delay execution
                try
                {
                    Logger.Debug(DEBUG_TAG, $"Extended execution time detected -- initiate wait for {ExtendedExecutionSeconds}s");
                    // The token is cancelled by transfer complete, errors and stop, which ends the
                    // wait early with an exception.
                    await Task.Delay(TimeSpan.FromSeconds(ExtendedExecutionSeconds), ExtendedExecutionCancellationToken.Token);
                    Logger.Debug(DEBUG_TAG, $"Done waiting for extended execution time!");
                    ret = true;
                }
                catch (Exception e)
                {
                    Logger.Warn(DEBUG_TAG, $"Opps -- exception while waiting for externded execution!", e);
                    ret = false;
                }

                // ready for new turn!
                ExtendedExecutionCancellationToken = null;
            }

            return ret;
        }


        /// <summary>
        /// Implementing classes should fire this method when the firmware is done distributing,
        /// this so that the base class can instate new code, if any
        /// </summary>
        protected virtual Task OnFirmwareInstalled(FotaSessionFirmwareInstalledEventArgs fotaSessionFirmwareInstalledEventArgs)
        {
            FirmwareInstalled?.Invoke(this, fotaSessionFirmwareInstalledEventArgs);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Event for when request for firmware-data is received from Tyra-transport
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event arguments telling about the details of the request</param>
        /// <returns>The firmware data chunk</returns>
        private byte[] Communicator_OnB3fotaRequestData(object sender, B3FotaRequestDataEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"Request for data for syncId: {e.SyncId}");

            // Offset 0 marks a transfer from the beginning, so this is tracked once per fresh
            // start.
            if (e.Offset == 0)
            {
                analyticsManager.TrackEvent("B3Fota Starting the beginnging, Offset 0", new Dictionary<string, string>()
                    { { "FirmwareFile", firmwareFile?.Name ?? "Missing File" },
                        { "SyncId", e.SyncId.ToString()} });
            }

            // check if we have any data
            if (FirmwareData.Length != 0 && e.SyncId == SyncId)
            {
                Logger.Debug(DEBUG_TAG, $"Determining chunk-size. FW-data length: {FirmwareData.Length}, offset: {e.Offset}");

                // Bytes left from the requested offset, cut down below to the chunk limit and to
                // what the lock will accept; e.g. 1000 bytes at offset 960 with limit 64 gives 40.
                var bytesToRead = FirmwareData.Length - e.Offset;

                // don't MTU violate
                if (bytesToRead > this.MaxChunkSize)
                {
                    bytesToRead = this.MaxChunkSize;
                }

                // check if requested bytes is lower than what we have
                if (bytesToRead > e.MaxNbrOfBytes)
                {
                    bytesToRead = e.MaxNbrOfBytes;
                }

                Logger.Debug(DEBUG_TAG, $"Extracting chunk size; {bytesToRead}, offset: {e.Offset}");

                // get the chunk size
                var data = new byte[bytesToRead];
                Array.Copy(FirmwareData, e.Offset, data, 0, bytesToRead);

                // calculate percentage
                var percentage = (int)((e.Offset + bytesToRead) * 100.0 / FirmwareData.Length);
                NbrOfSentBytes = e.Offset + bytesToRead;

                // update estimator's progress -- no need for currentBattery-value
                EtaCalculator.Update(e.Offset + bytesToRead, FirmwareData.Length);

                Logger.Info(DEBUG_TAG, $"Data transfer progress: {percentage}%, estimate time for completion: {EtaCalculator.ETR}");

                // update session state
                B3fotaSessionState = B3FotaSessionState.TRANFERRING;
                B3fotaLockSyncState = B3fotaSyncState.TRANSFERING;

                // fire event about having transferred
                if (FotaUpgradeProgressChanged != null)
                {
                    FotaSessionTransferProgressEventArgs args = new FotaSessionTransferProgressEventArgs(FirmwareData.Length, e.Offset + bytesToRead, percentage, EtaCalculator.ETR);

                    FotaUpgradeProgressChanged(this, args);
                }

                return data;
            }

            return new byte[0];
        }

        /// <summary>
        /// Event that fires when Tyra-communicator is done distributing firmware
        /// </summary>
        /// <param name="sernder">sender</param>
        /// <param name="e">Event arguments</param>
        private void Communicator_OnB3fotaTransferComplete(object sernder, B3FotaTransferCompleteEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"Transfer complete for syncId: {e.SyncId}");

            // update states
            B3fotaLockSyncState = B3fotaSyncState.TRANSFER_COMPLETE;
            B3fotaSessionState = B3FotaSessionState.TRANSFER_COMPLETE;

            FotaSessionTransferCompleteEventArgs args = new FotaSessionTransferCompleteEventArgs();
            args.Firmware = firmwareFile?.Name ?? string.Empty;
            args.Result = (e.Result == B3fotaTransferCompleteResult.OK);

            FotaTransferComplete?.Invoke(this, args);

            // break any waits -- nothing else to do now
            ExtendedExecutionCancellationToken?.Cancel();
        }

        private void Communicator_OnB3fotaError(object sender, B3FotaErrorEventArgs e)
        {
            Logger.Error(DEBUG_TAG, $"B3FOTA error event for syncId: {e.SyncId}", e.Exception);

            // Only the wait is released; the transfer session then sees an interrupted wait and
            // throws.
            ExtendedExecutionCancellationToken?.Cancel();
        }

        #endregion
    }
}
