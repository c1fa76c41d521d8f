/*
 * Changes whether a lock needs its door handle lifted before locking, reporting the new value to
 * the server before storing it locally. ProcessRequest looks up the lock; if it exists, it
 * requires a connected server, submits a RequiresLiftedDoorHandleBeforeLockingLockReport with an
 * empty LocationId, and stores the value only when the report succeeds. A missing lock is not an
 * error: every step is skipped, no analytics event is tracked, and the response carries Success
 * false.
 */
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using SharedCore.Exceptions;
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	/// <summary>
	/// Sets the setting if the lock requires a lifted door handle before locking.
	/// </summary>
	public class SetRequiresLiftedDoorHandleBeforeLockingRequest : AbstractLoggedInRequest<SetRequiresLiftedDoorHandleBeforeLockingResponse, IDigitalKeySupportedCore>
	{
		private readonly bool requiresLiftedDoorHandleBeforeLocking;

		/// <summary>
		/// The empty-string initializer is always overwritten by the constructor.
		/// </summary>
		private readonly string lockId = string.Empty;

		public SetRequiresLiftedDoorHandleBeforeLockingRequest(string lockId, bool requiresLiftedDoorHandleBeforeLocking)
		{
			this.lockId = lockId;
			this.requiresLiftedDoorHandleBeforeLocking = requiresLiftedDoorHandleBeforeLocking;
		}

		protected override async Task<SetRequiresLiftedDoorHandleBeforeLockingResponse> ProcessRequest()
		{

			// Remains false for a missing lock, an offline server or a rejected report.
			bool reportLiftDoorHandleBeforeLockingSuccess = false;

			Model.Lock modifiedLock = await Core.DigitalKeyManager.Model.GetLockByObjectId(lockId);

			// Without a lock nothing is reported or tracked.
			if (modifiedLock != null)
			{
				try
				{
					// An unavailable server throws before any report, and the finally block
					// records the attempt as unreported.
					if (await Core.ConnectionStatus.GetConnectionStatus<Server.ServerConnection>(true) != SharedCore.Server.ServerConnectionState.Connected)
					{
						throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.ServerConnectionUnavailable);
					}

					reportLiftDoorHandleBeforeLockingSuccess = await Core.DigitalKeyManager.Server.SubmitLockReport(new RequiresLiftedDoorHandleBeforeLockingLockReport { RequiresLiftedDoorHandleBeforeLocking = requiresLiftedDoorHandleBeforeLocking, LockId = lockId, LocationId = string.Empty }, new LockReportClientCollection());
					// Only a server-accepted report changes the stored lock.
					if (reportLiftDoorHandleBeforeLockingSuccess)
					{
						modifiedLock.RequiresLiftedDoorHandleBeforeLocking = requiresLiftedDoorHandleBeforeLocking;
						await Core.DigitalKeyManager.Model.StoreLock(modifiedLock);
					}
				}
				finally
				{
					// Tracks the requested value and outcome even when an exception escapes the
					// try block.
					Core.Analytics.TrackEvent("SetRequiresLiftedDoorHandleBeforeLocking", new Dictionary<string, string>
					{
						{ "RequiresLiftedDoorHandleBeforeLocking", requiresLiftedDoorHandleBeforeLocking.ToString() },
						{ "SuccessfullyReported", reportLiftDoorHandleBeforeLockingSuccess.ToString() }
					});
				}
			}

			// The caller cannot tell a missing lock from a rejected report, since both give
			// Success false.
			return new SetRequiresLiftedDoorHandleBeforeLockingResponse { Success = reportLiftDoorHandleBeforeLockingSuccess };
		}
	}
}
