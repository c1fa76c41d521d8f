using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Settings;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Transport;
using SharedCore;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Request;
using SharedCore.Request.Dependency;
using SharedCore.Time;
using Logger = SharedCore.Logging.Logger;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public abstract class AbstractLockSessionRequest<R> : AbstractLoggedInRequest<R, IDigitalKeySupportedCore>
        where R : AbstractLockSessionResponse, new()
    {
        /// <summary>
        /// Gets the lock transport for this lock session request. Use "<see cref="LockTransportType.Unknown"/>" for default transport selection
        /// based on current supported, preferred or most reliable lock transport.
        /// </summary>
        internal LockTransportType LockTransport { get; set; } = LockTransportType.Unknown;

        private readonly string DEBUG_TAG;
        private AbstractSession? currentSession;
        
        public string ObjectHolderId { get; set; } = string.Empty;

        public List<string> ClientIds { get; set; } = new();

        /// <summary>
        /// Object holder type
        /// </summary>
        public RenritoObjectHolderType TypeOfObjectHolder { get; set; }

        /// <summary>
        /// Gets the lock identification string (AccessObject or LockIndex).
        /// </summary>
        public string LockId { get; }

        /// <summary>
        /// Gets or sets whether the lock session request should ignore the screen lock.
        /// </summary>
        internal bool IgnoreScreenLock { get; set; }

        /// <summary>
        /// Wait for disconnect
        /// </summary>
        internal bool WaitForDisconnect { get; set; }

        /// <summary>
        /// Occurs when the lock session request is connecting.
        /// </summary>
        public event Action? IsConnecting;

        /// <summary>
        /// Occurs when lock session request is connected.
        /// </summary>
        public event Action<ConnectionResult>? ConnectionComplete;

        protected AbstractLockSessionRequest(string lockId)
        {
            this.LockId = lockId;
            // The lock id prefixes every log line, so logs from concurrent lock requests can be
            // told apart.
            this.DEBUG_TAG = this.LockId + " - " + nameof(AbstractLockSessionRequest<R>);
        }

        public override RequestDependency[] GetRequestDependencies()
        {
            // Declares a dependency on this lock id, keyed by LockId.
            return new[] {
                new RequestDependency(RequestDependencyType.Lock, this.LockId)
            };
        }


        /// <inheritdoc cref="Request.IsCancellable"/>
        public override bool IsCancellable()
        {
            // With no running session the request counts as cancellable. Once a session runs, that
            // session decides.
            return this.currentSession == null || this.currentSession.IsCancellable();
        }

        /// <summary>
        /// Cancel request.
        /// </summary>
        public override bool Cancel()
        {
            // The status update and the session cancel only happen when the base accepted the
            // cancel.
            if (base.Cancel())
            {
                // Show status
                this.UpdateStatus(SharedResources.Resources.SharedResource.TextAborting);

                Logger.Debug(DEBUG_TAG, "Cancel Session");

                // Null when no session is running, for example before RunSession or after it has
                // finished.
                this.currentSession?.Cancel();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dispose request.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                // Events
                this.IsConnecting = null;
                this.ConnectionComplete = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Process request.
        /// </summary>
        protected override async Task<R> ProcessRequest()
        {
            Logger.Debug(DEBUG_TAG, "Lock session requested, marking Core as busy (no timer ticks)");

            // Verify and get lock
            Lock? lockObject = await Core.DigitalKeyManager!.Model.GetLockByObjectId(this.LockId);
            if (lockObject == null)
            {
                // The lock must exist in the local model before any transport is chosen.
                throw new SharedCoreException(SharedCoreErrorCode.RequestMissingObject, "Missing required objects");
            }

            // Check if lock transport is set
            LockTransportType lockTransport = this.LockTransport;
            // An explicit transport wins. Unknown lets the lock pick its default using the
            // Bluetooth manager's state.
            if (lockTransport == LockTransportType.Unknown)
            {
                lockTransport = lockObject.ExtractDefaultLockTransport(Core.BluetoothManager);
            }

            // Check whether lock object is compatible with the new lock transport
            if (!lockObject.IsCompatibleWithLockTransport(lockTransport))
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.IncompatibleLockTransport);
            }

            // -- Handle existing protocols
            // Check support for legacy protocol + check if device are permitted to communicate with lock
            if (lockObject.Protocol == LockProtocolType.Harald
                && Core.Settings.GetCoreSetting<SystemLockProtocols>(AssistedLivingSettingTypes.SystemLockProtocolType) == SystemLockProtocols.Tyra)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.DeviceDontSupportLockProtocol);
            }
            // Check whether device are permitted to communicate with lock with legacy protocol
            if (lockObject.Protocol == LockProtocolType.Harald
                && !Core.Settings.GetCoreSetting<bool>(AssistedLivingSettingTypes.LegacyModeActivated))
            {
                throw new AssistedLivingException(AssistedLivingErrorCode.LegacyModeNotActivated);
            }

            // Log params
            Logger.Info(DEBUG_TAG, "Using lock " + this.LockId + " with serial number " + lockObject.SerialNumber);

            AbstractTransport transport;
            switch (lockTransport)
            {
                case LockTransportType.Classic:
                    // Get deviceAddress for lock
                    var deviceAddress = string.Empty;
                    // A secondary address, when present, takes precedence over the primary device
                    // address.
                    if (!string.IsNullOrEmpty(lockObject.SecondaryDeviceAddress))
                    {
                        deviceAddress = lockObject.SecondaryDeviceAddress;
                    }
                    else
                    {
                        deviceAddress = lockObject.DeviceAddress;
                    }

                    // Verify that the device address is a valid address
                    if (string.IsNullOrEmpty(deviceAddress) && !BluetoothHelpers.IsBluetoothAddress(deviceAddress))
                    {
                        throw new SharedCoreException(SharedCoreErrorCode.MissingDeviceAddress);
                    }

                    // Create BT classic (RFCOMM)
                    transport = Core.DigitalKeyManager!.SessionTransportFactory.GetRfcommClientTransport(BluetoothUuids.RFCOMM_SPP_SERVICE, deviceAddress, false, WaitForDisconnect);
                    break;
                case LockTransportType.BLE:
                    // Get serial number for lock
                    var lockSerialNumber = lockObject.SerialNumber;

                    // Verify that the serial number is a valid address
                    if (string.IsNullOrEmpty(lockSerialNumber) && !BluetoothHelpers.IsSerialNumber(lockSerialNumber))
                    {
                        throw new DigitalKeyException(DigitalKeyErrorCode.SuppliedSerialNumberIncorrect);
                    }

                    // Create Bluetooth LE Central Client Transport
                    if (lockObject.Protocol == LockProtocolType.Tyra)
                    {
                        transport = new TyraSessionTransport(Core.BluetoothManager, lockObject.SerialNumber, lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);
                    }
                    else if (lockObject.Protocol == LockProtocolType.Gunhild)
                    {
                        transport = new GunhildSessionTransport(Core.BluetoothManager, lockObject.SerialNumber, lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);
                    }
                    else
                    {
                        throw new DigitalKeyException($"Protocol {lockObject.Protocol} is not supported for Transport {lockTransport}");
                    }

                    // Store discovered cbuuid if we don't have it
                    if (transport is BleCentralSessionTransport bleCentralTransport 
                        && string.IsNullOrWhiteSpace(lockObject.DiscoveredIdentifier))
                    {
                        Logger.Debug(this.DEBUG_TAG, "No known discovered identifier for lock -- hook-up and try to identify it!");
                        // The handler saves the identifier through a fresh model lookup in
                        // DiscoveredIdentifier, so later sessions can pass it to the transport. It
                        // is only hooked up when the lock has no identifier stored yet.
                        bleCentralTransport.OnIdentifierHasBeenDiscovered += async (sender, identifier) => await DiscoveredIdentifier(identifier);
                    }

                    break;
                default:
                    throw new DigitalKeyException(DigitalKeyErrorCode.IncompatibleLockTransport);
            }

            // Process request
            await this.ProcessRequest(transport, lockObject);

            // Create response
            var response = await this.CreateResponse();

            // Calculate lock operation block warning
            if (Core.Settings.GetCoreSetting<bool>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunication))
            {
                var blockLockOperationsLimit = await lockObject.TimeLeftUntilBlockedLockOperation(Core.Settings, Core.DigitalKeyManager.Model);
                // TimeSpan.MaxValue means no blocking is pending, so the warning only appears when
                // a real limit exists.
                if (blockLockOperationsLimit < TimeSpan.MaxValue)
                {
                    response.TimeUntilLockOperationAreBlocked = blockLockOperationsLimit;
                    response.ShowLockOperationBlockingWarning = true; // NOTE: This is global for all lock communication from the app
                }
            }

            return response;
        }

        /// <summary>
        /// Create response
        /// </summary>
        protected virtual Task<R> CreateResponse()
        {
            // The default response is empty. ProcessRequest then adds the battery warning fields
            // to it.
            return Task.FromResult(new R());
        }

        /// <summary>
        /// Returns true when the session ran, false when it was skipped because of cancellation,
        /// and throws the session's own exception on failure.
        /// </summary>
        internal virtual async Task<bool> RunSession(AbstractSession session)
        {
            Logger.Debug(DEBUG_TAG, "Run session " + session);
            // Checked after the session has already been written to the log, so the log line can
            // show an empty session.
            if (session == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.RequestMissingObject, "Invalid session!");
            }

            // Check cancelled
            if (HasBeenCancelled)
            {
                Logger.Debug(DEBUG_TAG, "Ignore session -- we've cancelled this one!");
                return false;
            }

            // The session is stored before the events are hooked up, so a Cancel arriving while it
            // runs reaches it and IsCancellable defers to it.
            this.currentSession = session;
            Exception? capturedException = null;

            try
            {
                // Hook-up session events
                this.currentSession.OnSettingUp += CurrentSession_OnSettingUp;
                this.currentSession.OnSetupComplete += CurrentSession_OnSetupComplete;
                this.currentSession.OnSessionStatusUpdate += CurrentSession_OnSessionStatusUpdate;
                this.currentSession.OnLockReportCreated += Session_OnLockReportCreated;

                // Run session!
                Logger.Debug(DEBUG_TAG, "Running session!");
                await this.currentSession.Run();
            }
            catch (Exception exception)
            {
                Logger.Debug(DEBUG_TAG, "Session failed: " + exception.Message);
                // Filed before the exception is captured, so every failed run leaves a report even
                // though the caller later gets the exception.
                this.CreateSessionFailedReport(exception);
                capturedException = exception;
            }
            finally
            {
                // Clear events
                this.currentSession.OnSettingUp -= CurrentSession_OnSettingUp;
                this.currentSession.OnSetupComplete -= CurrentSession_OnSetupComplete;
                this.currentSession.OnSessionStatusUpdate -= this.CurrentSession_OnSessionStatusUpdate;
                this.currentSession.OnLockReportCreated -= this.Session_OnLockReportCreated;
            }

            // Reset last background sync time
            this.Core.DigitalKeyManager!.BackgroundSyncReportsTime = DateTime.MinValue.ToUniversalTime();

            Logger.Debug(DEBUG_TAG, "Running session completed!");

            // Reset session
            this.currentSession = null;

            // Throw captured exception
            if (capturedException != null)
            {
                // Rethrown only after the events are detached, the sync time is reset and the
                // session is cleared, so the caller still sees the failure.
                throw capturedException;
            }

            return true;
        }
        private void CurrentSession_OnSessionStatusUpdate(object? sender, CoreStatusUpdateEventArgs statusEventArgs)
        {
            this.UpdateStatus(statusEventArgs.Message, statusEventArgs.CancelSupported, statusEventArgs.Progress);
        }

        private void CurrentSession_OnSetupComplete(ConnectionResult connectionResult)
        {
            this.ConnectionComplete?.Invoke(connectionResult);
        }

        private void CurrentSession_OnSettingUp()
        {
            this.IsConnecting?.Invoke();
        }

        private void Session_OnLockReportCreated(object? sender, LockReportCreatedEventArgs e)
        {
            OnCreateLockReport(e.Report);
        }

        protected void OnCreateLockReport(LockReport lockReport)
        {
            // Every report from a session is tagged with this request's lock. The location is only
            // set when the object holder is a location.
            lockReport.LockId = LockId;
            if (TypeOfObjectHolder == RenritoObjectHolderType.Location)
            {
                lockReport.LocationId = ObjectHolderId;
            }

            // Filed without awaiting. ForgetOrThrow is given the method name as its tag, and this
            // method returns without waiting for the report request to finish.
            var createLockReportRequest = new CreateLockReportRequest(lockReport, ClientIds.ToArray())
            {
                Token = Token,
                ImmediateSync = false, // When opening the app do not sync these reports immediately as there is session reports too
            };
            createLockReportRequest.SetExecutingCore(Core);
            createLockReportRequest.Process().ForgetOrThrow(nameof(OnCreateLockReport));
        }

        /// <summary>
        /// Reloads the lock rather than using the instance from ProcessRequest, and saves nothing
        /// if the lock no longer exists.
        /// </summary>
        internal async Task DiscoveredIdentifier(string identifier)
        {
            Logger.Debug(DEBUG_TAG, "Discovered identifier for lock! Great stuff -- save it for later/next usage!");

            Lock? lockObject = await Core.DigitalKeyManager!.Model.GetLockByObjectId(this.LockId);
            if (lockObject != null)
            {
                Logger.Debug(DEBUG_TAG, "Storing discovered identifier: " + identifier + " for lock with id: " + LockId);

                // Store discovered identifier on lock
                lockObject.DiscoveredIdentifier = identifier;

                // Save object to model
                await Core.DigitalKeyManager!.Model.StoreLock(lockObject);
            }
        }

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            // Check lock access schedule denial
            if (Core.ShouldApplicationLockBeActive() && !IgnoreScreenLock)
            {
                // Activate screen lock
                await Core.ActivateScreenLockInternal();

                // Abort request -- client needs to unlock screen first!
                throw new AssistedLivingException(AssistedLivingErrorCode.ScreenLockImminent);
            }

            // -- Automatic time setting for server connection request
            if (Core.Settings.GetCoreSetting<bool>(AssistedLivingSettingTypes.RequireAutomaticTimeAndTimeZone))
            {
                await TimeManager.ValidateDeviceTime<ServerConnection>(Core.ConnectionStatus, Core.Analytics);
            }

            // -- Evaluate lock access schedules
            if (Core.DigitalKeyManager!.CurrentWorkspace.ActiveLockAccessSchedules != null)
            {
                // Evaluate with device time
                var lockAccessScheduleState = await Core.DigitalKeyManager!.CurrentWorkspace.EvaluateLockAccessSchedule(Core.DigitalKeyManager!.CurrentWorkspace.ActiveLockAccessSchedules);
                // Each denied state has its own error code, so the client can tell a schedule
                // denial from a failure to verify the time. Any other state lets the request
                // continue.
                if (lockAccessScheduleState == LockAccessScheduleState.DeniedAccordningToSchedule)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.MissingAccessByLockAccessSchedule);
                }

                // Check for time evaluation failure
                if (lockAccessScheduleState == LockAccessScheduleState.DeniedUnableToVerifyTime)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.MissingAccessByLockAccessScheduleTimeValidationFailed);
                }
            }

            // -- Check if a lock communication is denied according to low battery decision              
            if (Core.Settings.GetCoreSetting<bool>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunication))
            {
                Lock? lockObject = await Core.DigitalKeyManager!.Model.GetLockByObjectId(LockId);
                if (lockObject == null)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.MissingLock);
                }

                var blockLockOperationsLimit = await lockObject.TimeLeftUntilBlockedLockOperation(Core.Settings, Core.DigitalKeyManager.Model);
                // Zero means the critical-battery period has already run out. Any positive time
                // still lets the session run, and ProcessRequest then reports the remaining time
                // as a warning.
                if (blockLockOperationsLimit == TimeSpan.Zero)
                {
                    throw new DigitalKeyException(DigitalKeyErrorCode.LockBatteryCriticalForTooLong);
                }
            }

            // -- Check Bluetooth as is required for all lock session
            if (!Core.BluetoothManager!.IsBluetoothEnabled)
            {
                throw new SharedCoreException(SharedCoreErrorCode.BluetoothNoEnabled);
            }

            // -- Request permission for Bluetooth -- on Xamarin a generic request for all permissions
            await DevicePermissions.CheckAndRequestBluetoothPermissionAsync();
        }

        /// <summary>
        /// Process request
        /// </summary>
        /// <param name="transport">Transport to use</param>
        /// <returns></returns>
        internal abstract Task ProcessRequest(AbstractTransport transport, Lock lockObject);

        /// <summary>
        /// Called from RunSession's catch with the session exception, before that exception is
        /// rethrown.
        /// </summary>
        internal abstract void CreateSessionFailedReport(Exception exception);

    }
}
