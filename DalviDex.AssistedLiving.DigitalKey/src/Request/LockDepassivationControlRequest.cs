/*
 * Depassivates a lock over one Tyra session. The request's Type is turned into a Tyra Lock or
 * Unlock command, and the Harald protocol is rejected as not implemented. Progress events from the
 * session are passed on to this request's own listeners. The continue flag and the battery status
 * from the session are kept in fields, and CreateResponse copies them into the result. If the
 * session cannot be created, a deferred communication-failure report is queued.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Model;
using DalviDex.Bluetooth.Transport;

using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	public class LockDepassivationControlRequest : AbstractLockSingleSessionRequest<LockControlResponse>
	{
		private readonly string DEBUG_TAG;

		/// <summary>
		/// Holds the last value from the session's OnContinueDepassivation event. It stays false if
		/// the session never raises that event.
		/// </summary>
		private bool continueDepassivation = false;

		public LockControlRequestType Type { get; set; }

		public event EventHandler<DepassivationProgressEventArgs> OnDepassivationProgress;

		/// <summary>
		/// Unknown means the session reported no status, so CreateResponse keeps the base
		/// response's value.
		/// </summary>
		private BatteryStatus customBatteryStatus = BatteryStatus.Unknown;

		public LockDepassivationControlRequest(string lockId) : base(lockId)
		{
			DEBUG_TAG = LockId + " - " + nameof(LockDepassivationControlRequest);
		}

		internal override Task<AbstractSession> CreateLockSession(AbstractTransport transport, Lock lockObject)
		{
			switch (lockObject.Protocol)
			{
				case LockProtocolType.Harald:
					throw new SharedCoreException(SharedCoreErrorCode.NotYetImplemented);
				case LockProtocolType.Tyra:
					// Only Lock and Unlock map to a Tyra command. Any other Type throws before a
					// session is built, so no handlers get attached.
					TyraLockControlType controlType = Type switch
					{
						LockControlRequestType.Lock => TyraLockControlType.Lock,
						LockControlRequestType.Unlock => TyraLockControlType.Unlock,
						_ => throw new DigitalKeyException(DigitalKeyErrorCode.Unknown, "Unsupported Tyra lock depassivation type; " + Type.ToString()),
					};
					TyraLockDepassivationSession session = new TyraLockDepassivationSession(
						transport,
						lockObject.ObjectId,
						controlType,
						Core.AssistedLivingManager.Authorization,
						Core.Settings,
						Core.Analytics,
						Core.DigitalKeyManager.Model,
						Core.BluetoothManager);
					// These three subscriptions are undone in DestroyLockSession. Without that,
					// the session would keep a reference to this request.
					session.OnDepassivationProgress += Session_OnDepassivationProgress;
					session.OnContinueDepassivation += Session_OnContinueDepassivation;
					session.OnCustomBatteryStatus += Session_OnCustomBatteryStatus;
					return Task.FromResult<AbstractSession>(session);
				default:
					throw new SharedCoreException(SharedCoreErrorCode.NotSupported, "Unsupported Lock protocol: " + lockObject.Protocol.ToString());
			}
		}

		internal override Task DestroyLockSession(AbstractSession session)
		{
			// Only Tyra sessions were subscribed, so other session types need no cleanup.
			if(session is TyraLockDepassivationSession tyraSession)
			{
				tyraSession.OnDepassivationProgress -= Session_OnDepassivationProgress;
				tyraSession.OnContinueDepassivation -= Session_OnContinueDepassivation;
				tyraSession.OnCustomBatteryStatus -= Session_OnCustomBatteryStatus;
			}
			return Task.CompletedTask;
		}

		internal override void CreateSessionFailedReport(Exception exception)
		{
			// There should be no need to try logging this here, since the comm should always initially just fail if it cannot be established
			DigitalKeyException digitalKeyException = exception as DigitalKeyException;

			Logger.Debug(DEBUG_TAG,
				"Adding comm-fail report for submission to backend 'later'");
			// A non-DigitalKeyException is reported as Unknown with minor code 0. The location id
			// is filled only for Location holders, and ImmediateSync false defers sending.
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
			// The report is started without being awaited, so this method returns before the
			// report is processed.
			createLockReportRequest.Process().ForgetOrThrow(nameof(CreateSessionFailedReport));
		}

		protected override async Task VerifyPreconditions()
		{
			Lock lockObject = await Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);
			// Comparing with true lets a lock missing from the model (null) pass. Only a lock
			// flagged as battery-resistor capable is rejected.
			if (lockObject?.BatteryResistorSupported == true)
			{
				throw new SharedCoreException(SharedCoreErrorCode.NotYetImplemented);
			}

			// The group-mapping check runs only when RestrictedLocksSupported is off. Here
			// ObjectHolderId holds the cabinet id.
			if (TypeOfObjectHolder == RenritoObjectHolderType.MedicineCabinet &&
				!Core.Settings.GetCoreSetting<bool>(DigitalKeySettingTypes.RestrictedLocksSupported))
			{
				var usersGroups = await Core.AssistedLivingManager.Model.GetGroupsForResource(Core.AssistedLivingManager.Authorization.CurrentUserId);
				bool hasPermission = await Core.DigitalKeyManager.Model.HasGroupMedicineCabinetMapping(usersGroups.Select((g) => g.ObjectId).ToList(), ObjectHolderId);
				if (!hasPermission)
				{
					throw new DigitalKeyException(DigitalKeyErrorCode.LockOperationPermissionMissing);
				}
			}
			// Base checks run after the local ones, so a permission or battery-resistor failure
			// surfaces first.
			await base.VerifyPreconditions();
		}

		protected override async Task<LockControlResponse> CreateResponse()
		{
			Logger.Info(DEBUG_TAG, "Creating lock-depass response");
			LockControlResponse response = await base.CreateResponse();
			response.AskForDepassivation = continueDepassivation;
			// The session's status replaces the base one only if battery display is enabled and
			// the session reported something other than Unknown.
			if (Core.Settings.GetCoreSetting<bool>(DigitalKeySettingTypes.DisplayLockBatteryStatus) && customBatteryStatus != BatteryStatus.Unknown)
			{
				response.BatteryStatus = customBatteryStatus;
			}
			Logger.Info(DEBUG_TAG, "Lock Control Completed");
			return response;
		}

		private void Session_OnDepassivationProgress(object sender, DepassivationProgressEventArgs e)
		{
			OnDepassivationProgress?.Invoke(this, e);
		}

		private void Session_OnContinueDepassivation(object sender, bool e)
		{
			// A later event overwrites an earlier one, so only the last value reaches the
			// response.
			continueDepassivation = e;
		}

		private void Session_OnCustomBatteryStatus(object sender, BatteryStatus status)
		{
			customBatteryStatus = status;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Clearing subscribers means later progress events reach no one once the request
				// is disposed.
				OnDepassivationProgress = null;
			}
			base.Dispose(disposing);
		}
	}
}
