/*
 * Performs one lock-control action (lock, unlock, arrive or leave) in an authenticated Tyra
 * session, then reads information, counters and parameters from the lock and turns them into lock
 * reports. The constructor subscribes to the communicator's lock-controlled event, and Dispose
 * unsubscribes it. The handler stores the event data and signals an AutoResetEvent, which the
 * authenticated phase waits on for up to 15 seconds after a lock or unlock. A B3FOTA sync may run
 * during engine control; it is stopped before the data reads, started again afterwards, and
 * stopped once more after any extended execution. Read failures of timeout, DigitalKey or
 * Bluetooth type are logged and set SkipLogout instead of failing the session.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using Lock = DalviDex.AssistedLiving.DigitalKey.Model.Lock;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    internal class TyraLockControlSession : AbstractTyraFotaLockSession
    {
        #region Properties

        private readonly string DEBUG_TAG;

        private readonly TyraLockControlType LockControl;

        /// <summary>
        /// Starts unsignalled. If the lock-controlled event arrives while Lock() or Unlock() is
        /// still being awaited, the signal stays set until the later WaitOne consumes it, so an
        /// early event is not lost.
        /// </summary>
        private readonly AutoResetEvent LockControlledEventReceived = new AutoResetEvent(false);

        /// <summary>
        /// Written by the event handler before the signal is set, and read only after the wait
        /// returns.
        /// </summary>
        private LockControlledEventArgs lockControlResult;

        /// <summary>
        /// Raised near the end of the authenticated phase with the battery values, firmware version
        /// and depassivation flag collected during the session.
        /// </summary>
        internal EventHandler<LockInformationEventArgs> OnLockInformationExtracted;

        #endregion Properties

        #region Constructor

        internal TyraLockControlSession(AbstractTransport transport, string lockId, TyraLockControlType lockControl,
            IAssistedLivingAuthorization authorization, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager)
            : base(transport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            DEBUG_TAG = lockId + " - " + nameof(TyraLockControlSession);

            Logger.Debug(DEBUG_TAG, "Created!");

            LockControl = lockControl;
            // Subscribed at construction so that an event raised while the control command is in
            // flight is already captured.
            Communicator.OnLockControlled += Communicator_OnLockControlled;
        }

        /// <summary>
        /// Removes the handler on the disposing path so the communicator no longer calls into a
        /// disposed session.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Communicator.OnLockControlled -= Communicator_OnLockControlled;
            }
            base.Dispose(disposing);
        }

        #endregion Constructor

        #region AbstractSession implementation

        protected override async Task ExecuteAuthenticatedSession()
        {
            Logger.Debug(DEBUG_TAG, "Executing authenticated session");

            // Filled in by ReportBatteryStatus, ReportSoftwareVersion and
            // HandleBatteryDepassivation, then handed to OnLockInformationExtracted.
            var extractedLockInformation = new LockInformationEventArgs();

            // Arrive and Leave create their report right after the command; Lock and Unlock create
            // theirs only after the lock-controlled event has been evaluated below.
            switch (LockControl)
            {
                case TyraLockControlType.Lock:
                    UpdateSessionStatus(SharedResource.Locking);
                    await Communicator.Lock();
                    break;
                case TyraLockControlType.Unlock:
                    UpdateSessionStatus(SharedResource.Unlocking);
                    await Communicator.Unlock();
                    break;
                case TyraLockControlType.Arrive:
                    UpdateSessionStatus(SharedResource.Registrating);
                    await Communicator.RegisterArrive();
                    CreateLockReport(new ArrivedLockReport());
                    break;
                case TyraLockControlType.Leave:
                    UpdateSessionStatus(SharedResource.Registrating);
                    await Communicator.RegisterLeave();
                    CreateLockReport(new WentLockReport());
                    break;
                default:
                    // Any other control type throws with code 251 before anything is sent to the
                    // lock.
                    throw new SharedCoreException((SharedCoreErrorCode)251, "Invalid lock control type: " + LockControl);
            }

            // The lock object is loaded here only to decide whether B3FOTA may run during engine
            // control.
            var lockObject = await GetLockObject();

            //
            // Execute limited B3FOTA transactions during lock control
            //
            if (lockObject.SupportsB3fotaDuringEngineControl())
            {
                // Runs only when the stored lock object allows B3FOTA during engine control. A
                // failed start is logged and the session carries on.
                Logger.Info(DEBUG_TAG, "Initate first B3FOTA sync during engine ctrl!");
                var success = await B3fotaStart();
                if (!success)
                {
                    // Error already logged
                    Logger.Warn(DEBUG_TAG, $"B3FOTA engine-run didn't start!");
                }
            }

            // Only Lock and Unlock wait for the event; Arrive and Leave match no case and go
            // straight on.
            switch (LockControl)
            {
                case TyraLockControlType.Lock:
                case TyraLockControlType.Unlock:
                {
                    Logger.Info(DEBUG_TAG, "Awaiting lock control event!");
                    var timedOut = false;
                    // WaitOne blocks its thread, so it runs through Task.Run. It returns false
                    // after 15 seconds without a signal, which becomes timedOut true and throws
                    // with the control type as an int.
                    timedOut = await Task.Run(() => !LockControlledEventReceived.WaitOne(TimeSpan.FromSeconds(15)));
                    if (timedOut)
                    {
                        throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothLockControlEventFailed, (int)LockControl);
                    }

                    // If Success is true and engine control succeeded, an Unlocked or Locked
                    // report is created. If Success is true but engine control failed, a
                    // CommunicationFailed report is created with error 73 for Lock or 72 for
                    // Unlock. If Success is false, a control-specific exception is thrown.
                    if (lockControlResult != null && lockControlResult.Success)
                    {
                        if (LockControl == TyraLockControlType.Unlock && lockControlResult.LockEngineControlSuccessfull)
                        {
                            UpdateSessionStatus(SharedResource.UpdatingLogsOKToOpen);
                            CreateLockReport(new UnlockedLockReport());
                        }
                        else if (LockControl == TyraLockControlType.Lock && lockControlResult.LockEngineControlSuccessfull)
                        {
                            CreateLockReport(new LockedLockReport());
                        }
                        else if (!lockControlResult.LockEngineControlSuccessfull)
                        {
                            CreateLockReport(new CommunicationFailedLockReport
                            {
                                ErrorCode = LockControl == TyraLockControlType.Lock ? 73 : 72,
                                MinorErrorCode = 0x00
                            });
                        }
                    }
                    else if (lockControlResult != null && !lockControlResult.Success)
                    {
                        if (LockControl == TyraLockControlType.Unlock)
                        {
                            throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothLockControlUnlockFailed);
                        }
                        else if (LockControl == TyraLockControlType.Lock)
                        {
                            throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothLockControlLockFailed);
                        }

                        throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothLockControlFailed);
                    }

                    break;
                }
            }

            //
            // Stop ongoing B3FOTA sync.
            //
            if (IsB3fotaActive())
            {
                // B3FOTA is stopped before the information, counter and parameter reads and
                // started again once they are done.
                Logger.Debug(DEBUG_TAG, $"Stopping B3FOTA after engine ctrl");
                await B3fotaStop();
                Logger.Debug(DEBUG_TAG, $"Stopped B3FOTA after engine ctrl");
            }

            Logger.Info(DEBUG_TAG, "Reading logs and counters from lock!");
            // The lock object is fetched again after the control and B3FOTA steps; the reporting
            // methods below update and store this instance.
            lockObject = await GetLockObject();
            // Must run before the reporting calls below, because they read the LockInformation
            // assigned inside this method.
            await UpdateAndHandleLockInformation(lockObject);

            await GetAndHandleLockCounters(lockObject);
            await GetAndHandleLockParameters(lockObject);

            //
            // (Re)initiate B3FOTA sync when lock-control sessions are completed
            //
            Logger.Debug(DEBUG_TAG, "Re-initiate B3FOTA sync post normal lock-ctrl process!");
            // Restarted whether or not the lock supports B3FOTA during engine control; a failed
            // start is only logged.
            var restartSuccess = await B3fotaStart();
            if (!restartSuccess)
            {
                // Error already logged
                Logger.Warn(DEBUG_TAG, $"B3FOTA re-initiation didn't start!");
            }

            // Reads LockInformation and LockProperties as left by the read steps above, so this
            // order must hold.
            ReportBatteryStatus(extractedLockInformation);

            ReportTemperatureValue();
            await ReportSoftwareVersion(lockObject, extractedLockInformation);
            await ReportB3FotaSupport(lockObject);
            await ReportBatteryResistorSupport(lockObject);
            await ReportMeasuringEnergyCostSupport(lockObject);

            HandleBatteryDepassivation(lockObject, extractedLockInformation);

            OnExtractedLockProperties(LockProperties);

            OnLockInformationExtracted?.Invoke(this, extractedLockInformation);

            //
            // Finalize B3FOTA sync if active
            //
            if (IsB3fotaActive())
            {
                Logger.Debug(DEBUG_TAG, $"Authentication session over -- any wait?");
                // Runs only while a sync is active. Activity is checked again afterwards because
                // the sync state may change during the extended execution, and B3fotaStop is
                // called only if it is still active.
                await ExecuteExtendedExecution();
                Logger.Debug(DEBUG_TAG, $"Authentication session over!");

                if (IsB3fotaActive())
                {
                    await B3fotaStop();
                }
            }
        }
        
        /// <summary>
        /// Copies the battery values into the event data and, for Lock and Unlock only, creates a
        /// battery status report. Each optional field is null when the lock reports no support for
        /// it: temperature, resistor value and energy cost.
        /// </summary>
        private void ReportBatteryStatus(LockInformationEventArgs extractedLockInformation)
        {
            extractedLockInformation.BatteryValueBefore = Convert.ToInt32(LockInformation.BatteryValueBefore);
            extractedLockInformation.BatteryValueAfter = Convert.ToInt32(LockInformation.BatteryValueAfter);

            extractedLockInformation.BatteryResistorValueAfter = LockProperties.SupportsBatteryResistance ? LockInformation.BatteryResistorValueAfter : (int?)null;

            Logger.Info(DEBUG_TAG, $"Lock reporting battery value, Before: {LockInformation.BatteryValueBefore} After: {LockInformation.BatteryValueAfter}");
            Logger.Info(DEBUG_TAG, $"Lock reporting SupportBatteryResistor: {LockProperties.SupportsBatteryResistance}, Value: {(LockProperties.SupportsBatteryResistance ? LockInformation.BatteryResistorValueAfter : (int?)null)}");

            if (LockControl == TyraLockControlType.Lock || LockControl == TyraLockControlType.Unlock)
            {
                var batteryStatusLockReport = new BatteryStatusLockReport
                {
                    ValueBefore          = LockInformation.BatteryValueBefore,
                    ValueAfter           = LockInformation.BatteryValueAfter,
                    TemperatureCelsius   = LockInformation.SupportsTemperatureValue ? LockInformation.TemperatureValueCelsius : (int?)null,
                    ResistorValueAfter   = LockProperties.SupportsBatteryResistance ? LockInformation.BatteryResistorValueAfter : (int?)null,
                    EnergyCost           = LockProperties.SupportsMotorEffect ? LockInformation.MotorEffect : (int?)null
                };
                CreateLockReport(batteryStatusLockReport);
            }
        }

        /// <summary>
        /// Creates a temperature report only when LockInformation says the lock supplies a
        /// temperature value.
        /// </summary>
        private void ReportTemperatureValue()
        {
            if (LockInformation.SupportsTemperatureValue)
            {
                CreateLockReport(new TemperatureValueLockReport
                {
                    ValueCelsius = LockInformation.TemperatureValueCelsius
                });
            }
        }

        /// <summary>
        /// Flags the lock as possibly depassivated; it sends no command. All of these must hold:
        /// the stored lock has no battery resistor support, the setting is enabled, the firmware
        /// major version is 13, the battery value after control is below the threshold, and the
        /// control was Lock or Unlock. For example, a stored level of 0 gives a threshold of 190,
        /// so a battery value of 185 is flagged while 190 is not.
        /// </summary>
        private void HandleBatteryDepassivation(Lock lockObject, LockInformationEventArgs extractedLockInformation)
        {
            var batteryDepassivationThreshold = lockObject.BatteryDepassivationLevel == 0 ? 190 : lockObject.BatteryDepassivationLevel;

            var shouldDepassivateLock = !lockObject.BatteryResistorSupported && settingsManager.GetCoreSetting<bool>(DigitalKeySettingTypes.EnableBatteryDepassivation) && LockProperties.LockVersion.Major == 13 && LockInformation.BatteryValueAfter < batteryDepassivationThreshold;

            if (shouldDepassivateLock && (LockControl == TyraLockControlType.Lock || LockControl == TyraLockControlType.Unlock))
            {
                Logger.Debug(DEBUG_TAG, $"Attempting Lock battery depassivation, BatteryValue: {LockInformation.BatteryValueAfter} LockControlType: {LockControl}");
                extractedLockInformation.IsLockPossiblyDepassivated = true;
            }
            else
            {
                // This log shows only the setting, the battery value and the major version, not
                // the resistor support or the control type.
                Logger.Debug(DEBUG_TAG, $"No Lock battery depassivation since, Enabled: {settingsManager.GetCoreSetting<bool>(DigitalKeySettingTypes.EnableBatteryDepassivation)} BatteryValue: {LockInformation.BatteryValueAfter} MajorVersion: {LockProperties.LockVersion.Major}");
            }
        }

        /// <summary>
        /// Compares the versions read from the lock with the stored lock object. On a difference it
        /// creates a report, copies the fields into the stored version object and persists it.
        /// Software and bootloader versions are handled separately, so both may cause a StoreLock
        /// call in one run.
        /// </summary>
        private async Task ReportSoftwareVersion(Lock lockObject, LockInformationEventArgs extractedLockInformation)
        {
            extractedLockInformation.FirmwareVersion = LockProperties.LockVersion;

            var softwareVersion        = LockProperties.LockVersion;
            var lockBootloaderVersion = LockProperties.BootloaderVersion;

            Logger.Info(DEBUG_TAG, "Extracted lock SW version; " + softwareVersion);
        
            // The comparison goes through Equals on the version object, so how it matches depends
            // on that type's equality.
            if (!softwareVersion.Equals(lockObject.SoftwareVersion))
            {
                Logger.Info(DEBUG_TAG, $"Firmware version diff detected (lock object claim: {lockObject.SoftwareVersion}). Update lockObject and creating Report for Backend.");
                CreateLockReport(new SoftwareVersionLockReport
                {
                    SoftwareVersionMajor = softwareVersion.Major,
                    SoftwareVersionMinor = softwareVersion.Minor,
                    SoftwareVersionRevision = softwareVersion.Revision
                });
                lockObject.SoftwareVersion.Major = softwareVersion.Major;
                lockObject.SoftwareVersion.Minor = softwareVersion.Minor;
                lockObject.SoftwareVersion.Revision = softwareVersion.Revision;
                await modelManager.StoreLock(lockObject);
            }

            // A null bootloader version from the properties gives null rather than false, so the
            // comparison and report are skipped.
            if (lockBootloaderVersion?.Equals(lockObject.BootloaderVersion) == false)
            {
                Logger.Info(DEBUG_TAG, $"Bootloader version diff detected (lock object claim: {lockObject.BootloaderVersion}). Update lockObject and creating Report for Backend.");
                CreateLockReport(new BootloaderVersionLockReport
                {
                    Major = lockBootloaderVersion.Major,
                    Minor = lockBootloaderVersion.Minor,
                    Revision = lockBootloaderVersion.Revision
                });
                lockObject.BootloaderVersion.Major = lockBootloaderVersion.Major;
                lockObject.BootloaderVersion.Minor = lockBootloaderVersion.Minor;
                lockObject.BootloaderVersion.Revision = lockBootloaderVersion.Revision;
                await modelManager.StoreLock(lockObject);
            }
        }

        /// <summary>
        /// Reports and persists only when the stored flag differs from the lock, so a report is
        /// created again only after another change.
        /// </summary>
        private async Task ReportMeasuringEnergyCostSupport(Lock lockObject)
        {
            if (lockObject.MeasuringEnergyCostSupported != LockProperties.SupportsMotorEffect)
            {
                Logger.Info(DEBUG_TAG, $"Detected change in MeasuringEnergyCost support {lockObject.MeasuringEnergyCostSupported} -> {LockProperties.SupportsMotorEffect}");
                CreateLockReport(new MeasuringEnergyCostSupportedLockReport
                {
                    IsMeasuringEnergyCostSupported = LockProperties.SupportsMotorEffect
                });
                lockObject.MeasuringEnergyCostSupported = LockProperties.SupportsMotorEffect;
                await modelManager.StoreLock(lockObject);
            }
        }

        /// <summary>
        /// Same compare, report and store pattern, applied to battery resistor support.
        /// </summary>
        private async Task ReportBatteryResistorSupport(Lock lockObject)
        {
            if (lockObject.BatteryResistorSupported != LockProperties.SupportsBatteryResistance)
            {
                Logger.Info(DEBUG_TAG, $"Detected change in BatteryResistor support {lockObject.BatteryResistorSupported} -> {LockProperties.SupportsBatteryResistance}");
                CreateLockReport(new BatteryResistorSupportedLockReport
                {
                    IsResistorSupported = LockProperties.SupportsBatteryResistance
                });
                lockObject.BatteryResistorSupported = LockProperties.SupportsBatteryResistance;
                await modelManager.StoreLock(lockObject);
            }
        }

        /// <summary>
        /// Same compare, report and store pattern, applied to B3FOTA support.
        /// </summary>
        private async Task ReportB3FotaSupport(Lock lockObject)
        {
            if (lockObject.B3FotaSupported != LockProperties.SupportsB3fota)
            {
                Logger.Info(DEBUG_TAG, $"Detected change in B3Fota support {lockObject.B3FotaSupported} -> {LockProperties.SupportsB3fota}");
                CreateLockReport(new B3FotaSupportedLockReport
                {
                    IsB3FotaSupported = LockProperties.SupportsB3fota
                });

                lockObject.B3FotaSupported = LockProperties.SupportsB3fota;
                await modelManager.StoreLock(lockObject);
            }
        }

        /// <summary>
        /// On a tolerated read failure LockInformation keeps its earlier value. The finally block
        /// creates the upload report from LockInformation in every case, including when an
        /// exception is rethrown.
        /// </summary>
        private async Task UpdateAndHandleLockInformation(Lock lockObject)
        {
            try
            {
                var lockInformationBlobData = await Communicator.GetInformation();
                LockInformation = new LockInformation(lockInformationBlobData, LockProperties, lockObject);
            }
            catch (Exception e)
            {
                // Only timeout, DigitalKey and Bluetooth exceptions are swallowed; any other type
                // propagates after the finally block runs.
                if (e is TimeoutException || e is DigitalKeyException || e is BluetoothException)
                {
                    Logger.Warn(DEBUG_TAG, $"{e.GetType().Name} when getting LockInformation due to: {e.Message}");
                    SkipLogout = true;
                }
                else
                    throw;
            }
            finally
            {
                Logger.Debug(DEBUG_TAG, "Creating LockInformation report");
                CreateLockReport(new UploadLockDataLockReport
                {
                    LockData = LockInformation.ToBase64String()
                });
            }
        }

        /// <summary>
        /// Unlike the information read, the counters report is created only when the read and
        /// parsing succeed.
        /// </summary>
        private async Task GetAndHandleLockCounters(Lock lockObject)
        {
            try
            {
                var countersData = await Communicator.GetCounters();
                var lockCounters = new LockCounters(countersData, lockObject);
                Logger.Debug(DEBUG_TAG, "Creating counters report");
                CreateLockReport(new UploadCountersLockReport
                {
                    CountersData = lockCounters.ToBase64String()
                });
            }
            catch (Exception e)
            {
                if (e is TimeoutException || e is DigitalKeyException || e is BluetoothException)
                {
                    Logger.Warn(DEBUG_TAG, $"{e.GetType().Name} when getting LockCounters due to: {e.Message}");
                    SkipLogout = true;
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// Reads the parameters and, when a "tyra" parameter file exists and ShouldUpdateParameters
        /// says so, writes a new parameter area to the lock. The report is built from the data read
        /// before that write. A null parameter file skips the write.
        /// </summary>
        private async Task GetAndHandleLockParameters(Lock lockObject)
        {
            try
            {
                var parametersData = await Communicator.GetParameters();
                var parameterData = new LockParametersConfiguration(parametersData, LockProperties, lockObject);

                var parameterFile = await modelManager.GetParameterFile("tyra");
                if (parameterFile != null && TyraBlobHelpers.ShouldUpdateParameters(parameterData.GetParameters(), parameterFile))
                {
                    var updatedParameters = TyraBlobHelpers.CreateParameterArea(parameterData.GetParameters(), parameterFile);
                    await Communicator.SetParameters(updatedParameters);
                }

                Logger.Debug(DEBUG_TAG, "Creating parameters report");
                CreateLockReport(new UploadParametersLockReport
                {
                    ParameterData = parameterData.ToBase64String()
                });
            }
            catch (Exception e)
            {
                if (e is TimeoutException || e is DigitalKeyException || e is BluetoothException)
                {
                    Logger.Warn(DEBUG_TAG, $"{e.GetType().Name} when getting LockParameters due to: {e.Message}");
                    SkipLogout = true;
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// Stores the result before calling Set so that the waiting code sees this event's data
        /// once WaitOne returns.
        /// </summary>
        private void Communicator_OnLockControlled(object sender, LockControlledEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"Received lock controlled event with Command Status Success == {e.Success} EngineControl == {e.LockEngineControlSuccessfull}");
            lockControlResult = e;
            LockControlledEventReceived.Set();
        }

        #endregion AbstractSession implementation
    }
}
