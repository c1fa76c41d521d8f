/*
 * Runs a lock-control operation (lock, unlock, arrive or depart) as a request whose result is a
 * LockControlResponse. For each supported lock protocol it builds a control session and subscribes
 * to that session's events. The handlers store the last lock information and the engine-control
 * outcome in fields, which CreateResponse and the tracking in ProcessRequest read afterwards. The
 * response also reports a battery status, taken from local thresholds, the server or the last
 * known value, and a flag for whether a critical firmware upgrade should be offered. A failed
 * session creation queues a communication-failed report.
 */
using SharedCore.ApplicationConfiguration;
using SharedCore.Logging;
using SharedCore.Request;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Gunhild;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.ResourcePermissions;
using DalviDex.AssistedLiving.DigitalKey.Server;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Harald;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra;
using DalviDex.AssistedLiving.Model;
using AugustLockControlSession = DalviDex.AssistedLiving.DigitalKey.Sessions.AugustLockControlSession;
using static DalviDex.AssistedLiving.DigitalKey.Settings.DigitalKeySettingTypes;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using SharedCore.Time;
using SharedCore.Device;
using SharedCore.Server;
using System.Linq.Expressions;
using DalviDex.Bluetooth;
using System.Threading;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Abstract request; subclasses choose the control operation through Type, and everything here
    /// branches on it. The shared fields are filled by session event handlers, so a single instance
    /// serves one operation.
    /// </summary>
    public abstract class ControlLockRequest : AbstractFotaLockSessionRequest<LockControlResponse>
    {
        /// <summary>
        /// Raised only from the Gunhild unlock handler, and only when the unlock succeeded. No
        /// other protocol raises it.
        /// </summary>
        public event EventHandler LockUnlocked;
        /// <summary>
        /// Built once in the constructor as the lock id followed by the class name, for example
        /// "L42 - ControlLockRequest".
        /// </summary>
        private readonly string DEBUG_TAG;
        /// <summary>
        /// Starts as true and is changed only by the Tyra and Gunhild handlers. Harald and August
        /// sessions therefore always report engine control as successful.
        /// </summary>
        private bool lockControlSuccessful = true;
        /// <summary>
        /// Set by Session_LockInformationExtracted and null until that event fires. Every reader
        /// here must handle null, and August sessions never subscribe, so for August it stays null.
        /// </summary>
        private LockInformationEventArgs lockInformationEventArgs = null;
        protected ControlLockRequest(string lockId): base(lockId)
        {
            this.DEBUG_TAG = LockId + " - " + nameof(ControlLockRequest);
        }
        /// <summary>
        /// The Lock control type.
        /// </summary>
        public LockControlRequestType Type { get; set; }

        /// <summary>
        /// Execute control lock command
        /// </summary>
        /// <returns></returns>
        protected override async Task<LockControlResponse> ProcessRequest()
        {
            // Captured so the finally block can tell success from failure. The exception is still
            // rethrown unchanged.
            Exception processException = null;
            try
            {
                return await base.ProcessRequest();
            }
            catch (Exception ex)
            {
                processException = ex;
                throw;
            }
            finally
            {
                // Always runs, whether the operation succeeded, failed or was cancelled. ErrorCode
                // is "major.minor" only for shared-core exceptions, for example 12 and 3 give
                // "12.3", and is empty otherwise. Cancellation takes precedence over an exception
                // when choosing Result. Battery entries are empty strings when no lock information
                // arrived.
                var arguments = new Dictionary<string, string>
                {
                    {"ErrorCode",  processException is SharedCore.Exceptions.AbstractException sharedException ? $"{sharedException.ErrorCode}.{sharedException.MinorErrorCode}" : string.Empty},
                    {"Result", HasBeenCancelled ? "Cancelled" : processException == null ? "Success" :  processException != null ? "Failed" : "Unkown"},
                    {"ControlType", Type.ToString()},
                    {"BatteryValueBefore", lockInformationEventArgs?.BatteryValueBefore.ToString() ?? string.Empty},
                    {"BatteryValueAfter", lockInformationEventArgs?.BatteryValueAfter.ToString() ?? string.Empty},
                    {"BatteryResistorValueBefore", lockInformationEventArgs?.BatteryResistorValueBefore.ToString() ?? string.Empty},
                    {"BatteryResistorValueAfter", lockInformationEventArgs?.BatteryResistorValueAfter.ToString() ?? string.Empty},
                };

                // The event is awaited inside finally, so a throw here would replace the original
                // exception or the successful return.
                await OnTrackAppCenterEvent("LockOperation", arguments);
            }
        }

        /// <summary>
        /// Maps the generic Type onto each protocol's own control type, creates the matching
        /// session and wires its events into this request's fields. Unsupported combinations throw
        /// before any session exists, so nothing needs unsubscribing in that case.
        /// </summary>
        internal override async Task<AbstractSession> CreateLockSession(AbstractTransport transport, Model.Lock lockObject)
        {
            Logger.Info(DEBUG_TAG, $"Creating lock session of type {TypeOfObjectHolder} for {lockObject.Protocol} with operation {Type}");
            AbstractSession session = null;
            // The August session is the only one created without the transport. Gunhild is the
            // only protocol that requires a specific transport type.
            switch (lockObject.Protocol)
            {
                case LockProtocolType.Harald:
                    HaraldLockControlType haraldLockControlSessionType;
                    // Depart maps to the protocol's Leave value. Any other Type throws a
                    // DigitalKeyException with ObjectNotFound.
                    switch (this.Type)
                    {
                        case LockControlRequestType.Lock:
                            haraldLockControlSessionType = HaraldLockControlType.Lock;
                            break;
                        case LockControlRequestType.Unlock:
                            haraldLockControlSessionType = HaraldLockControlType.Unlock;
                            break;
                        case LockControlRequestType.Arrive:
                            haraldLockControlSessionType = HaraldLockControlType.Arrive;
                            break;
                        case LockControlRequestType.Depart:
                            haraldLockControlSessionType = HaraldLockControlType.Leave;
                            break;
                        default:
                            throw new DigitalKeyException(DigitalKeyErrorCode.ObjectNotFound, "Unsupported Harals lock control type; " + Type.ToString());
                    }
                    // Harald also receives the server and connection status, and it forces a
                    // keyfile download when the current user holds the Locksmith permission in the
                    // current organization.
                    var haraldSession = new HaraldLockControlSession(transport, lockObject.ObjectId, haraldLockControlSessionType,
                        Core.AssistedLivingManager.Authorization, Core.Settings, Core.Analytics, Core.DigitalKeyManager.Model, Core.DigitalKeyManager.Server, Core.ConnectionStatus, Core.BluetoothManager)
                    {
                        ForceKeyfileDownload = await Core.DigitalKeyManager.Permissions.HasPermission(DigitalKeyPermissionType.Locksmith, Core.AssistedLivingManager.Authorization.CurrentUserId, Core.AssistedLivingManager.Authorization.CurrentOrganizationId)
                    };
                    // Harald reports lock information through LockInformationExtracted, a
                    // different event name from the one Tyra and Gunhild sessions use.
                    haraldSession.LockInformationExtracted += Session_LockInformationExtracted;
                    session = haraldSession;
                    break;
                // Tyra and Gunhild read the same four B3fota...TransferSeconds settings, one per
                // control type, and pass the value on as ExtendedExecutionSeconds.
                case LockProtocolType.Tyra:
                    TyraLockControlType tyraLockControlSessionType;
                    int tyraExtendedExecutionSeconds;
                    switch (this.Type)
                    {
                        case LockControlRequestType.Lock:
                            tyraLockControlSessionType = TyraLockControlType.Lock;
                            tyraExtendedExecutionSeconds = Core.Settings.GetCoreSetting<int>(B3fotaInitialLockTransferSeconds);
                            break;
                        case LockControlRequestType.Unlock:
                            tyraLockControlSessionType = TyraLockControlType.Unlock;
                            tyraExtendedExecutionSeconds = Core.Settings.GetCoreSetting<int>(B3fotaInitialUnlockTransferSeconds);
                            break;
                        case LockControlRequestType.Arrive:
                            tyraLockControlSessionType = TyraLockControlType.Arrive;
                            tyraExtendedExecutionSeconds = Core.Settings.GetCoreSetting<int>(B3fotaInitialArriveTransferSeconds);
                            break;
                        case LockControlRequestType.Depart:
                            tyraLockControlSessionType = TyraLockControlType.Leave;
                            tyraExtendedExecutionSeconds = Core.Settings.GetCoreSetting<int>(B3fotaInitialLeaveTransferSeconds);
                            break;
                        default:
                            throw new DigitalKeyException(DigitalKeyErrorCode.ObjectNotFound, "Unsupported Tyra lock control type; " + this.Type.ToString());
                    }
                    var tyraSesssion = new TyraLockControlSession(transport,
                        lockObject.ObjectId, tyraLockControlSessionType, Core.AssistedLivingManager.Authorization, 
                        Core.Settings, Core.Analytics,
                        Core.DigitalKeyManager.Model, Core.BluetoothManager);
                    // The engine-control result comes from the communicator, not from the session,
                    // and updates lockControlSuccessful.
                    tyraSesssion.Communicator.OnLockControlled += TyraCommunicator_OnLockControlled;
                    tyraSesssion.OnLockInformationExtracted += Session_LockInformationExtracted;
                    // Set after construction because the seconds depend on the control type chosen
                    // in the switch above.
                    tyraSesssion.ExtendedExecutionSeconds = tyraExtendedExecutionSeconds;
                    session = tyraSesssion;
                    break;
                case LockProtocolType.Gunhild:
                    // Gunhild needs a BLE central transport. Any other transport throws
                    // IncompatibleLockTransport before Type is even checked.
                    if (transport is not BleCentralSessionTransport gunhildTransport)
                    {
                        throw new DigitalKeyException(DigitalKeyErrorCode.IncompatibleLockTransport);
                    }

                    GunhildLockControlType gunhildLockControlType;
                    int gunhildExtendedExecutionSeconds;
                    switch (Type)
                    {
                        case LockControlRequestType.Lock:
                            gunhildLockControlType = GunhildLockControlType.Lock;
                            gunhildExtendedExecutionSeconds = Core.Settings.GetCoreSetting<int>(B3fotaInitialLockTransferSeconds);
                            break;
                        case LockControlRequestType.Unlock:
                            gunhildLockControlType = GunhildLockControlType.Unlock;
                            gunhildExtendedExecutionSeconds = Core.Settings.GetCoreSetting<int>(B3fotaInitialUnlockTransferSeconds);
                            break;
                        case LockControlRequestType.Arrive:
                            gunhildLockControlType = GunhildLockControlType.Arrive;
                            gunhildExtendedExecutionSeconds = Core.Settings.GetCoreSetting<int>(B3fotaInitialArriveTransferSeconds);
                            break;
                        case LockControlRequestType.Depart:
                            gunhildLockControlType = GunhildLockControlType.Leave;
                            gunhildExtendedExecutionSeconds = Core.Settings.GetCoreSetting<int>(B3fotaInitialLeaveTransferSeconds);
                            break;
                        default:
                            throw new DigitalKeyException(DigitalKeyErrorCode.ObjectNotFound, "Unsupported Gunhild lock control type; " + Type.ToString());
                    }

                    // Gunhild gets two extra transports, a DFU one and a device-information one.
                    // Both are built from the lock's serial number, device address and discovered
                    // identifier.
                    var dfuTransport = new DfuSessionTransport(Core.BluetoothManager, lockObject.SerialNumber, lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);
                    var deviceInformationTransport = new DeviceInformationSessionTransport(Core.BluetoothManager, lockObject.SerialNumber, lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);

                    var gunhildSesssion = new GunhildLockControlSession(gunhildTransport, dfuTransport, deviceInformationTransport,
                        lockObject.ObjectId, gunhildLockControlType, Core.DigitalKeyManager.Authorization,
                        Core.Settings, Core.Analytics, Core.DigitalKeyManager.Model, Core.BluetoothManager)
                    {
                        
                    };
                    // Gunhild reports unlock success and overall completion as separate
                    // communicator events. Both are subscribed together with lock information.
                    gunhildSesssion.GunhildCommunicator.LockUnlocked += GunhildCommunicator_LockUnlocked;
                    gunhildSesssion.GunhildCommunicator.LockControlledFinished += GunhildCommunicator_LockControlledFinished;
                    gunhildSesssion.OnLockInformationExtracted += Session_LockInformationExtracted;
                    gunhildSesssion.ExtendedExecutionSeconds = gunhildExtendedExecutionSeconds;
                    session = gunhildSesssion;
                    break;
                case LockProtocolType.August:
                    // August accepts only Lock and Unlock. Arrive and Depart throw.
                    AugustLockControlType augustLockControlSessionType;
                    switch (this.Type)
                    {
                        case LockControlRequestType.Lock:
                            augustLockControlSessionType = AugustLockControlType.Lock;
                            break;
                        case LockControlRequestType.Unlock:
                            augustLockControlSessionType = AugustLockControlType.Unlock;
                            break;
                        default:
                            throw new DigitalKeyException(DigitalKeyErrorCode.ObjectNotFound, "Unsupported August lock control type; " + Type.ToString());
                    }
                    // August gets no event subscriptions, so its response uses the default
                    // lockControlSuccessful and has no lock information.
                    session = new AugustLockControlSession(lockObject.ObjectId, ObjectHolderId, TypeOfObjectHolder, augustLockControlSessionType, Core.Settings, Core.Analytics,
                        Core.DigitalKeyManager.Model, Core.BluetoothManager);
                    break;
                default:
                    // An unknown protocol throws a SharedCoreException with the Parsing code
                    // rather than a DigitalKeyException.
                    throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.Parsing, "Unsupported Lock protocol: " + lockObject.Protocol);
            }


            // Runs only after a session was built. Each client id is added to the current user's
            // CabinetLockControlled convenience list before the operation itself takes place, so
            // the entries are added whatever the operation's outcome.
            foreach (var client in ClientIds)
            {
                await Core.AssistedLivingManager.Model.AddToClientConvenienceList(Core.AssistedLivingManager.Authorization.CurrentUserId, client, ClientConvenienceListType.CabinetLockControlled);
            }


            return session;
        }

        /// <summary>
        /// Undoes exactly the subscriptions made in CreateLockSession for each session type. August
        /// sessions match no case, which agrees with them having no subscriptions.
        /// </summary>
        internal override Task DestroyLockSession(AbstractSession session)
        {
            base.DestroyLockSession(session);

            switch (session)
            {
                case HaraldLockControlSession haraldSession:
                    haraldSession.LockInformationExtracted -= Session_LockInformationExtracted;
                    break;
                case TyraLockControlSession tyraSession:
                    tyraSession.Communicator.OnLockControlled -= TyraCommunicator_OnLockControlled;
                    tyraSession.OnLockInformationExtracted -= Session_LockInformationExtracted;
                    break;
                case GunhildLockControlSession gunhildSession:
                    gunhildSession.GunhildCommunicator.LockControlledFinished -= GunhildCommunicator_LockControlledFinished;
                    gunhildSession.GunhildCommunicator.LockUnlocked -= GunhildCommunicator_LockUnlocked;
                    gunhildSession.OnLockInformationExtracted -= Session_LockInformationExtracted;
                    break;

            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Queues a CommunicationFailedLockReport for the lock and its clients. It is sent without
        /// waiting for the result, so the failure path is not held up by report creation.
        /// </summary>
        internal override void CreateSessionFailedReport(Exception exception)
        {
            // Only DigitalKeyException carries the codes used here. Any other exception, or null,
            // gives ErrorCode 255 and MinorErrorCode 0.
            var dkException = exception as DigitalKeyException;

            SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Adding comm-fail report for submission to backend 'later'");

            // LocationId is filled only for medicine-cabinet holders and is an empty string
            // otherwise.
            var request = new CreateLockReportRequest(new CommunicationFailedLockReport
            {
                ErrorCode = dkException?.ErrorCode ?? 255,
                MinorErrorCode = dkException?.MinorErrorCode ?? 0,
                LockId = LockId,
                LocationId = TypeOfObjectHolder == RenritoObjectHolderType.MedicineCabinet
                    ? ObjectHolderId
                    : string.Empty
            }, ClientIds.ToArray());

            // Reuses this request's token for the report request.
            request.Token = Token;
            
            // Per the log line above, the report is meant for submission to the backend later, not
            // synced at once.
            request.ImmediateSync = false;

            request.SetExecutingCore(Core); // set the executing core, so we don't ask core manager every time.
            // The returned task is not awaited. ForgetOrThrow receives the method name as a label.
            request.Process().ForgetOrThrow(nameof(CreateSessionFailedReport));
        }

        /// <summary>
        /// Builds on the base response and adds the engine-control outcome, the depassivation hint,
        /// the critical-firmware flag and, for battery-powered locks, the battery status.
        /// </summary>
        protected override async Task<LockControlResponse> CreateResponse()
        {
            Logger.Info(DEBUG_TAG, "Creating lock-control response");
            // The lock is looked up again by LockId, and a missing lock throws MissingLock before
            // the base response is built.
            var lockObject = await Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);
            
            if (lockObject == null)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.MissingLock);
            }

            var response = await base.CreateResponse();

            response.LockEngineControlSuccessfull = lockControlSuccessful;
            // Without lock information this is false rather than an error.
            response.AskForDepassivation = this.lockInformationEventArgs == null ? false : this.lockInformationEventArgs.IsLockPossiblyDepassivated;

            // The current lock information is passed explicitly. The check returns false when it
            // is null.
            response.CriticalFirmwareUpgradeNeeded = await IsCriticalFirmwareUpgradeAvailable(lockObject, Type, this.lockInformationEventArgs);
            
            if (lockObject.BatteryPowered)
            {
                // HandleBatteryStatus can return null, for example when the last known status is
                // null. In that case the base response's BatteryStatus is kept.
                response.BatteryStatus = await HandleBatteryStatus(lockObject) ?? response.BatteryStatus;
            }

            Logger.Info(DEBUG_TAG, "Lock Control Completed");
            return response;
        }

        /// <summary>
        /// The extra group check applies only to medicine-cabinet holders and only when
        /// RestrictedLocksSupported is false. The base preconditions then run in all cases, after
        /// the check.
        /// </summary>
        protected override async Task VerifyPreconditions()
        {
            if (TypeOfObjectHolder == RenritoObjectHolderType.MedicineCabinet)
            {
                if (!Core.Settings.GetCoreSetting<bool>(RestrictedLocksSupported))
                {
                    // The current user's groups are mapped to their ObjectIds and tested against
                    // ObjectHolderId. No mapping means the operation is refused with
                    // LockOperationPermissionMissing.
                    var lockAccessGroups = await Core.AssistedLivingManager.Model.GetGroupsForResource(Core.AssistedLivingManager.Authorization.CurrentUserId);
                    var hasAccessToRestricted =
                        await Core.DigitalKeyManager.Model.HasGroupMedicineCabinetMapping(
                            lockAccessGroups.Select(g => g.ObjectId).ToList(), ObjectHolderId);

                    if (!hasAccessToRestricted)
                    {
                        throw new DigitalKeyException(DigitalKeyErrorCode.LockOperationPermissionMissing);
                    }
                }
            }

            await base.VerifyPreconditions();
        }
        /// <summary>
        /// Returns true only when every gate passes: protocol permission, lock information present,
        /// lock battery at or above critical, an Arrive or Unlock operation, phone charge at least
        /// 0.5, firmware that supports it, and a firmware file returned by
        /// GetCriticalFirmwareRequest.
        /// </summary>
        private async Task<bool> IsCriticalFirmwareUpgradeAvailable(Model.Lock lockInUse, LockControlRequestType lockControlRequestType, LockInformationEventArgs lockInformation)
        {
            // Harald and Tyra each need their own permission flag. Gunhild always returns false
            // here, and protocols not listed skip the permission gate.
            if (lockInUse.Protocol == LockProtocolType.Harald)
            {
                if (!Core.DigitalKeyManager.Authorization.Permissions.EnableCriticalFirmwareUpgradeHarald)
                {
                    return false;
                }
            }
            else if (lockInUse.Protocol == LockProtocolType.Tyra)
            {
                if (!Core.DigitalKeyManager.Authorization.Permissions.EnableCriticalFirmwareUpgradeTyra)
                {
                    return false;
                }
            }
            else if (lockInUse.Protocol == LockProtocolType.Gunhild)
            {
                return false;
            }

            // No lock information means no battery reading to judge, so the upgrade is not
            // offered.
            if (lockInformation == null)
            {
                return false;
            }

            // Locks with resistor support compare BatteryResistorValueAfter with
            // ResistorBatteryLevelCritical; all others compare BatteryValueAfter with
            // BatteryLevelCritical. Equal to the critical level counts as high enough, so a value
            // of 30 with a level of 30 passes.
            if ((lockInUse.BatteryResistorSupported && lockInformation.BatteryResistorValueAfter >= lockInUse.ResistorBatteryLevelCritical) || (!lockInUse.BatteryResistorSupported && lockInformation.BatteryValueAfter >= lockInUse.BatteryLevelCritical))
            {
                // if battery is above acute level, the app can do a critical upgrade if it can.
                if (lockControlRequestType == LockControlRequestType.Arrive || lockControlRequestType == LockControlRequestType.Unlock)
                {
                    // above acute, but only during certain operations can we perform the update.
                    var chargeLevel = SharedEssentials.GetBattery.ChargeLevel;
                    // ChargeLevel is compared as a fraction. A charge of 0.5 is allowed, 0.49 is
                    // refused.
                    if (chargeLevel >= 0.5)
                    {
                        // Requirements are:
                        // 1. App run on battery with atleast 50% battery
                        // 2. When executed lock operation must be either arrive or unlock.
                        // 3. Lock battery value after is above critical
                        // 4. Permissions allows for it
                        Logger.Info(DEBUG_TAG, $"Device battery charge level: {chargeLevel}, current power source: {SharedEssentials.GetBattery.PowerSource}. Allowing Firmware upgrade");

                        // Firmware support is decided from the lock, the firmware version reported
                        // in the lock information, and the Bluetooth manager.
                        if (FirmwareHelpers.SupportsCriticalFirmwareUpgrade(lockInUse, lockInformation.FirmwareVersion, Core.BluetoothManager))
                        {
                            Logger.Info(DEBUG_TAG, $"Found lock firmware that supports Critical firmware updates, version {lockInformation.FirmwareVersion}");
                            // check if we have a cached firmware.
                            var criticalFirmwareRequest = new GetCriticalFirmwareRequest
                            {
                                Token = Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.CoreToken),
                                LockId = lockInUse.ObjectId,

                            };
                            criticalFirmwareRequest.SetExecutingCore(Core);
                            // The outcome rests on whether the request returns a firmware file. A
                            // null FirmwareFile means no upgrade is offered.
                            var criticalFirmware = await criticalFirmwareRequest.Process();

                            if (criticalFirmware.FirmwareFile != null)
                            {
                                Logger.Info(DEBUG_TAG, $"Found valid Critical Firmware in cache for Lock: {lockInUse.SerialNumber} File: {criticalFirmware.FirmwareFile.Name}");
                                return true;
                            }
                            else
                            {
                                Logger.Info(DEBUG_TAG, "No valid firmware file found.");
                            }
                        }
                        else
                        {
                            Logger.Info(DEBUG_TAG, "Found lock not supporting critical firmware");
                        }

                    }
                    else
                    {
                        Logger.Info(DEBUG_TAG, $"Device battery charge level: {chargeLevel}, current power source: {SharedEssentials.GetBattery.PowerSource}. Firmware upgrade not allowed");
                    }
                }
                else
                {
                    Logger.Info(DEBUG_TAG, $"Not correct lock operation: {lockControlRequestType} to trigger critical firmware updgrade");
                }
            }
            else
            {
                Logger.Info(DEBUG_TAG, $"Lock battery value: {(lockInUse.BatteryResistorSupported ? lockInformation.BatteryResistorValueAfter : (int?)lockInformation.BatteryValueAfter)} too low to even consider firmware upgrade, must be above: {lockInUse.BatteryLevelCritical}");
            }
            // Every path that does not return true above ends here.
            return false;
        }

        /// <summary>
        /// Determines the battery status of the lock after the operation.
        /// </summary>
        /// <param name="lockObject"></param>
        /// <returns></returns>
        private async Task<BatteryStatus?> HandleBatteryStatus(Model.Lock lockObject)
        {
            // Acute status is decided locally only for Lock and Unlock on locks that support the
            // disastrous level. When it applies, the lock is stored as Acute with the current UTC
            // time and the CriticalBatteryDenyLockCommunicationDelay setting, and the server is
            // not asked.
            if (lockObject.SupportsBatteryLevelDisastrous &&
                (Type == LockControlRequestType.Lock || Type == LockControlRequestType.Unlock) &&
                CheckForAcuteBatteryLevel(lockObject))
            {
                var penaltyDelay = Core.Settings
                    .GetCoreSetting<TimeSpan>(CriticalBatteryDenyLockCommunicationDelay);

                await Core.DigitalKeyManager.Model.UpdateLockBatteryStatus(LockId, BatteryStatus.Acute,
                    TimeManager.GetTimeUTC(), penaltyDelay);

                return BatteryStatus.Acute;
            }

            // If the local check did not apply, the server's status is used when connected.
            // Otherwise the lock's last known status is the fallback.
            var connectionState = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
            if (connectionState == ServerConnectionState.Connected)
            {
                var batteryStatusRequest = new GetLockBatteryStatusRequest
                {
                    LockId = LockId,
                    Token = Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.CoreToken)
                };
                batteryStatusRequest.SetExecutingCore(Core);
                var batteryStatusInfo = await batteryStatusRequest.Process();

                Logger.Info(DEBUG_TAG, $"Renrito Care reports {batteryStatusInfo.Battery} battery status");

                // The value from the server is returned directly and is not stored on the lock
                // here.
                return batteryStatusInfo.Battery;
            }

            Logger.Info(DEBUG_TAG,
                $"No connection to Renrito Care. Unable to get battery status, using last known battery status: {lockObject.LastKnownBatteryStatus}.");

            // Offline fallback. This may be null, which CreateResponse treats as keeping the base
            // response's status.
            return lockObject.LastKnownBatteryStatus;
        }


        /// <summary>
        /// Compares this operation's readings with the lock's disastrous thresholds. With null lock
        /// information, every lifted comparison such as null &lt; 10 is false, so the method
        /// returns false.
        /// </summary>
        private bool CheckForAcuteBatteryLevel(Model.Lock lockObject)
        {
            // For resistor locks, either a low before-value or a low resistor after-value is
            // enough. For example, BatteryValueBefore 40 against a threshold of 50 is acute,
            // whatever the resistor reading.
            if (lockObject.BatteryResistorSupported && (lockInformationEventArgs?.BatteryValueBefore < lockObject.BatteryLevelDisastrousBeforeLockOperation || lockInformationEventArgs?.BatteryResistorValueAfter < lockObject.ResistorBatteryLevelDisastrous))
            {
                Logger.Info(DEBUG_TAG, $"Battery status is considered ACUTE since, Resistor value: {lockInformationEventArgs.BatteryResistorValueAfter} < {lockObject.ResistorBatteryLevelDisastrous}");
                Core.Analytics.TrackEvent("Detected ACUTE battery status in lock.", new Dictionary<string, string>()
                {
                    { "Battery resistor value", lockInformationEventArgs.BatteryResistorValueAfter.ToString() },
                    { "Lock operation type", Type.ToString() }
                });


                return true;
            }
            else if (lockInformationEventArgs?.BatteryValueBefore < lockObject.BatteryLevelDisastrousBeforeLockOperation ||
                     lockInformationEventArgs?.BatteryValueAfter < lockObject.BatteryLevelDisastrousAfterLockOperation)
            {
                // A lock with resistor support whose resistor check did not trigger still reaches
                // this plain before/after check.
                Logger.Info(DEBUG_TAG, $"Battery status is considered ACUTE since, Before value: {lockInformationEventArgs.BatteryValueBefore} < {lockObject.BatteryLevelDisastrousBeforeLockOperation} After value: {lockInformationEventArgs.BatteryValueAfter} < {lockObject.BatteryLevelDisastrousAfterLockOperation}");

                Core.Analytics.TrackEvent("Detected ACUTE battery status in lock.", new Dictionary<string, string>()
                {
                    { "Battery value before", lockInformationEventArgs.BatteryValueBefore.ToString() },
                    { "Battery value after", lockInformationEventArgs.BatteryValueAfter.ToString() },
                    { "Lock operation type", Type.ToString() }
                });

                return true;
            }

            // Not acute, or no lock information was received.
            return false;
        }

        /// <summary>
        /// Acts only on a successful unlock. A failure leaves state untouched and raises nothing.
        /// </summary>
        private void GunhildCommunicator_LockUnlocked(object sender, Communication.Communicators.Gunhild.LockControlledEventArgs e)
        {
            if (e.Success)
            {
                // The ?. skips the OnUnlock call when the dependency service yields no
                // implementation, and LockUnlocked is still raised.
                Xamarin.Forms.DependencyService.Get<ISpecialFeatures>()?.OnUnlock();
                LockUnlocked?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Overwrites the default true with the finished result, so the last event received decides
        /// the response value.
        /// </summary>
        private void GunhildCommunicator_LockControlledFinished(object sender, LockControlledFinishedEventArgs e)
        {
            this.lockControlSuccessful = e.Success;
        }


        /// <summary>
        /// Same role as the Gunhild finished handler, using the Tyra communicator's
        /// LockEngineControlSuccessfull flag.
        /// </summary>
        private void TyraCommunicator_OnLockControlled(object sender, Communication.Communicators.Tyra.LockControlledEventArgs e)
        {
            this.lockControlSuccessful = e.LockEngineControlSuccessfull;
        }

        /// <summary>
        /// Shared by the Harald, Tyra and Gunhild sessions. A later event replaces an earlier one,
        /// and the stored value feeds tracking, the battery checks and the response.
        /// </summary>
        private void Session_LockInformationExtracted(object sender, LockInformationEventArgs e)
        {
            this.lockInformationEventArgs = e;
        }
    }
}
