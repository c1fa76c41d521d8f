/*
 * Builds and tears down one lock session that reads or writes a lock's parameters over a Bluetooth
 * transport, for the Harald or Tyra protocol. CreateLockSession maps the request's Type onto the
 * protocol's operation enum, builds the matching parameter session and subscribes to its two
 * extraction events. The event handlers store the extracted configuration and properties in
 * private state, and CreateResponse copies that state into the response. DestroyLockSession
 * removes the subscriptions again. For a Set that carries HasBattery, CreateResponse also updates
 * the locally stored lock and awaits a battery-powered report, while a failed session creation
 * only queues a communication-failure report.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Harald;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra;
using DalviDex.AssistedLiving.Model;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Request to get or set lock parameters
    /// </summary>
    public class LockParametersRequest : AbstractLockSingleSessionRequest<LockParametersResponse>
    {
        private readonly string DEBUG_TAG;
        /// <summary>
        /// Defaults to an empty array and is handed to the session for both the Get and the Set
        /// operation types.
        /// </summary>
        public byte[] ParametersToSet { get; set; } = new byte[] { };
        public LockParametersRequest(string lockId) : base(lockId)
        {
            // Set once so that every log line from this request carries the lock id as a prefix.
            DEBUG_TAG = LockId + " - LockParametersRequest";
        }

        public LockParametersRequestType Type { get; set; }

        /// <summary>
        /// Null leaves the battery flag alone; it is only read in CreateResponse, and only when
        /// Type is Set.
        /// </summary>
        public bool? HasBattery { get; set; }

        /// <summary>
        /// Filled by an event handler while the session runs; if the session never raises the
        /// event, this stays null and the response carries null.
        /// </summary>
        private LockProperties LockProperties { get; set; }

        private LockParametersConfiguration LockParametersConfiguration { get; set; }

        internal override Task<AbstractSession> CreateLockSession(AbstractTransport transport, Model.Lock lockObject)
        {
            Logger.Info(DEBUG_TAG, $"Setting parameters: {ByteHelper.ByteArrayToString(ParametersToSet)} to device: {LockId}");
            // The lock's stored protocol picks the session class; any protocol other than Harald
            // or Tyra throws an unsupported-lock-version exception.
            switch (lockObject.Protocol)
            {
                case LockProtocolType.Harald:
                {
                    AbstractSession session;

                    ParameterOperationType operationType;

                    // Get and Set map one to one onto the protocol's own enum; any other value
                    // throws before a session or a subscription exists.
                    switch (Type)
                    {
                        case LockParametersRequestType.Get:
                            operationType = ParameterOperationType.Get;
                            break;
                        case LockParametersRequestType.Set:
                            operationType = ParameterOperationType.Set;
                            break;
                        default:
                            throw new DigitalKeyException(DigitalKeyErrorCode.Unknown, $"Unsupported Tyra lock control type; {Type}");
                    }

                    // Both handlers are attached before the session is returned, so data extracted
                    // during the run is captured; DestroyLockSession detaches them again.
                    session = new HaraldParameterSession(
                        transport,
                        lockObject.ObjectId,
                        operationType,
                        Core.AssistedLivingManager.Authorization,
                        Core.Settings,
                        Core.Analytics,
                        this.Core.DigitalKeyManager.Model,
                        this.Core.DigitalKeyManager.Server,
                        this.Core.ConnectionStatus,
                        Core.BluetoothManager,
                        ParametersToSet);

                    ((HaraldParameterSession)session).ExtractedLockProperties += ParameterSession_ExtractedLockProperties;

                    ((HaraldParameterSession)session).OnExtractedLockParametersConfiguration += ParameterSession_OnExtractedLockParametersConfiguration;
                    return Task.FromResult(session);
                }

                case LockProtocolType.Tyra:
                {
                    AbstractSession session;

                    TyraParameterOperationType operationType;

                    switch (Type)
                    {
                        case LockParametersRequestType.Get:
                            operationType = TyraParameterOperationType.Get;
                            break;
                        case LockParametersRequestType.Set:
                            operationType = TyraParameterOperationType.Set;
                            break;
                        default:
                            throw new DigitalKeyException(DigitalKeyErrorCode.Unknown, $"Unsupported Tyra lock control type; {Type}");
                    }

                    // Same mapping as the Harald branch, but the Tyra session is built without the
                    // server and connection-status services.
                    session = new TyraParameterSession(
                            transport,
                            lockObject.ObjectId,
                            operationType,
                            this.Core.AssistedLivingManager.Authorization,
                            this.Core.Settings,
                            this.Core.Analytics,
                            this.Core.DigitalKeyManager.Model,
                            this.Core.BluetoothManager,
                            ParametersToSet);

                    ((TyraParameterSession)session).OnExtractedLockParametersConfiguration += ParameterSession_OnExtractedLockParametersConfiguration;
                    ((TyraParameterSession)session).ExtractedLockProperties += ParameterSession_ExtractedLockProperties;

                    return Task.FromResult(session);
                }

                default:
                    throw new SharedCoreException(SharedCoreErrorCode.DigitalKey_Unsupported_Lock_Version, $"Unsupported Lock protocol: {lockObject.Protocol.ToString()}");
            }
        }

        internal override Task DestroyLockSession(AbstractSession session)
        {
            // Matches on the concrete session type; a session of any other type falls through and
            // nothing is removed.
            switch (session)
            {
                case TyraParameterSession tyraSession:
                    {
                        tyraSession.OnExtractedLockParametersConfiguration -= ParameterSession_OnExtractedLockParametersConfiguration;
                        tyraSession.ExtractedLockProperties -= ParameterSession_ExtractedLockProperties;
                        break;
                    }

                case HaraldParameterSession haraldSession:
                    {
                        haraldSession.OnExtractedLockParametersConfiguration -= ParameterSession_OnExtractedLockParametersConfiguration;
                        haraldSession.ExtractedLockProperties -= ParameterSession_ExtractedLockProperties;
                        break;
                    }
            }
            return Task.CompletedTask;
        }

        internal override void CreateSessionFailedReport(Exception exception)
        {
            // The as cast yields null for any other exception type, so the report falls back to
            // the Unknown error code and minor code 0.
            DigitalKeyException digitalKeyException = exception as DigitalKeyException;
            Logger.Debug(nameof(AbstractLockSessionRequest<LockParametersResponse>), $"Adding comm-fail report for submission to backend 'later'");
            // LocationId is filled only when the object holder is a Location, otherwise it is
            // empty; Process is not awaited here, and its task is passed to ForgetOrThrow with
            // ImmediateSync off.
            new CreateLockReportRequest(new CommunicationFailedLockReport
            {
                ErrorCode = digitalKeyException?.ErrorCode ?? (int)DigitalKeyErrorCode.Unknown,
                MinorErrorCode = digitalKeyException?.MinorErrorCode ?? 0,
                LockId = LockId,
                LocationId = this.TypeOfObjectHolder == RenritoObjectHolderType.Location ? this.ObjectHolderId : string.Empty
            },
            this.ClientIds.ToArray())
            {
                Token = this.Token,
                ImmediateSync = false
            }.SetExecutingCore(this.Core).Process().ForgetOrThrow();
        }

        protected override async Task<LockParametersResponse> CreateResponse()
        {
            Logger.Info(DEBUG_TAG, $"Creating lock-param response");
            // The base class builds the response first, and the values captured by the event
            // handlers are copied onto it afterwards.
            var response = await base.CreateResponse();

            response.LockParametersConfiguration = this.LockParametersConfiguration;
            response.LockProperties = this.LockProperties;

            // Example: Set with HasBattery false stores BatteryPowered false on the local lock and
            // reports IsBatteryPowered false; a Get, or a null HasBattery, skips the whole block.
            if (this.Type == LockParametersRequestType.Set && this.HasBattery != null)
            {
                var lockObjects = await this.Core.DigitalKeyManager.Model.GetLockByObjectId(this.LockId);
                // A null check: if the lock is not found locally, storing is skipped but the
                // report below is still sent.
                if (lockObjects is { })
                {
                    lockObjects.BatteryPowered = this.HasBattery.Value;
                    await Core.DigitalKeyManager.Model.StoreLock(lockObjects);
                }
                // Unlike the failure report, this one is awaited, so its errors surface through
                // CreateResponse; it carries no client ids and an empty LocationId.
                await new CreateLockReportRequest(
                    new IsBatteryPoweredLockReport
                    {
                        IsBatteryPowered = this.HasBattery.Value,
                        LockId = this.LockId,
                        LocationId = string.Empty
                    },
                    new string[0])
                {
                    Token = this.Token
                }.SetExecutingCore(this.Core).Process();
            }
            return response;
        }

        /// <summary>
        /// Receive he initial lock parameters, which we will pass to the requestor == app-UI
        /// </summary>
        private void ParameterSession_OnExtractedLockParametersConfiguration(object sender, LockParametersConfiguration lockParametersConfiguration)
        {
            Logger.Debug(nameof(AbstractLockSessionRequest<LockParametersResponse>), $"Extracted lock-data object! Save it for response-generation");
            // Each raised event overwrites the previous value, so the last configuration extracted
            // is the one returned.
            this.LockParametersConfiguration = lockParametersConfiguration;
        }

        /// <summary>
        /// Receive he initial lock properties, which we will pass to the requestor == app-UI
        /// </summary>
        private void ParameterSession_ExtractedLockProperties(object sender, LockProperties lockProperties)
        {
            Logger.Debug(nameof(AbstractLockSessionRequest<LockParametersResponse>), $"Extracted lock-data object! Save it for response-generation");
            // Each raised event overwrites the previous value, so the last properties extracted
            // are the ones returned.
            this.LockProperties = lockProperties;
        }
    }
}
