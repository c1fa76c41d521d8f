/*
 * Turns model change events for client messages into this class's own events. Inserts and updates
 * are read back from the model by id and raised as ClientMessageUpdated; deletions raise
 * ClientMessageRemoved with only the id. The subscriptions are made in the constructor, so callers
 * only attach to the two events.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Model.EventManager;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Workspace
{
	public sealed class WorkspaceManager
	{
		const string DEBUG_TAG = "WorkspaceManager";

		static readonly string MESSAGECENTER_BASE = "RenritoSharedCore.Workspace";
		static readonly string MESSAGECENTER_CHANGED = $"{MESSAGECENTER_BASE}.Changed";
		public static readonly string MESSAGECENTER_CHANGED_LOCK_BATTERY_STATYS = $"{MESSAGECENTER_CHANGED}.LockBatteryStatus";

		readonly ModelManager modelManager;

		public event EventHandler<ClientMessage> ClientMessageUpdated;
		public event EventHandler<string> ClientMessageRemoved;

		internal WorkspaceManager(ModelManager model)
		{
			modelManager = model;

			// Inserted and Updated share one handler because both read the current record back;
			// Deleted has its own handler since only the id remains.
			modelManager.EventManager.ListenFor<ClientMessage>(this, EventType.Inserted, string.Empty, OnClientMessageChanged);
			modelManager.EventManager.ListenFor<ClientMessage>(this, EventType.Updated, string.Empty, OnClientMessageChanged);
			modelManager.EventManager.ListenFor<ClientMessage>(this, EventType.Deleted, string.Empty, OnClientMessageRemoved);
		}

		public Task Initialize()
		{
			return Task.CompletedTask;
		}

		internal void ResetWorkspace()
		{
		}

		Task OnClientMessageRemoved(Type modelType, EventType eventType, string objectId)
		{
			ClientMessageRemoved?.Invoke(this, objectId);
			return Task.CompletedTask;
		}

		async Task OnClientMessageChanged(Type modelType, EventType eventType, string objectId)
		{
			// If the lookup does not return a ClientMessage, for example because it was deleted
			// after the event, no event is raised.
			if (await modelManager.GetClientMessagesById(objectId) is ClientMessage update)
			{
				ClientMessageUpdated?.Invoke(this, update);
			}
		}
	}
}
