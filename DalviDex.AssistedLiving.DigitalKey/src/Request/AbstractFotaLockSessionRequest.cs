using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Base request for single lock sessions that may transfer firmware to the lock over the air
    /// (B3FOTA / DFU). A FOTA capable session is handed the firmware file and its FOTA events are
    /// followed; the outcome is put on the response.
    /// </summary>
    public abstract class AbstractFotaLockSessionRequest<R> : AbstractLockSingleSessionRequest<R> where R : B3FotaResponse, new()
    {
        private readonly string DEBUG_TAG;

        /// <summary>
        /// The firmware to transfer. When not set, the newest cached FOTA firmware that fits the
        /// lock is used (see <see cref="GetFotaFirmwareRequest"/>).
        /// </summary>
        public FirmwareFile FotaFirmwareFile { get; set; }

        /// <summary>
        /// Occurs when the firmware transfer progresses.
        /// </summary>
        public event EventHandler<FotaTransferRequestProgressEventArgs> FotaTransferProgress;

        /// <summary>
        /// Set when a session of this request started a firmware transfer.
        /// </summary>
        internal bool FotaDidStart { get; private set; }

        /// <summary>
        /// Set when a session of this request completed the firmware transfer.
        /// </summary>
        internal bool TransferCompleted { get; private set; }

        /// <summary>
        /// Set when the lock reported the firmware as installed.
        /// </summary>
        internal bool FotaFirmwareInstalled { get; private set; }

        /// <summary>
        /// Set when the lock reported the firmware as installed before a transfer was completed.
        /// </summary>
        internal bool FotaFirmwareAlreadyApplied { get; private set; }

        protected AbstractFotaLockSessionRequest(string lockId) : base(lockId)
        {
            DEBUG_TAG = $"{LockId} - AbstractFotaLockSessionRequest";
        }

        /// <summary>
        /// Hands a FOTA capable session its firmware and follows its FOTA events while it runs.
        /// </summary>
        internal override async Task<bool> RunSession(AbstractSession session)
        {
            IFotaLockSession fotaSession = session as IFotaLockSession;
            if (fotaSession == null)
            {
                return await base.RunSession(session);
            }

            FirmwareFile firmwareFile = FotaFirmwareFile ?? await GetFotaFirmware();
            if (firmwareFile != null)
            {
                // The sessions read the content, so it is loaded before the session gets the file.
                if (firmwareFile.HasDownloadedContent)
                {
                    await firmwareFile.LoadContent(Core.DigitalKeyManager.Model);
                }
                Logger.Info(DEBUG_TAG, $"Using FOTA firmware {firmwareFile}");
                fotaSession.SetFirmwareFile(firmwareFile);
            }

            fotaSession.FotaTransferStarted += FotaSession_FotaTransferStarted;
            fotaSession.FotaUpgradeProgressChanged += FotaSession_FotaUpgradeProgressChanged;
            fotaSession.FotaTransferComplete += FotaSession_FotaTransferComplete;
            fotaSession.FirmwareInstalled += FotaSession_FirmwareInstalled;
            try
            {
                return await base.RunSession(session);
            }
            finally
            {
                fotaSession.FotaTransferStarted -= FotaSession_FotaTransferStarted;
                fotaSession.FotaUpgradeProgressChanged -= FotaSession_FotaUpgradeProgressChanged;
                fotaSession.FotaTransferComplete -= FotaSession_FotaTransferComplete;
                fotaSession.FirmwareInstalled -= FotaSession_FirmwareInstalled;
            }
        }

        /// <summary>
        /// The FOTA events are detached in <see cref="RunSession"/>; nothing is left to undo here.
        /// </summary>
        internal override Task DestroyLockSession(AbstractSession session)
        {
            return Task.CompletedTask;
        }

        protected override async Task<R> CreateResponse()
        {
            R response = await base.CreateResponse();
            response.FotaDidStart = FotaDidStart;
            response.FotaTransferCompleted = TransferCompleted;
            response.FotaFirmwareAlreadyApplied = FotaFirmwareAlreadyApplied;
            return response;
        }

        /// <summary>
        /// Newest cached FOTA firmware that fits the lock, or null when there is none.
        /// </summary>
        private async Task<FirmwareFile> GetFotaFirmware()
        {
            var fotaFirmwareRequest = new GetFotaFirmwareRequest
            {
                Token = Token,
                LockId = LockId
            };
            fotaFirmwareRequest.SetExecutingCore(Core);
            GetFirmwareResponse fotaFirmwareResponse = await fotaFirmwareRequest.Process();
            return fotaFirmwareResponse.FirmwareFile;
        }

        private void FotaSession_FotaTransferStarted(object sender, FotaSessionStartedEventArgs e)
        {
            Logger.Info(DEBUG_TAG, "FOTA transfer started");
            FotaDidStart = true;
        }

        private void FotaSession_FotaUpgradeProgressChanged(object sender, FotaSessionTransferProgressEventArgs e)
        {
            FotaTransferProgress?.Invoke(this, new FotaTransferRequestProgressEventArgs(e.PercentComplete, e.EstimatedTimeRemaining));
        }

        private void FotaSession_FotaTransferComplete(object sender, FotaSessionTransferCompleteEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"FOTA transfer of {e.Firmware} complete, result: {e.Result}");
            TransferCompleted = e.Result;
        }

        private void FotaSession_FirmwareInstalled(object sender, FotaSessionFirmwareInstalledEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"FOTA firmware {e.Firmware} installed, result: {e.Success}");
            if (e.Success)
            {
                // Installed without a completed transfer of ours: the lock already had this firmware.
                FotaFirmwareAlreadyApplied = !TransferCompleted;
                FotaFirmwareInstalled = true;
            }
        }
    }
}
