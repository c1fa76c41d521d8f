/*
 * Changes a lock's latchbolt setting by reporting it to the server first and only then updating
 * the stored lock. ProcessRequest loads the lock, requires a connected server, submits a
 * LatchboltLockReport and stores the new value only if the report succeeded. A missing lock throws
 * MissingLock before any report or analytics; after that point analytics record the requested
 * value and outcome whether the steps succeed or throw.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using SharedCore.Exceptions;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	/// <summary>
	/// Sets the Latchbolt state for a Lock
	/// </summary>
	public sealed class SetLatchboltRequest : AbstractLoggedInRequest<SetLatchboltResponse, IDigitalKeySupportedCore>
	{
		private readonly string lockId;
		private readonly bool latchbolt;

		public SetLatchboltRequest(string lockId, bool latchbolt)
		{
			this.lockId = lockId;
			this.latchbolt = latchbolt;
		}

		protected override async Task<SetLatchboltResponse> ProcessRequest()
		{
			// Stays false unless the server accepts the report; read by both the finally block and
			// the response.
			bool reportLatchboltSuccess = false;

			Model.Lock modifiedLock = await Core.DigitalKeyManager.Model.GetLockByObjectId(lockId);

			if (modifiedLock == null)
			{
				throw new DigitalKeyException(DigitalKeyErrorCode.MissingLock);
			}

			try
			{
				// When offline, nothing is sent, and the finally block still tracks
				// SuccessfullyReported as false.
				if (await Core.ConnectionStatus.GetConnectionStatus<Server.ServerConnection>(true) != SharedCore.Server.ServerConnectionState.Connected)
				{
					throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.ServerConnectionUnavailable);
				}
 
				reportLatchboltSuccess = await Core.DigitalKeyManager.Server.SubmitLockReport(new LatchboltLockReport { LockId = lockId, Latchbolt = latchbolt }, new LockReportClientCollection());

				// A rejected report leaves the stored lock untouched, so the local value and the
				// server stay in step.
				if (reportLatchboltSuccess)
				{
					modifiedLock.Latchbolt = latchbolt;
					await Core.DigitalKeyManager.Model.StoreLock(modifiedLock);
				}
			}
			finally
			{
				// Runs on success and on any exception from the connection check, report or store.
				Core.Analytics.TrackEvent("SetLatchbolt", new Dictionary<string, string>
				{
					{ "Latchbolt", latchbolt.ToString() },
					{ "SuccessfullyReported", reportLatchboltSuccess.ToString() }
				});
			}

			// Success false here means the server declined the report and nothing was stored.
			return new SetLatchboltResponse { Success = reportLatchboltSuccess };
		}
	}
}
