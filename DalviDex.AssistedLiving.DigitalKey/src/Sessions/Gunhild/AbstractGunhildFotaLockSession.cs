/*
 * Runs an over-the-air firmware update on a lock as a session step, driving the device through SMP
 * firmware states until a configured end state is reached. StartFirmwareUpgradeAsync launches
 * DoFirmwareUpgrade in the background. That loop reads the device's current state, acts on it
 * through ActOnCurrentFirmwareState, and reads again, raising StateChanged each time. Progress
 * events from the SMP communicator feed the ETA calculator, lock reports and
 * FotaUpgradeProgressChanged. A background failure is stored and later rethrown by
 * ExecuteExtendedExecution, which also waits out an optional extra period that ends early once the
 * upgrade loop finishes or is stopped.
 */
using SharedCore.Analytics;
using SharedCore.Exceptions;
using SharedCore.Helpers.Progress;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Settings;
using System;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using Lock = DalviDex.AssistedLiving.DigitalKey.Model.Lock;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild
{
    internal abstract class AbstractGunhildFotaLockSession : AbstractAuthenticatedGunhildLockSession, IFotaLockSession
    {
        private readonly string DEBUG_TAG;

        /// <summary>
        /// Stops the upgrade loop. It is readonly and is never replaced, so once
        /// StopFirmwareUpgrade or the default state branch cancels it, any later DoFirmwareUpgrade
        /// on this instance leaves its loop without acting.
        /// </summary>
        protected readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        protected SmpFirmwareState currentFirmwareUpgradeState;
        /// <summary>
        /// Last state the loop will act on; the loop compares states with &lt;=, so it relies on
        /// the enum's ordering. Confirming firmware raises this to Installed so the loop can go on
        /// to the Installed step.
        /// </summary>
        protected SmpFirmwareState endAfterState;
        /// <summary>
        /// Ends the wait in ExecuteExtendedExecution; it is cancelled when the upgrade loop ends
        /// normally and when the upgrade is stopped.
        /// </summary>
        protected readonly CancellationTokenSource extendedExecutionCancellationSource;

        public event EventHandler<FotaSessionTransferProgressEventArgs> FotaUpgradeProgressChanged;
        public event EventHandler<FotaSessionTransferCompleteEventArgs> FotaTransferComplete;
        public event EventHandler<FotaSessionFirmwareInstalledEventArgs> FirmwareInstalled;
        public event EventHandler<FotaSessionStartedEventArgs> FotaTransferStarted;
        internal event EventHandler<GunhildFirmwareStateEventArgs> StateChanged;

        /// <summary>
        /// Set by the background continuation when DoFirmwareUpgrade faults, and rethrown to the
        /// caller of ExecuteExtendedExecution.
        /// </summary>
        private Exception sessionException;

        private FirmwareFile firmwareFile;

        /// <summary>
        /// State the device must be in on the first pass of the loop; it is checked once and then
        /// cleared, so later passes ignore it.
        /// </summary>
        private SmpFirmwareState? initialExpectedState;

        /// <summary>
        /// Null until the first SMP progress event arrives; the handler uses that null to send its
        /// one TransferOngoing report, and the Upload branch needs it to report a cancelled upload.
        /// </summary>
        private FirmwareUpgradeProgressChangedEventArgs latestFirmwareUpgradeProgress;

        protected AbstractGunhildFotaLockSession(BleCentralSessionTransport transport, DfuSessionTransport dfuTransport, DeviceInformationSessionTransport deviceInformationTransport, string lockId, IDigitalKeyAuthorization authentication, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager, SmpFirmwareState endAtState, SmpFirmwareState? initialExpectedState = null) : base(transport, dfuTransport, deviceInformationTransport, lockId, authentication, settings, analytics, model, bluetoothManager)
        {
            DEBUG_TAG = $"{lockId} - AbstractGunhildFotaLockSession";

            this.initialExpectedState = initialExpectedState;
            this.endAfterState = endAtState;

            this.extendedExecutionCancellationSource = new CancellationTokenSource();
            this.EtaCalculator = new EtaCalculator(5, 5d);
        }

        public IEtaCalculator EtaCalculator { get; }

        public int ExtendedExecutionSeconds { get; set; }

        public void SetFirmwareFile(FirmwareFile firmwareFile)
        {
            this.firmwareFile = firmwareFile;
        }

        /// <summary>
        /// Subscribes to SMP progress only when base setup succeeds, so a failed setup leaves no
        /// handler attached.
        /// </summary>
        protected override async Task<bool> Setup()
        {
            bool result = await base.Setup();

            if (result)
            {
                SmpCommunicator.FirmwareUpgradeProgressChanged += SmpCommunicator_FirmwareUpgradeProgressChanged;
            }

            return result;
        }

        /// <summary>
        /// Stops the upgrade before the base cancel runs; returns false, doing nothing, when the
        /// session is not cancellable.
        /// </summary>
        public override bool Cancel()
        {
            if (this.IsCancellable())
            {
                this.StopFirmwareUpgrade();
                base.Cancel();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops the upgrade before detaching the progress handler, so an upload cancelled here
        /// cannot raise progress into a half-cleaned session.
        /// </summary>
        protected override Task<bool> Cleanup(SessionCleanupBehaviour behavior = SessionCleanupBehaviour.Gracefully)
        {
            StopFirmwareUpgrade();
            SmpCommunicator.FirmwareUpgradeProgressChanged -= SmpCommunicator_FirmwareUpgradeProgressChanged;
            return base.Cleanup(behavior);
        }

        /// <summary>
        /// False when no firmware file is set; otherwise true only when the file's extracted
        /// version is higher than the revision the device reports.
        /// </summary>
        protected bool IsUpdateAvailable()
        {
            if (firmwareFile == null) return false;

            SoftwareVersion deviceFirmwareVersion = DeviceInformationCommunicator.FirmwareRevision;

            return FirmwareHelpers.ExtractFirmwareVersion(firmwareFile).IsHigher(deviceFirmwareVersion);
        }

        protected async Task StartFirmwareUpgradeAsync()
        {

            // If the transport does not report the service with this id as available, the SMP
            // service is enabled before any firmware command is sent.
            if (!GunhildCommunicator.Protocol.Transport.IsServiceAvailable("8d53dc1d-1db7-4cd3-868b-8a527460aa84"))
            {
                await GunhildCommunicator.EnableSmpService();
            }

            // start firmware upgrade in background
            this.DoFirmwareUpgrade().ContinueWith(task =>
            {
                AggregateException exception = task.Exception;

                // Domain exceptions are kept unwrapped and logged as warnings; anything else keeps
                // the whole AggregateException and is logged as an error.
                if (exception.InnerException is AbstractException abstractException)
                {
                    this.sessionException = exception.InnerException;

                    Logger.Warn(this.DEBUG_TAG, $"Background firmware transfer failed due to: {abstractException.Message}, Major: {abstractException.ErrorCode} Minor: {abstractException.MinorErrorCode}");
                }
                else
                {
                    this.sessionException = exception;

                    Logger.Error(this.DEBUG_TAG, $"Background firmware transfer failed due to: {exception}", exception);
                }

                StopFirmwareUpgrade();

            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Returns quietly with no file set. The same file bytes are passed to every state read and
        /// action.
        /// </summary>
        private async Task DoFirmwareUpgrade()
        {
            if (firmwareFile == null)
            {
                return;
            }

            // Starts the ETA estimate afresh so progress from an earlier transfer does not skew
            // the new one.
            EtaCalculator.Reset();

            byte[] fileData = this.GetFirmwareFileData();

            currentFirmwareUpgradeState = await this.SmpCommunicator.ReadCurrentFirmwareState(fileData);

            Logger.Info(DEBUG_TAG, $"Next step for firmware upgrade is: {currentFirmwareUpgradeState} endAfterState: {endAfterState}");
            StateChanged?.Invoke(this, new GunhildFirmwareStateEventArgs(currentFirmwareUpgradeState));

            while (!cancellationTokenSource.IsCancellationRequested && currentFirmwareUpgradeState <= endAfterState)
            {
                // Example: with initialExpectedState Test and the device reporting Upload, the
                // first pass throws FirmwareUpgradeFailed before anything is sent.
                if (initialExpectedState.HasValue && initialExpectedState != currentFirmwareUpgradeState)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareUpgradeFailed);
                }
                initialExpectedState = null;

                await this.ActOnCurrentFirmwareState(fileData);

                // Stops after acting on the end state, on Installed or Reset, or when cancelled.
                // Example with endAfterState Confirm: after Confirm, endAfterState becomes
                // Installed, so Confirm no longer equals it, the next state is read and an
                // Installed state is still handled.
                if (cancellationTokenSource.IsCancellationRequested ||
                    currentFirmwareUpgradeState == endAfterState ||
                    currentFirmwareUpgradeState == SmpFirmwareState.Installed ||
                    currentFirmwareUpgradeState == SmpFirmwareState.Reset)
                {
                    Logger.Info(DEBUG_TAG, $"This is The End due to Cancelled: {cancellationTokenSource.IsCancellationRequested} or CurrentState is: {currentFirmwareUpgradeState} EndState: {endAfterState}, exiting...");
                    break;
                }

                // read next state
                currentFirmwareUpgradeState = await this.SmpCommunicator.ReadCurrentFirmwareState(fileData);

                Logger.Info(DEBUG_TAG, $"Next step for firmware upgrade is: {currentFirmwareUpgradeState}");
                StateChanged?.Invoke(this, new GunhildFirmwareStateEventArgs(currentFirmwareUpgradeState));
            }

            // Reached on normal exit; cancelling the extended-execution source lets a waiting
            // ExecuteExtendedExecution return early.
            this.currentFirmwareUpgradeState = SmpFirmwareState.Idle;
            extendedExecutionCancellationSource.Cancel();
        }

        /// <summary>
        /// Cancels the loop token, aborts any upload in progress and releases the
        /// extended-execution wait; it is called from Cancel, Cleanup and the fault continuation,
        /// so it runs more than once in some paths.
        /// </summary>
        protected void StopFirmwareUpgrade()
        {
            Logger.Info(DEBUG_TAG, $"Stopping firmware upgrade");

            this.cancellationTokenSource.Cancel();
            this.SmpCommunicator.CancelUploadFirmware();
            this.currentFirmwareUpgradeState = SmpFirmwareState.Idle;
            extendedExecutionCancellationSource.Cancel();
        }

        /// <summary>
        /// Returns true only when the full ExtendedExecutionSeconds elapsed; zero or negative
        /// seconds, or an already cancelled source, skip the wait. A stored background failure is
        /// thrown even after a completed wait.
        /// </summary>
        protected async Task<bool> ExecuteExtendedExecution()
        {
            bool extendedExecutionTimerResult = false;

            if (ExtendedExecutionSeconds > 0 && !extendedExecutionCancellationSource.Token.IsCancellationRequested)
            {

                Logger.Info(DEBUG_TAG, $"Executing extended execution ({ExtendedExecutionSeconds}s)");

                try
                {
                    Logger.Debug(DEBUG_TAG, $"Extended execution time detected -- initiate wait for {ExtendedExecutionSeconds}s");
                    await Task.Delay(TimeSpan.FromSeconds((double)ExtendedExecutionSeconds), extendedExecutionCancellationSource.Token);
                    Logger.Info(DEBUG_TAG, "Done waiting for extended execution time!");
                    extendedExecutionTimerResult = true;
                }
                catch (TaskCanceledException)
                {
                    Logger.Info(DEBUG_TAG, "Extended execution was cancelled");
                    extendedExecutionTimerResult = false;
                }
                catch (Exception exception)
                {
                    Logger.Warn(DEBUG_TAG, $"Ops -- exception while waiting for extended execution, cause: {exception.Message}", exception);
                    extendedExecutionTimerResult = false;
                }
            }
            else
            {
                Logger.Debug(DEBUG_TAG, $"No executing extended execution since time is: {ExtendedExecutionSeconds}s) or CancelRequested: {extendedExecutionCancellationSource.IsCancellationRequested}");
            }

            if (sessionException != null)
            {
                throw sessionException;
            }

            return extendedExecutionTimerResult;
        }

        private async Task ActOnCurrentFirmwareState(byte[] fileData)
        {
            if (this.firmwareFile == null) return;

            switch (this.currentFirmwareUpgradeState)
            {
                // Raises FotaTransferStarted before the upload so listeners see the start even if
                // the upload then stops early.
                case SmpFirmwareState.Upload:
                    this.FotaTransferStarted?.Invoke(this, new FotaSessionStartedEventArgs());
                    {
                        bool uploadComplete = await this.SmpCommunicator.UploadFirmware(fileData);

                        // A false result from UploadFirmware is treated as a cancelled upload; the
                        // report then carries the byte counts from the last progress event rather
                        // than the file length.
                        if (uploadComplete == false)
                        {
                            Logger.Info(DEBUG_TAG, "Upload Cancelled, ending session");
                            if (latestFirmwareUpgradeProgress != null)
                            {
                                this.CreateLockReport(new FirmwareTransferLockReport(firmwareFile.Name, latestFirmwareUpgradeProgress.BytesTotal, latestFirmwareUpgradeProgress.BytesTransfered, FirmwareTransferStatus.TransferOngoing));
                            }
                            else
                            {
                                Logger.Warn(DEBUG_TAG, "No existing firmware progress existed when preparing report.");
                            }
                        }
                        else
                        {
                            Logger.Info(DEBUG_TAG, "Firmware upload is complete, time for next state");
                            this.CreateLockReport(new FirmwareTransferLockReport(firmwareFile.Name, fileData.Length, fileData.Length, FirmwareTransferStatus.TransferComplete));
                        }
                    }
                    break;

                case SmpFirmwareState.Test:
                    // Reaching Test means the transfer finished, so installation start is reported
                    // and FotaTransferComplete is raised before the test command is sent.
                    this.CreateLockReport(new FirmwareTransferLockReport(firmwareFile.Name, fileData.Length, fileData.Length, FirmwareTransferStatus.InstallationStarted));

                    this.FotaTransferComplete?.Invoke(this, new FotaSessionTransferCompleteEventArgs()
                    {
                        Firmware = firmwareFile.Name,
                        Result = true
                    });
                    await this.SmpCommunicator.TestFirmware(fileData);
                    Logger.Info(DEBUG_TAG, "Firmware test is complete, time for next state");
                    break;

                case SmpFirmwareState.Reset:
                    // Logout is skipped because the device reboots; the loop then ends because
                    // Reset is one of its exit states.
                    this.SkipLogout = true;
                    await this.SmpCommunicator.RebootDevice();
                    Logger.Info(DEBUG_TAG, "Device reboot is initiated, time time to end session");
                    break;

                case SmpFirmwareState.Confirm:
                    await this.SmpCommunicator.ConfirmFirmware(fileData);
                    // Extends the loop so the following Installed state is still acted on,
                    // whatever end state the session was created with.
                    this.endAfterState = SmpFirmwareState.Installed;

                    Logger.Info(DEBUG_TAG, "Firmware confirmed is complete, time for next state");
                    break;

                case SmpFirmwareState.Installed:
                    // Reports completion, raises FirmwareInstalled, then refreshes the stored lock
                    // versions from the device information values.
                    this.CreateLockReport(new FirmwareTransferLockReport(firmwareFile.Name, fileData.Length, fileData.Length, FirmwareTransferStatus.InstallationCompleted));

                    Logger.Info(DEBUG_TAG, "Found firmware as Installed, shutting down session");
                    this.FirmwareInstalled?.Invoke(this, new FotaSessionFirmwareInstalledEventArgs(firmwareFile.Name, true));
                    await this.UpdateLockSoftwareVersion();
                    break;

                default:
                    Logger.Error(DEBUG_TAG, $"Unhandled FirmwareState: {this.currentFirmwareUpgradeState}");
                    // An unknown state cancels the loop token, so the loop exits after this pass
                    // instead of acting on it.
                    this.cancellationTokenSource.Cancel();
                    break;
            }
        }

        /// <summary>
        /// Stores the device's firmware revision as the lock's software version and its software
        /// revision as the bootloader version, then sends one report for each.
        /// </summary>
        private async Task UpdateLockSoftwareVersion()
        {
            Lock lockObject = await this.GetLockObject();

            SoftwareVersion newVersion = DeviceInformationCommunicator.FirmwareRevision;
            SoftwareVersion newSdkVersion = DeviceInformationCommunicator.SoftwareRevision;

            Logger.Info(DEBUG_TAG, $"Updating Lock-object with new firmware version: {lockObject.SoftwareVersion} -> {newVersion}, SDK version: {lockObject.BootloaderVersion} -> {newSdkVersion}");

            lockObject.SoftwareVersion = newVersion;
            lockObject.BootloaderVersion = newSdkVersion;

            await this.modelManager.StoreLock(lockObject);

            this.CreateLockReport(new SoftwareVersionLockReport()
            {
                SoftwareVersionMajor = newVersion.Major,
                SoftwareVersionMinor = newVersion.Minor,
                SoftwareVersionRevision = newVersion.Revision
            });

            this.CreateLockReport(new BootloaderVersionLockReport()
            {
                Major = newSdkVersion.Major,
                Minor = newSdkVersion.Minor,
                Revision = newSdkVersion.Revision
            });
        }

        private byte[] GetFirmwareFileData()
        {
            if (this.firmwareFile == null)
            {
                Logger.Info(DEBUG_TAG, "No assinged FirmwareFile, unable to do Firmware Upgrade");
                throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareFileNotAvailable);
            }

            if (!this.firmwareFile.HasDownloadedContent || this.firmwareFile.FileContent == null)
            {
                Logger.Warn(DEBUG_TAG, "No FirmwareFile Content, unable to do Firmware Upgrade");
                throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareFileNotAvailable);
            }

            // The content is stored as Base64; a malformed string makes FromBase64String throw,
            // which faults the background upgrade.
            byte[] firmwareData = Convert.FromBase64String(this.firmwareFile.FileContent.Content);

            // Files larger than 466944 bytes are rejected before any state is read from the
            // device.
            if (firmwareData.Length > 466944)
            {
                Logger.Warn(DEBUG_TAG, $"FirmwareFile too large for device");
                throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareFileNotSupported, "Firmware file too large");
            }

            return firmwareData;
        }

        /// <summary>
        /// Runs for every progress event from the SMP communicator while the session is subscribed.
        /// </summary>
        private void SmpCommunicator_FirmwareUpgradeProgressChanged(object sender, FirmwareUpgradeProgressChangedEventArgs e)
        {
            // The ETA calculator is updated before the event is raised, so the ETR sent with each
            // progress event already includes this step.
            this.EtaCalculator.Update(e.BytesTransfered, e.BytesTotal);

            // Only the first progress event of a transfer sends a TransferOngoing report; later
            // events just replace the stored progress.
            if (latestFirmwareUpgradeProgress == null && firmwareFile != null)
            {
                this.CreateLockReport(new FirmwareTransferLockReport(firmwareFile.Name, e.BytesTotal, e.BytesTransfered, FirmwareTransferStatus.TransferOngoing));
            }

            latestFirmwareUpgradeProgress = e;

            Logger.Info(DEBUG_TAG, $"Data transfer progress: {e.PercentComplete}%, estimate time for completion: {this.EtaCalculator.ETR}");

            this.FotaUpgradeProgressChanged?.Invoke(this, new FotaSessionTransferProgressEventArgs(e.BytesTotal, e.BytesTransfered, e.PercentComplete, this.EtaCalculator.ETR));
        }
    }
}
