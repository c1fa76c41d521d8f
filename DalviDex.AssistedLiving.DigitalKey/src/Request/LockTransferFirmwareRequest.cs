/*
 * Loads a firmware file's content, checks the target lock's protocol, and opens a bootloader
 * session that transfers the firmware. Progress events from that session are passed on to this
 * request's own subscribers. CreateLockSession attaches the relay handler to the new session, and
 * DestroyLockSession detaches it, so both must be called on the same session object. The request
 * reports itself as not cancellable, and disposing it clears any outside subscribers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.Bluetooth.Transport;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    internal class LockTransferFirmwareRequest : AbstractLockSingleSessionRequest<Response.LockUpgradeFirmwareResponse>
    {
        /// <summary>
        /// Set once in the constructor from LockId, so every log line from this request names its
        /// lock.
        /// </summary>
        private readonly String DEBUG_TAG;
        public event Action<int, TimeSpan> OnProgressChange;

        public LockTransferFirmwareRequest(String lockId, FirmwareFile firmwareFile) : base(lockId) {
            this.DEBUG_TAG = this.LockId + " - LockTransferFirmwareRequest";
            FirmwareFile = firmwareFile;
        }

        public FirmwareFile FirmwareFile { get; }

        public override bool IsCancellable() {
            return false;
        }

        internal override async Task<AbstractSession> CreateLockSession(AbstractTransport transport, Lock lockObject) {
            // Get the firmware-content
            await FirmwareFile.LoadContent(Core.DigitalKeyManager.Model);
            // Checked after LoadContent, so a load that leaves no content stops the request before
            // the transport is used.
            if (FirmwareFile.FileContent == null) {
                throw new DigitalKeyException("Missing FirmwareContent");
            }

            Logger.Info(DEBUG_TAG, $"Creating lock-session for the actual transfer/upgrade lock {lockObject}, assuming it's in boot-mode...");
            // Only Tyra and Harald (bootloader locks) fall through to the bootloader session. Gunhild locks need
            // their own request, and any other protocol is refused before the transport is used.
            switch (lockObject.Protocol) {
                case LockProtocolType.Tyra:
                case LockProtocolType.Harald:
                    break;
                case LockProtocolType.Gunhild:
                    throw new NotSupportedException("Gunhild firmware transfer not suppored by this Request, plase use LockTransferFirmwareGunhildRequest");
                default: {
                    Logger.Warn(DEBUG_TAG, $"No firmware transfer session could be created...");
                    throw new DigitalKeyException(DigitalKeyErrorCode.Unknown, $"Invalid/unsupported lock protocol ({lockObject.Protocol.ToString()})");
                }             
            }

            // The firmware file passed here is the one whose content was just loaded and checked
            // above.
            var session = new BootloaderSession(transport, FirmwareFile, Core.Settings, Core.Analytics);
            session.OnProgressChange += LockTransferFirmwareRequest_OnProgressChange;
            return session;
        }

        internal override Task DestroyLockSession(AbstractSession session) {
            ((BootloaderSession)session).OnProgressChange -= LockTransferFirmwareRequest_OnProgressChange;
            return Task.CompletedTask;
        }

        internal override void CreateSessionFailedReport(Exception exception) {

        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Drops every handler attached from outside, so the disposed request keeps no
                // references to subscribers.
                this.OnProgressChange = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Passes the percentage and remaining time on unchanged; with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        private void LockTransferFirmwareRequest_OnProgressChange(int percentageComplete, TimeSpan timeLeft) {
            this.OnProgressChange?.Invoke(percentageComplete, timeLeft);
        }
    }
}
