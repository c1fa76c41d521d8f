/*
 * Factory-resets a lock over one Tyra session. The Harald protocol is rejected as not implemented,
 * and any other protocol as unsupported. If session creation fails, a deferred
 * communication-failure report is queued, unless the lock rejected the command as unsupported or
 * invalid. The response is the base class's result, unchanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Helpers;

using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra;
using DalviDex.AssistedLiving.Model;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	public class LockFactoryResetRequest : AbstractLockSingleSessionRequest<LockFactoryResetResponse>
	{
		private readonly string DEBUG_TAG;

		public LockFactoryResetRequest(string lockId) : base(lockId)
		{
			DEBUG_TAG = LockId + " - " + nameof(LockFactoryResetRequest);
		}

		internal override Task<AbstractSession> CreateLockSession(AbstractTransport transport, Lock lockObject)
		{
			// The session is built synchronously, and Task.FromResult only wraps it to fit the
			// asynchronous override.
			AbstractSession session = lockObject.Protocol switch
			{
				LockProtocolType.Harald => throw new SharedCoreException(SharedCoreErrorCode.NotYetImplemented),
				LockProtocolType.Tyra => new TyraLockFactoryResetSession(
					transport,
					lockObject.ObjectId,
					Core.AssistedLivingManager.Authorization,
					Core.Settings,
					Core.Analytics,
					Core.DigitalKeyManager.Model,
					Core.BluetoothManager),
				_ => throw new SharedCoreException(SharedCoreErrorCode.NotSupported, "Unsupported Lock protocol: " + lockObject.Protocol.ToString()),
			};
			return Task.FromResult(session);
		}

		internal override Task DestroyLockSession(AbstractSession session)
		{
			// No events were subscribed on the factory-reset session, so teardown has nothing to
			// undo.
			return Task.CompletedTask;
		}

		internal override void CreateSessionFailedReport(Exception exception)
		{
			// There should be no need to try logging this here, since the comm should always initially just fail if it cannot be established
			DigitalKeyException digitalKeyException = exception as DigitalKeyException;

			// Because of null-conditional access, an exception that is not a DigitalKeyException
			// never matches here and falls through to the report.
			if(digitalKeyException?.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothCommandNotSupported
				|| digitalKeyException?.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothInvalidCommand)
			{
				Logger.Info(DEBUG_TAG,
					"No Error-report for Invalid command, since that is a valid response for this Command ie. lock might not be up-to-date");
				return;
			}
			
			Logger.Debug(DEBUG_TAG,
				"Adding comm-fail report for submission to backend 'later'");
			// Non-DigitalKey exceptions are reported as Unknown with minor code 0. The location id
			// is kept only for Location holders, and the report waits for a later sync.
			CreateLockReportRequest createLockReportRequest = new CreateLockReportRequest(
				new Model.Reports.CommunicationFailedLockReport()
				{
					ErrorCode = digitalKeyException?.ErrorCode ?? (int)DigitalKeyErrorCode.Unknown,
					MinorErrorCode = digitalKeyException?.MinorErrorCode ?? 0,
					LockId = LockId,
					LocationId = TypeOfObjectHolder == RenritoObjectHolderType.Location ? ObjectHolderId : string.Empty,
				},
				ClientIds.ToArray())
			{
				Token = Token,
				ImmediateSync = false,
			};
			createLockReportRequest.SetExecutingCore(Core);
			// The report is fired without being awaited, so this method returns before it is
			// processed.
			createLockReportRequest.Process().ForgetOrThrow(nameof(CreateSessionFailedReport));
		}

		protected override async Task<LockFactoryResetResponse> CreateResponse()
		{
			// Adds only logging to the base response.
			Logger.Info(DEBUG_TAG, "Creating lock-param response");
			LockFactoryResetResponse response = await base.CreateResponse();
			return response;
		}
	}
}
