/*
 * Runs one lock-control command (lock, unlock, arrive or leave) on an authenticated connection and
 * waits for the lock to report the result through an event. ExecuteAuthenticatedSession first
 * tries a background firmware transfer and then sends the command. It then blocks for up to 20
 * seconds on a wait handle, which the LockControlledFinished handler sets after storing the event
 * args and the battery readings. A disconnect cancels that wait through a token source. Once a
 * result is in, the session creates a success or failure report, uploads counters and lock
 * information, and finishes the firmware-upgrade handling.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Gunhild;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using SharedCore.Logging;
using SharedCore.Settings;
using Resources = SharedResources.Resources;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using SharedCore.Analytics;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild
{
    internal class GunhildLockControlSession : AbstractGunhildFotaLockSession
    {
        private readonly string DEBUG_TAG;

        private const int MaxLockLogsToRead = 10;

        /// <summary>
        /// Set by the lock-controlled handler and waited on after the command is sent. Nothing here
        /// resets it, so one session instance handles one result.
        /// </summary>
        private readonly ManualResetEventSlim lockControlledEventReceived = new ManualResetEventSlim(false);
        /// <summary>
        /// Cancelled from OnConnectionDisconnected. This makes the pending wait throw
        /// OperationCanceledException, so a lost link ends as BluetoothConnectionLost instead of
        /// running out the 20-second timeout.
        /// </summary>
        private readonly CancellationTokenSource lockControlledEventCancellationTokenSource = new CancellationTokenSource();

        private readonly GunhildLockControlType lockControlType;
        /// <summary>
        /// Written by the event handler before the wait handle is set. It is still null after the
        /// wait only if no result was stored.
        /// </summary>
        private DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Gunhild.LockControlledFinishedEventArgs lockControlResult;

        internal GunhildLockControlSession(
            BleCentralSessionTransport transport,
            DfuSessionTransport dfuTransport,
            DeviceInformationSessionTransport deviceInformationTransport,
            string lockId,
            GunhildLockControlType lockControlType,
            IDigitalKeyAuthorization authorization,
            ISettingsManager settings,
            IAnalytics analytics,
            ModelManager model,
            DalviDex.Bluetooth.Interfaces.IBluetoothManager bluetoothManager)
            : base(
                transport,
                dfuTransport,
                deviceInformationTransport,
                lockId,
                authorization,
                settings,
                analytics,
                model,
                bluetoothManager,
                DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor.SmpFirmwareState.Test
            )
        {
            this.lockControlType = lockControlType;
            this.DEBUG_TAG = lockId + " - GunhildLockControlSession";

            // Subscribed before any command is sent, so a result event cannot arrive without a
            // handler. Dispose(true) removes the handler.
            GunhildCommunicator.LockControlledFinished += GunhildCommunicator_OnLockControlled;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GunhildCommunicator.LockControlledFinished -= GunhildCommunicator_OnLockControlled;
            }
            base.Dispose(disposing);
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            Logger.Debug(DEBUG_TAG, "Executing authenticated session");

            // Firmware-transfer failures of the three caught exception types are only logged, so
            // the lock command below still runs.
            await this.HandleBackgroundFirmwareTransfer();

            // Picks the command and status text from the requested type. An undefined enum value
            // throws here, before anything is sent to the lock.
            switch (this.lockControlType)
            {
                case GunhildLockControlType.Lock:
                    this.UpdateSessionStatus(Resources.SharedResource.Locking, progress: -1);
                    await this.GunhildCommunicator.Lock();
                    break;

                case GunhildLockControlType.Unlock:
                    this.UpdateSessionStatus(Resources.SharedResource.Unlocking, progress: -1);
                    await this.GunhildCommunicator.Unlock();
                    break;

                case GunhildLockControlType.Arrive:
                    this.UpdateSessionStatus(Resources.SharedResource.Registrating, progress: -1);
                    await this.GunhildCommunicator.RegisterArrive();
                    break;

                case GunhildLockControlType.Leave:
                    this.UpdateSessionStatus(Resources.SharedResource.Registrating, progress: -1);
                    await this.GunhildCommunicator.RegisterLeave();
                    break;

                default:
                    throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.BluetoothInvalidParameter, "Invalid lock control type: " + lockControlType.ToString());
            }


            Logger.Info(DEBUG_TAG, "Awaiting lock control event!");

            try
            {
                // The blocking Wait runs on a thread-pool thread, so the awaiting caller is not
                // blocked. Wait returns false on timeout, and the negation turns that into "timed
                // out".
                var lockControlledEventTimedOut = await Task.Run( () => 
                        !this.lockControlledEventReceived.Wait(TimeSpan.FromSeconds(20), this.lockControlledEventCancellationTokenSource.Token)
                );
 
                if (lockControlledEventTimedOut)
                {
                    Logger.Warn(DEBUG_TAG, "Timeout while waiting for lockcontrolevent, abort....");
                    // The error carries the control type as its integer value.
                    throw new DalviDex.AssistedLiving.DigitalKey.Exceptions.DigitalKeyException(DalviDex.AssistedLiving.DigitalKey.Exceptions.DigitalKeyErrorCode.BluetoothLockControlEventFailed, (int)this.lockControlType);
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Warn(DEBUG_TAG, "Connection lost while waiting for lockcontrolevent, abort....");
                throw new DalviDex.AssistedLiving.DigitalKey.Exceptions.DigitalKeyException(DalviDex.AssistedLiving.DigitalKey.Exceptions.DigitalKeyErrorCode.BluetoothConnectionLost);
            }

                // A completed wait without a stored result becomes a type-specific error: Unlock
                // and Lock have their own codes, while Arrive and Leave share the generic one.
                if (this.lockControlResult == null)
                {
                    if (this.lockControlType == GunhildLockControlType.Unlock)
                    {
                        throw new DalviDex.AssistedLiving.DigitalKey.Exceptions.DigitalKeyException(DalviDex.AssistedLiving.DigitalKey.Exceptions.DigitalKeyErrorCode.BluetoothLockControlUnlockFailed);
                    }
                    else if (this.lockControlType == GunhildLockControlType.Lock)
                    {
                        throw new DalviDex.AssistedLiving.DigitalKey.Exceptions.DigitalKeyException(DalviDex.AssistedLiving.DigitalKey.Exceptions.DigitalKeyErrorCode.BluetoothLockControlLockFailed);
                    }
                    else
                    {
                        throw new DalviDex.AssistedLiving.DigitalKey.Exceptions.DigitalKeyException(DalviDex.AssistedLiving.DigitalKey.Exceptions.DigitalKeyErrorCode.BluetoothLockControlFailed);
                    }
                }

                // Only Success chooses between a typed lock report and a communication-failed
                // report. Both paths go on to read counters and lock information.
                if (this.lockControlResult.Success)
                {
                    switch (this.lockControlType)
                    {
                        case GunhildLockControlType.Unlock:
                        this.UpdateSessionStatus(Resources.SharedResource.UpdatingLogsOKToOpen);
                        this.CreateLockReport(new UnlockedLockReport());
                        break;
                    case GunhildLockControlType.Lock:
                        this.CreateLockReport(new LockedLockReport());
                        break;
                    case GunhildLockControlType.Arrive:
                        this.CreateLockReport(new ArrivedLockReport());
                        break;
                    case GunhildLockControlType.Leave:
                        this.CreateLockReport(new WentLockReport());
                        break;
                    default:
                        break;
                    }
                }
                else
                {
                    this.CreateCommunicationFailedReport();
                }

                // Both reads swallow timeout, DigitalKey and Bluetooth errors and set SkipLogout
                // instead of failing the session.
                await this.ReadAndReportCounters();
                await this.ReadAndReportLockInformation();

                // currentFirmwareUpgradeState comes from the base class. Extended execution runs
                // only in the Upload state, and always before the upgrade is stopped.
                if (currentFirmwareUpgradeState == DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor.SmpFirmwareState.Upload)
                {
                    await ExecuteExtendedExecution();
                }

                // Reached only when no earlier step threw.
                this.StopFirmwareUpgrade();
        }

        /// <summary>
        /// Stores the result and copies the no-load and loaded voltages into
        /// extractedLockInformation. The same two values fill both the battery fields and the
        /// battery-resistor fields.
        /// </summary>
        private void GunhildCommunicator_OnLockControlled(object sender, DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Gunhild.LockControlledFinishedEventArgs e)
        {
            Logger.Info(
                DEBUG_TAG,
                string.Format(
                    "Received lock controlled event with Command Status Success == {0}, Bad battery == {1}",
                    e.Success,
                    e.BadBattery
                )
            );

            Logger.Info(
                DEBUG_TAG,
                $"Lock reports BatteryBefore({nameof(e.LockInformation.Voltage)}): {e.LockInformation.Voltage} BatteryAfter({nameof(e.LockInformation.VoltageWithLoad)}): {e.LockInformation.VoltageWithLoad} PowerConsumption: {e.LockInformation.PowerConsumption} TemperatureCelsius: {e.LockInformation.TemperatureCelsius}"
            );
            this.lockControlResult = e;

            this.extractedLockInformation.BatteryValueBefore = Convert.ToInt32(e.LockInformation.Voltage);
            this.extractedLockInformation.BatteryValueAfter =  Convert.ToInt32(e.LockInformation.VoltageWithLoad);

            this.extractedLockInformation.BatteryResistorValueBefore =  Convert.ToInt32(e.LockInformation.Voltage);
            this.extractedLockInformation.BatteryResistorValueAfter =  Convert.ToInt32(e.LockInformation.VoltageWithLoad);

            // The wait is released before the battery report below is created, so the session may
            // resume while this handler is still running.
            lockControlledEventReceived.Set();

            // For lock-information version 2 and above, a battery status report is created. It
            // puts the voltages in the resistor fields and sets ValueBefore and ValueAfter to 0.
            if (this.lockControlResult.LockInformation.Version >= 2)
            {
                CreateLockReport(new BatteryStatusLockReport
                {
                    ValueBefore = 0, 
                    ValueAfter = 0, 
                    ResistorValueBefore = e.LockInformation.Voltage, 
                    ResistorValueAfter = e.LockInformation.VoltageWithLoad,
                    TemperatureCelsius = e.LockInformation.TemperatureCelsius,
                    EnergyCost = e.LockInformation.PowerConsumption
                });
            }
        }

        /// <summary>
        /// An upgrade is started only when IsUpdateAvailable is true. Exceptions other than the
        /// three filtered types still propagate to the session.
        /// </summary>
        private async Task HandleBackgroundFirmwareTransfer()
        {
            try
            {
                if (this.IsUpdateAvailable())
                {
                    await StartFirmwareUpgradeAsync();
                }
            }
            catch (Exception e) when (e is System.TimeoutException || e is DigitalKeyException || e is DalviDex.Bluetooth.BluetoothException)
            {
                Logger.Warn(DEBUG_TAG, $"{e.GetType().Name} when attempting to handle background firmware transfer due to: {e.Message}");
            }
        }

        private void CreateCommunicationFailedReport()
        {
            // The switch below overwrites the ErrorCode chosen here. For Arrive, for example, the
            // initializer gives 72 and the switch then sets 74.
            CommunicationFailedLockReport failReport = new CommunicationFailedLockReport
             { 
                 ErrorCode = this.lockControlType == GunhildLockControlType.Lock ? 73 : 72,
                 MinorErrorCode = 0
            };

            switch (this.lockControlType)
            {
                case GunhildLockControlType.Unlock:
                    failReport.ErrorCode = 72;
                    break;

                case GunhildLockControlType.Lock:
                    failReport.ErrorCode = 73;
                    break;

                case GunhildLockControlType.Arrive:
                case GunhildLockControlType.Leave:
                default:
                    failReport.ErrorCode = 74;
                    break;
            }

            this.CreateLockReport(failReport);
        }

        /// <summary>
        /// Base64-encodes the raw counter bytes into an UploadCountersLockReport. Only the three
        /// filtered exception types are turned into SkipLogout; others propagate.
        /// </summary>
        private async Task ReadAndReportCounters()
        {
            try
            {
                Logger.Info(DEBUG_TAG, "Reading Counter from Lock");
                var counterResponse = await this.GunhildCommunicator.GetCounters();
                Logger.Debug(DEBUG_TAG, "Creating counters report");
                this.CreateLockReport(new UploadCountersLockReport { CountersData = System.Convert.ToBase64String(counterResponse) });
            }
            catch (Exception e) when (e is System.TimeoutException || e is DigitalKeyException || e is DalviDex.Bluetooth.BluetoothException)
            {
                Logger.Warn(DEBUG_TAG, $"{e.GetType().Name} when getting LockCounters due to: {e.Message}");

                // Should really not happen as LockControl immediately before always is successfull, have only seen it after bledfu(fota), so for now we just skip logout
                SkipLogout = true;
            }
        }

        /// <summary>
        /// Same pattern as ReadAndReportCounters, but the lock-information bytes go into an
        /// UploadLockDataLockReport.
        /// </summary>
        private async Task ReadAndReportLockInformation()
        {
            try
            {
                Logger.Info(DEBUG_TAG, "Reading LockInformation from Lock");
                var response = await this.GunhildCommunicator.GetLockInformation();
                Logger.Debug(DEBUG_TAG, "Creating counters report");
                this.CreateLockReport(new UploadLockDataLockReport { LockData = System.Convert.ToBase64String(response) });
            }
            catch (Exception e) when (e is System.TimeoutException || e is DigitalKeyException || e is DalviDex.Bluetooth.BluetoothException)
            {
                Logger.Warn(DEBUG_TAG, $"{e.GetType().Name} when getting LockInformation due to: {e.Message}");

                // Should really not happen as LockControl immediately before always is succesful, have only see it after bledfu(fota), so for now we just skip logout
                SkipLogout = true;
            }
        }

        override protected void OnConnectionDisconnected()
        {
            base.OnConnectionDisconnected();
            // Cancelling after base handling wakes a pending result wait with
            // OperationCanceledException.
            this.lockControlledEventCancellationTokenSource.Cancel();
        }
    }
}
