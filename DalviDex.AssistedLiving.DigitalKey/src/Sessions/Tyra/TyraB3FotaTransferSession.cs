/*
 * Runs the transfer half of B3FOTA. After authentication it starts the sync, and while the base
 * class reports B3FOTA as active it waits out the extended execution time; during that wait the
 * base class handlers answer the lock's data requests. It then stops the sync and turns the way
 * the wait ended into success or an exception. A wait cut short by the transfer-complete event
 * counts as success, and any other interruption becomes a cancellation or a lost-connection error.
 */
using SharedCore.Analytics;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Settings;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    internal class TyraB3fotaTransferSession : AbstractTyraFotaLockSession
    {
        /// <summary>
        /// The debug tag for logging
        /// </summary>
        private readonly string DEBUG_TAG;

        internal TyraB3fotaTransferSession(AbstractTransport transport, string lockId, IAssistedLivingAuthorization authorization, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager) : base(transport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            this.DEBUG_TAG = lockId + " - TyraB3fotaTransferSession";
            Logger.Info(this.DEBUG_TAG, "Created!");
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            Logger.Info(this.DEBUG_TAG, "Executing B3FOTA Tx session!");

            // start B3FOTA
            var success = await B3fotaStart();
            // B3fotaStart also returns true when it stops early for a changed sync id or finds the
            // firmware already applied. False means the setting is off, the lock lacks support, an
            // earlier transfer was skipped, there is no firmware, or the start threw.
            if (!success)
            {
                Logger.Info(this.DEBUG_TAG, "Failed starting B3FOTA!");
                throw new Exception("Failed starting TX-session");
            }

            // "wait" if operation ongoing
            if (IsB3fotaActive())
            {
                // authorization session is over -- must execute FOTA workload -- wait here...
                Logger.Debug(DEBUG_TAG, $"Authentication session over -- any wait?");
                bool finishedWithoutInterrupts = await ExecuteExtendedExecution();
                Logger.Debug(DEBUG_TAG, $"Authentication session over (finishedWithoutInterrupts = {finishedWithoutInterrupts})");

                // check if the lock-session is simply terminated due to complete transfer or error
                if (finishedWithoutInterrupts == false && GetSessionB3fotaState() == B3FotaSessionState.TRANSFER_COMPLETE)
                {
                    // The transfer-complete handler cancels the wait token, so the delay throws
                    // and ExecuteExtendedExecution returns false; the state check counts that as
                    // success.
                    finishedWithoutInterrupts = true;
                }

                // stop bfota
                await B3fotaStop();

                // check if something bad occurred
                if (!finishedWithoutInterrupts)
                {
                    if (IsCancelled)
                    {
                        throw new SharedCoreException(SharedCoreErrorCode.OperationCancelled);
                    }
                    else
                    {
                        throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionLost, "TX-FOTA-session was interrupted");
                    }
                }
            }
        }

        protected override Task<bool> Cleanup(SessionCleanupBehaviour behavior = SessionCleanupBehaviour.Gracefully)
        {
            // Whatever behaviour the caller passes in is ignored, and cleanup always runs brute
            // force.
            return base.Cleanup(SessionCleanupBehaviour.BruteForce);
        }
    }
}
