using SharedCore.Analytics;
using SharedCore.Logging;
using SharedCore.Settings;
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    /// <summary>
    /// Lock session that applies any pending B3FOTA firmware upgrade
    /// </summary>
    internal class TyraB3FotaApplySession : AbstractTyraFotaLockSession
    {
        /// <summary>
        /// The debug tag for logging
        /// </summary>
        private readonly string DEBUG_TAG;

        /// <summary>
        /// Released once the apply is done, which ends the 40 s wait in
        /// ExecuteAuthenticatedSession.
        /// </summary>
        private readonly AutoResetEvent waitForApplyComplete = new AutoResetEvent(false);

        /// <summary>
        /// Error raised while applying the firmware, if any
        /// </summary>
        private Exception applyException;

        internal TyraB3FotaApplySession(AbstractTransport transport, string lockId, IAssistedLivingAuthorization authorization, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager) : base(transport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            this.DEBUG_TAG = lockId + " - TyraB3FotaApplySession";
            Logger.Info(this.DEBUG_TAG, "Created!");

            // Transfer complete also fires when B3fotaStart finds the lock already holds the whole
            // image, so this session applies the firmware straight away.
            FotaTransferComplete += TyraB3fotaApplySession_OnB3fotaTransferComplete;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                FotaTransferComplete -= TyraB3fotaApplySession_OnB3fotaTransferComplete;
            }

            base.Dispose(disposing);
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            Logger.Info(this.DEBUG_TAG, "Executing B3FOTA Apply session!");

            // start B3FOTA
            await B3fotaStart();

            // wait for firmware to apply
            var success = await Task.Run(() =>
            {
                Logger.Info(DEBUG_TAG, $"Waiting for firmware to apply...");
                // WaitOne returns false on timeout, so true here means the timeout was reached,
                // not success.
                return !this.waitForApplyComplete.WaitOne(40000);
            });

            if (this.applyException != null)
            {
                ExceptionDispatchInfo.Capture(this.applyException).Throw();
            }

            if (success)
            {
                Logger.Warn(DEBUG_TAG, $"Waiting for firmware to apply timed out!");
            }
            else
            {
                Logger.Info(DEBUG_TAG, $"Firmware to apply complete!");
            }
        }

        /// <summary>
        /// Event that fires when Tyra-transport is done distributing firmware
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Event args</param>
        private void TyraB3fotaApplySession_OnB3fotaTransferComplete(object sender, FotaSessionTransferCompleteEventArgs e)
        {
            // The apply runs on a background task so the transfer-complete handler returns at
            // once.
            Task.Run(async () =>
            {
                // the session cannot be stopped at this point
                // instead its an action item for the installed firmware

                await OnFirmwareInstalled(new FotaSessionFirmwareInstalledEventArgs(e.Firmware, e.Result));
            });
        }

        protected override async Task OnFirmwareInstalled(FotaSessionFirmwareInstalledEventArgs fotaSessionFirmwareInstalledEventArgs)
        {
            Logger.Info(this.DEBUG_TAG, $"Transfer complete action; apply!");

            try
            {
                if (firmwareFile == null)
                {
                    throw new InvalidOperationException("Missing FirmwareFile after installation");
                }
                // TX done -- apply!
                UpdateSessionStatus(SharedResources.Resources.SharedResource.OngoingFirmwareUpgradeDataTransfer, false);

                // B3 apply
                await Communicator.B3fotaApplyFirmware(SyncId, firmwareFile.ContentType);

                // Check if we have updated the softwareversion
                var newVersion = FirmwareHelpers.ExtractFirmwareVersion(firmwareFile);

                // We should update the soft-version if we updated the new bootloader or the entire bundle
                if (firmwareFile.ContentType == FirmwareContentType.BootloaderBundledFirmware || firmwareFile.ContentType == FirmwareContentType.BootloaderOnly)
                {
                    // Update the SoftwareVersion from firmware-file
                    var updatelock = await GetLockObject();
                    Logger.Info(DEBUG_TAG, $"Updating Lock-object with new SoftwareVersion: {updatelock.SoftwareVersion} -> {newVersion}");
                    updatelock.SoftwareVersion = newVersion;
                    await modelManager.StoreLock(updatelock);

                    CreateLockReport(new SoftwareVersionLockReport()
                    {
                        LockId = this.RenritoObjectId,
                        SoftwareVersionMajor = newVersion.Major,
                        SoftwareVersionMinor = newVersion.Minor,
                        SoftwareVersionRevision = newVersion.Revision,
                    });
                }

                // fire event about the upgrade process
                CreateLockReport(new B3FotaFirmwareAppliedLockReport()
                {
                    FirmwareAppliedStatus = fotaSessionFirmwareInstalledEventArgs.Success ? 0 : 3,
                    SyncId = firmwareFile.Name,
                    LockId = this.RenritoObjectId
                });

                SkipLogout = false;

                // Signalled before the base event so the waiting session can go on; if an
                // exception is thrown earlier, the waiter is signalled from the catch block.
                this.waitForApplyComplete.Set();

                await base.OnFirmwareInstalled(fotaSessionFirmwareInstalledEventArgs);
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Failed B3FOTA FW-apply! Ex: {ex}", ex);
                this.applyException = ex;
                this.waitForApplyComplete.Set();
            }
        }
    }
}
