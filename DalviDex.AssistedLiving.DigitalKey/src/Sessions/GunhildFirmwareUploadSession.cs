/*
 * Runs a firmware-over-the-air upgrade on a lock once the base session has authenticated, and
 * reports its progress as session status text. The authenticated step starts the upgrade and waits
 * for the extended execution to end. It then uses the upgrade state shared with the base class to
 * decide whether the run counts as finished. The upgrade is stopped before any error is thrown.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Settings;
using SharedResources.Resources;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Gunhild;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild;
using DalviDex.AssistedLiving.DigitalKey.Extensions;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal class GunhildFirmwareUploadSession :
        AbstractGunhildFotaLockSession
    {
        private readonly string DEBUG_TAG;

        public GunhildFirmwareUploadSession(
            BleCentralSessionTransport transport,
            DfuSessionTransport dfuTransport,
            DeviceInformationSessionTransport deviceInformationTransport,
            string lockId,
            IDigitalKeyAuthorization authentication,
            ISettingsManager settings,
            SharedCore.Analytics.IAnalytics analytics,
            ModelManager model,
            IBluetoothManager bluetoothManager,
            SmpFirmwareState endAtState,
            SmpFirmwareState? initialExpectedState = null)
            : base(
                transport,
                dfuTransport,
                deviceInformationTransport,
                lockId,
                authentication,
                settings,
                analytics,
                model,
                bluetoothManager,
                endAtState,
                initialExpectedState)
        {
            DEBUG_TAG = lockId + " - GunhildFirmwareUploadSession";
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            Logger.Info(DEBUG_TAG, "Starting Fota session!");
            UpdateSessionStatus(SharedResource.TextReadingFirmwareStatus, false);

            // Start actual firmware upgrade
            await StartFirmwareUpgradeAsync();

            // True only when the extended execution ran to its end. A false value is checked below
            // against the upgrade state before it counts as a failure.
            var finishedWithoutInterrupts = await ExecuteExtendedExecution();

            Logger.Debug(
                DEBUG_TAG,
                $"Authentication session over (finishedWithoutInterrupts = {finishedWithoutInterrupts})");
            if (!finishedWithoutInterrupts)
            {
                Logger.Info(
                    DEBUG_TAG,
                    $"Current state is: {currentFirmwareUpgradeState}, EndState is {endAfterState}");
                // An interruption is forgiven when the upgrade already reached the requested end
                // state or fell back to Idle. For example, if the current state equals
                // endAfterState when the link drops, the session still completes normally.
                if (currentFirmwareUpgradeState == endAfterState ||
                    currentFirmwareUpgradeState == SmpFirmwareState.Idle)
                {
                    finishedWithoutInterrupts = true;
                }
            }

            // This runs on every path, including the failing ones, so the upgrade is stopped
            // before an exception leaves this method.
            StopFirmwareUpgrade();
            if (!finishedWithoutInterrupts)
            {
                // A user cancel is reported as Cancelled, and any other break is reported as a
                // lost Bluetooth connection.
                if (IsCancelled)
                    throw new SharedCoreException(SharedCoreErrorCode.Cancelled);
                else
                    throw new DigitalKeyException(
                        DigitalKeyErrorCode.BluetoothConnectionLost,
                        "FOTA-session was interrupted");
            }
        }

        internal override async Task SetSettingsUpStatus(bool isRetry, int nbrOfAttemptsLeft)
        {
            var status = string.Empty;

            var lockObj = await GetLockObject();

            // Locks that need a manual wake-up show their wake-up description first, then a blank
            // line, with the connecting text below it.
            if (lockObj.ManualWakeUp)
            {
                status = lockObj.WakeUp.GetWakeUpDescription() + Environment.NewLine + Environment.NewLine;
            }

            // The first attempt and retries show different texts, and the count of attempts left
            // is not used.
            status += !isRetry ? SharedResource.TextConnectingToLock : SharedResource.TextConnectingAgain;

            UpdateSessionStatus(status);
        }

        protected override Task ExecutePreAuthenticatedSession()
        {
            return Task.CompletedTask;
        }

        protected override Task<bool> Cleanup(SessionCleanupBehaviour behavior = SessionCleanupBehaviour.Gracefully)
        {
            return base.Cleanup(behavior);
        }
    }
}
