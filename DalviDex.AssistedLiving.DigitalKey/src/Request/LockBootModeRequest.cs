/*
 * Puts a lock into boot mode by building the session that matches its protocol, and passes the
 * Harald session's button-press prompt on to this request's own RequireButtonPress subscribers.
 * CreateLockSession chooses a Tyra or Harald session from lockObject.Protocol; the Harald path
 * needs Version set beforehand. DestroyLockSession removes the handler that CreateLockSession
 * attached, and Dispose drops outside subscribers before base cleanup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Harald;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.Bluetooth.Transport;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	internal class LockBootModeRequest : AbstractLockSingleSessionRequest<LockUpgradeFirmwareResponse>
	{

		/// <summary>
		/// Built once in the constructor from LockId, e.g. lock "L1" gives "L1 -
		/// LockBootModeRequest".
		/// </summary>
		private readonly string DEBUG_TAG;

		/// <summary>
		/// Raised only when a Harald boot-mode session asks for a button press; with no subscriber
		/// the prompt is logged and goes nowhere.
		/// </summary>
		public event Action RequireButtonPress;
		
		/// <summary>
		/// Handed to either session type as its boot-mode transport; stays Unknown unless the
		/// caller sets it first.
		/// </summary>
		public LockTransportType BootModeLockTransport { get; set; } = LockTransportType.Unknown;

		/// <summary>
		/// Read only on the Harald path, where null means no OTA upgrade support and session
		/// creation throws.
		/// </summary>
		public SoftwareVersion Version { get; set; }
		
		public LockBootModeRequest(string lockId) : base(lockId)
		{
			DEBUG_TAG = LockId + " - " + nameof(LockBootModeRequest);
		}

		public override bool IsCancellable()
		{
			// Always false for boot-mode requests.
			return false;
		}

		internal override Task<AbstractSession> CreateLockSession(AbstractTransport transport, Model.Lock lockObject)
		{

			Logger.Info(DEBUG_TAG, "Creating 'suitable' session for putting the lock " + LockId + " into bootmode for boot-mode transport " + LockTransport.ToString(), "CreateLockSession");

			AbstractSession lockSession = null;

			// Tyra and Harald are the only protocols handled; each builds its own session type
			// with a different set of core services.
			switch (lockObject.Protocol)
			{
				case LockProtocolType.Tyra:
				{
					lockSession = new TyraBootModeSession(
						transport,
						ClientIds,
						lockObject.ObjectId,
						BootModeLockTransport,
						Core.AssistedLivingManager.Authorization,
						Core.Settings,
						Core.Analytics,
						Core.DigitalKeyManager.Model,
						Core.BluetoothManager);
				}
				break;


				case LockProtocolType.Harald:
				{
					if (Version == null)
					{
						Logger.Info(DEBUG_TAG, "Opps -- lock does NOT support OTA upgrades!", "CreateLockSession");
						throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareUpgradeNotSupported, "Lock does NOT support OTA firmware upgrades");
					}
					// The cast below attaches the forwarding handler; DestroyLockSession detaches
					// it again.
					lockSession = new HaraldBootModeSession(
						transport,
						lockObject.ObjectId,
						Version,
						BootModeLockTransport,
						Core.Settings,
						Core.Analytics,
						Core.DigitalKeyManager.Model,
						Core.DigitalKeyManager.Server,
						Core.ConnectionStatus,
						Core.BluetoothManager);
					
					((HaraldBootModeSession)lockSession).RequireButtonPress += LockBootModeRequest_RequireButtonPress;
				}
				break;


				default:
				{
					Logger.Warn(DEBUG_TAG, "No boot-mode session could be created...");
					// Any other protocol ends here with error code Unknown, and no session is
					// created.
					throw new DigitalKeyException(DigitalKeyErrorCode.Unknown, "Invalid/unsupported lock protocol (" + lockObject.Protocol + ")");
				}
			}

			// The session is built synchronously and returned as an already completed task.
			return Task.FromResult<AbstractSession>(lockSession);
		}

		private void LockBootModeRequest_RequireButtonPress()
		{

			// Logs the missing subscriber; the null-conditional call below then does nothing.
			if (RequireButtonPress == null)
			{
				Logger.Info(DEBUG_TAG, "RequireButtonPress IS NULL!!");
			}

			RequireButtonPress?.Invoke();

		}

		internal override Task DestroyLockSession(AbstractSession session)
		{

			// Only Harald sessions had the handler attached, so other session types need no
			// cleanup.
			if (session is HaraldBootModeSession haraldBootmodeSession)
			{
				haraldBootmodeSession.RequireButtonPress -= LockBootModeRequest_RequireButtonPress;
			}
			
			return Task.CompletedTask;

			
		}

		/// <summary>
		/// Left empty, so a failed session creation produces no report from this request.
		/// </summary>
		internal override void CreateSessionFailedReport(Exception exception)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only on explicit disposal are subscriber references released, before the base
				// class cleans up.
				RequireButtonPress = null;
			}

			base.Dispose(disposing);
		}
		
	}
}
