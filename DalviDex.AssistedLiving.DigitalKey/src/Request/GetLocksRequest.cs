/*
 * Requests for logged-in users that return lock collections read from the local lock model. The
 * disconnected-locks request alone talks to the backend, and only when the local model has none.
 * In that case it syncs them through the cache and reads the model again.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Server;
using DalviDex.AssistedLiving.Request;
using SharedCore.Logging;
using SharedCore.Server;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	public class GetDisconnectedLocksRequest : AbstractGetLocksRequest
	{
		private const string DEBUG_TAG = nameof(GetDisconnectedLocksRequest);

		protected async override Task<GetLocksResponse> ProcessRequest()
		{
			var locks = await Core.DigitalKeyManager.Model.GetAllDisconnectedLocks();
			// An empty local result is the only trigger for a backend sync. A non-empty list is
			// returned as stored, even if it is out of date.
			if (locks.Count == 0)
			{
				// Get offline locks from backend, if not found in offline cache
				// get all offline locks from backend and store them locally
				if (await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true) != ServerConnectionState.Connected)
				{
					Logger.Info(DEBUG_TAG, "Unable to download disconnected locks due to no server connection.");
					// This returns the same empty collection, so callers cannot tell "offline"
					// apart from "no disconnected locks".
					return new GetLocksResponse() { Locks = locks };
				}
				// The sync fills the local store, so the reload below is required to return its
				// results.
				await Core.DigitalKeyManager.Cache.SyncDisconnectedLocks();

				// reload all disconnected from database
				locks = await Core.DigitalKeyManager.Model.GetAllDisconnectedLocks();
			}

			return new GetLocksResponse() { Locks = locks };

		}
	}

	public class GetLockByObjectIdRequest : AbstractGetLocksRequest
	{
		public String LockId { get; set; } = string.Empty;

		protected async override Task<GetLocksResponse> ProcessRequest()
		{
			Lock result = await Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);

			// A missing lock yields an empty collection rather than null, so Locks is never null
			// here.
			return new GetLocksResponse()
			{
				Locks = result == null ? new LockCollection() : new LockCollection() { result }
			};
		}
	}

	public class GetLocksByClientRequest : AbstractGetLocksRequest
	{
		public String ClientId { get; set; } = string.Empty;

		protected async override Task<GetLocksResponse> ProcessRequest()
		{
			return new GetLocksResponse()
			{
				Locks = await Core.DigitalKeyManager.Model.GetLocksByClientId(ClientId)
			};
		}
	}

	/// <summary>
	/// A shared base that fixes the response type and the core interface for all three lock
	/// queries.
	/// </summary>
	public abstract class AbstractGetLocksRequest : AbstractLoggedInRequest<GetLocksResponse, IDigitalKeySupportedCore> { }
}
