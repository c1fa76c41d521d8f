/*
 * Builds one lock session that drives a lock's reference, implemented only for the Tyra protocol.
 * A Harald lock throws NotImplemented, and any other protocol throws an unsupported-lock-version
 * exception. No events are subscribed, so DestroyLockSession has nothing to undo, and
 * CreateResponse returns the base response unchanged. If session creation fails, a
 * communication-failure report is handed off without being awaited.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Harald;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Model;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Request to drive lock reference (or reset it)
    /// </summary>
    public class LockReferenceDriveRequest : AbstractLockSingleSessionRequest<LockReferenceDriveResponse>
    {
        private readonly string DEBUG_TAG;
        public LockReferenceDriveRequest(string lockId) : base(lockId)
        {
            // Prefixes every log line from this request with the lock id.
            DEBUG_TAG = LockId+" - LockReferenceDriveRequest";
        }

        internal override Task<AbstractSession> CreateLockSession(AbstractTransport transport, Model.Lock lockObject)
        {
            switch (lockObject.Protocol)
            {
                case LockProtocolType.Harald:
                    {
                        // Harald locks reach this branch and fail before any session is created.
                        throw new SharedCoreException(SharedCoreErrorCode.NotImplemented);
                       
                    }

                case LockProtocolType.Tyra:
                {
                    AbstractSession session;
                 
                    // The request's ClientIds are passed into the session itself, together with
                    // the lock id and the shared core services.
                    session = new TyraLockReferenceDriveSession(
                            transport,
                            ClientIds,
                            lockObject.ObjectId,
                            this.Core.AssistedLivingManager.Authorization,
                            this.Core.Settings,
                            this.Core.Analytics,
                            this.Core.DigitalKeyManager.Model,
                            this.Core.BluetoothManager);
                    
                    return Task.FromResult(session);
                }

                default:
                    throw new SharedCoreException(SharedCoreErrorCode.DigitalKey_Unsupported_Lock_Version, $"Unsupported Lock protocol: {lockObject.Protocol.ToString()}");
            }
        }

        internal override Task DestroyLockSession(AbstractSession session)
        {
            // CreateLockSession attaches no handlers, so there is nothing to release here.
            return Task.CompletedTask;
        }

        internal override void CreateSessionFailedReport(Exception exception)
        {
            // A non-DigitalKeyException becomes null, so the report uses the Unknown code and
            // minor code 0.
            DigitalKeyException digitalKeyException = exception as DigitalKeyException;
            Logger.Debug(DEBUG_TAG, $"Adding comm-fail report for submission to backend 'later'");
            // LocationId is set only for a Location holder; Process is not awaited, and its task
            // is passed to ForgetOrThrow with ImmediateSync off.
            new CreateLockReportRequest(new CommunicationFailedLockReport
                                        {
                                            ErrorCode = digitalKeyException?.ErrorCode ?? (int) DigitalKeyErrorCode.Unknown,
                                            MinorErrorCode = digitalKeyException?.MinorErrorCode ?? 0,
                                            LockId = LockId,
                                            LocationId = this.TypeOfObjectHolder == RenritoObjectHolderType.Location ? this.ObjectHolderId : string.Empty
                                        },
                                        this.ClientIds.ToArray())
            {
                Token = this.Token,
                ImmediateSync = false
            }
                                   .SetExecutingCore(this.Core).Process().ForgetOrThrow();
        }

        protected override async Task<LockReferenceDriveResponse> CreateResponse()
        {
     
            Logger.Info(DEBUG_TAG, $"Creating lock-param response");
            // No session data is added, so the response is exactly what the base class builds.
            var response = await base.CreateResponse();
            return response;
        }
    }
}
