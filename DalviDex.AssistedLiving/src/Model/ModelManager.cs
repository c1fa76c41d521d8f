/*
 * Sits between callers and a SQLite storage wrapper, passing most reads and writes straight
 * through and adding the steps that span several tables. Client messages are joined with their
 * read-by rows when read and stored together with them. Removing a client or a message also
 * removes its dependent rows. Client reads are filtered through the current user's
 * restricted-resource entries, looked up with the user and organization ids from the injected
 * authorization. Reports are routed to per-type tables by their runtime type, and group membership
 * changes are applied as a diff of removals followed by additions.
 */
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Storage.BaseSQLite;
using SharedCore.Time;
using SharedResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.Storage;

namespace DalviDex.AssistedLiving.Model
{
	public class ModelManager : AbstractModelManager
	{
		private const string DEBUG_TAG = "ModelManager";

		/// <summary>
		/// Supplies CurrentUserId and CurrentOrganizationId, which key every restriction lookup in
		/// this class. Its values are read on each call, so a change of user or organization shows
		/// up in the next read.
		/// </summary>
		protected readonly ICommonAssistedLivingAuthorization authorization;

		public ModelManager(IBaseSQLiteStorage baseSQLiteStorage, SharedCore.Settings.ISettingsManager settings, ICommonAssistedLivingAuthorization authorization)
			: base(baseSQLiteStorage, settings)
		{
			// The wrapper is built over the same base storage handed to the base class, so both
			// work against one underlying database.
			this.Storage = new SQLiteStorage(baseSQLiteStorage);
			this.authorization = authorization;
		}

		/// <summary>
		/// Every read, write and transaction call in this class goes through this wrapper.
		/// </summary>
		internal SQLiteStorage Storage { get; }

		/// <summary>
		/// Delegates to the wrapper and passes back its success flag unchanged.
		/// </summary>
		internal Task<bool> Initialize() => this.Storage.Initialize();

		#region Local database

		internal async Task<bool> ClearAllData()
		{
			// The sync-time reset below runs only when the clear reports success. On false, the
			// stored sync time is left as it was.
			var result = await this.Storage.ClearDatabase();

			if (result)
			{
				// Since DataSyncedTime is handled in a central place AC don't register this change
				// and AC are staying in a loop fetching the same data over and over because this 
				// time isn't updated.
				// The following is a manual fix to make sure that the DataSyncedTime is updated after the database
				// has been cleared.
				await this.settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.DataSyncedTime, DateTime.MinValue.ToUniversalTime());

				return true;
			}

			return false;
		}

		internal async Task<bool> ClearCacheData()
		{
			// The cache clear uses the same rule as ClearAllData: DataSyncedTime is reset to
			// DateTime.MinValue in UTC only after a successful clear.
			var result = await this.Storage.ClearCacheData();

			if (result)
			{
				// Since DataSyncedTime is handled in a central place AC don't register this change
				// and AC are staying in a loop fetching the same data over and over because this 
				// time isn't updated.
				// The following is a manual fix to make sure that the DataSyncedTime is updated after the database
				// has been cleared.
				await this.settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.DataSyncedTime, DateTime.MinValue.ToUniversalTime());

				return true;
			}

			return false;
		}

		internal async Task<bool> StoreClientMessage(ClientMessage clientMessage)
		{
			// Read-by rows are written only if the message row was stored. A failed message store
			// returns false without touching them.
			var result = await this.Storage.StoreClientMessage(clientMessage);

			if (result)
			{
				await this.Storage.StoreClientMessageReadBy(clientMessage.ReadBy);
				return true;
			}

			return false;
		}

		internal async Task<bool> StoreClientMessages(ClientMessageCollection clientMessages)
		{
			// Read-by entries from every message are gathered into one collection, so they are
			// written in a single store call after all the messages.
			var clientMessagesReadBy = new ClientMessageReadByCollection();

			await this.Storage.StoreClientMessages(clientMessages);
			foreach (var clientMessage in clientMessages)
			{
				clientMessagesReadBy.AddRange(clientMessage.ReadBy);
			}

			// The result is true whenever no exception escapes, whatever the two store calls
			// return.
			await this.Storage.StoreClientMessageReadBy(clientMessagesReadBy);

			return true;
		}

		internal async Task<ClientMessage> GetClientMessagesById(string messageId)
		{
			// ReadBy is filled from its own table, keyed by the message's ObjectId. A missing
			// message comes back as null with no second lookup.
			var clientMessage = await this.Storage.GetClientMessagesById(messageId);
			if (clientMessage != null)
			{
				clientMessage.ReadBy = await this.Storage.GetClientMessageReadBy(clientMessage.ObjectId);
			}

			return clientMessage;
		}

		internal async Task<ClientMessageCollection> GetClientMessagesByThreadId(string threadId)
		{
			var messages = await this.Storage.GetClientMessagesByThreadId(threadId);

			// Runs one read-by query per message, one after another, so the cost grows with the
			// size of the thread.
			foreach (var message in messages)
			{
				message.ReadBy = await this.Storage.GetClientMessageReadBy(message.ObjectId);
			}

			return messages;
		}

		internal async Task<ClientMessageCollection> GetClientMessagesByClientId(string clientId)
		{
			// The restriction check runs before any message query. A client outside the user's
			// allowed set yields an empty collection rather than null.
			var hasAccessToRestrictedClient = await ValidateResourceRestrictionForClient(clientId);
			if (!hasAccessToRestrictedClient)
			{
				return new ClientMessageCollection();
			}

			var messages = await this.Storage.GetClientMessagesByClientId(clientId);

			foreach (var message in messages)
			{
				message.ReadBy = await this.Storage.GetClientMessageReadBy(message.ObjectId);
			}

			return messages;
		}

		internal async Task<bool> RemoveClientMessageById(string messageId)
		{
			// The lookup only decides whether to delete. Read-by rows are removed before the
			// message row, so no read-by rows remain for a deleted message.
			var clientMessage = await this.Storage.GetClientMessagesById(messageId);

			if (clientMessage != null)
			{
				await this.Storage.RemoveClientMessageReadByForMessageId(messageId);
				await this.Storage.RemoveClientMessageById(messageId);
			}
			else
			{
				SharedCore.Logging.Logger.Info(DEBUG_TAG, "ClientMessage was not found in databse, unable to remove.");
			}

			// Returns true even when the message was not found; that case is only logged.
			return true;
		}

		internal async Task MarkClientMessageAsRead(string messageId, string resourceId)
		{
			// Stores one read-by row for this message and resource pair.
			var result = await this.Storage.StoreClientMessageReadBy(new ClientMessageReadBy()
			{
				ClientMessageId = messageId,
				ResourceId = resourceId
			});

			if (result)
			{
				// The Updated event carries the message id and is sent only when the read-by row
				// was stored.
				EventManager.Send<ClientMessage>(SharedCore.Model.EventManager.EventType.Updated, messageId);
			}
		}

		internal async Task RemoveAllClientMessages()
		{
			// Messages are removed first, then every read-by row, so the two tables end up empty
			// together.
			await this.Storage.RemoveAllClientMessages();
			await this.Storage.RemoveAllClientMessagesReadBy();
		}

		#endregion

		#region Logic

		public async Task<ClientCollection> GetAllClients()
		{
			var clients = await this.Storage.GetAllClients();
			var restrictedClients = new ClientCollection();
			// Filtering happens after the full load. ValidateResourceRestrictionForClients returns
			// the loaded list unchanged when the user has no restriction entries.
			restrictedClients.AddRange(await ValidateResourceRestrictionForClients(clients));

			return restrictedClients;
		}

		public async Task<Client> GetClientByObjectId(string id)
		{
			// Here the access check comes before the load, so a restricted id returns null without
			// a database read. GetClientBySyncId below must load first, because the check needs
			// the client's ObjectId.
			var hasAccessToRestrictedClient = await ValidateResourceRestrictionForClient(id);
			if (!hasAccessToRestrictedClient)
			{
				return null;
			}

			var client = await this.Storage.GetClientByObjectId(id);
			return client;
		}

		public async Task<Client> GetClientBySyncId(string id)
		{
			var client = await this.Storage.GetClientBySyncId(id);

			// A client that does not exist also returns null, and in that case no restriction
			// lookup is made.
			if (client != null &&
				await ValidateResourceRestrictionForClient(client.ObjectId) == false)
			{
				return null;
			}

			return client;
		}

		public async Task<ClientCollection> GetClientByFilter(string filter)
		{
			// The filter string is passed to storage as is. Only the clients allowed for the
			// current user are kept from the result.
			var clients = await this.Storage.GetClientsForFilter(filter);
			var restrictedClients = new ClientCollection();
			restrictedClients.AddRange(await ValidateResourceRestrictionForClients(clients));

			return restrictedClients;
		}

		public Task StoreClient(Client clientObject)
		{
			return this.Storage.StoreClient(clientObject);
		}

		public async Task StoreClients(ClientCollection clients)
		{
			var result = await this.Storage.StoreClients(clients);
		}

		public async Task RemoveClientByObjectId(string id)
		{
			// Addresses, comments and phone numbers are removed only when the client row removal
			// reports true. Otherwise the dependent rows stay.
			var result = await this.Storage.RemoveClientByObjectId(id);

			if (result)
			{
				await this.Storage.RemoveAllClientAddressesForClientId(id);
				await this.Storage.RemoveAllClientCommentsForClientId(id);
				await this.Storage.RemoveAllClientPhoneNumbersForClientId(id);
			}
		}

		public Task StoreClientAddress(ClientAddress clientAddressObject)
		{
			return this.Storage.StoreClientAddress(clientAddressObject);
		}

		public async Task StoreClientAddresses(ClientAddressCollection clientAddresses)
		{
			var result = await this.Storage.StoreClientAddresses(clientAddresses);
		}

		public async Task<ClientAddressCollection> GetClientAddressesForClient(string clientId)
		{
			// Like the other per-client reads, a restricted client gives an empty collection
			// rather than null.
			var hasAccessToRestrictedClient = await ValidateResourceRestrictionForClient(clientId);
			if (!hasAccessToRestrictedClient)
			{
				return new ClientAddressCollection();
			}

			var addresses = await this.Storage.GetClientAddressesForClientId(clientId);
			return addresses;
		}

		public Task StoreClientComment(ClientComment clientCommentObject)
		{
			return this.Storage.StoreClientComment(clientCommentObject);
		}

		public async Task StoreClientComments(ClientCommentCollection clientComments)
		{
			var result = await this.Storage.StoreClientComments(clientComments);
		}

		public async Task<ClientCommentCollection> GetClientCommentsForClient(string clientId)
		{
			var hasAccessToRestrictedClient = await ValidateResourceRestrictionForClient(clientId);
			if (!hasAccessToRestrictedClient)
			{
				return new ClientCommentCollection();
			}
			
			var comments = await this.Storage.GetClientCommentsForClientId(clientId);
			return comments;
		}

		public Task StoreClientPhoneNumber(ClientPhoneNumber clientPhoneNumberObject)
		{
			return this.Storage.StoreClientPhoneNumber(clientPhoneNumberObject);
		}

		public async Task StoreClientPhoneNumbers(ClientPhoneNumberCollection clientPhonenumbers)
		{
			var result = await this.Storage.StoreClientPhoneNumbers(clientPhonenumbers);
		}

		public async Task<ClientPhoneNumberCollection> GetClientPhoneNumbersForClient(string clientId)
		{
			var hasAccessToRestrictedClient = await ValidateResourceRestrictionForClient(clientId);
			if (!hasAccessToRestrictedClient)
			{
				return new ClientPhoneNumberCollection();
			}

			var phonenumbers = await this.Storage.GetClientPhoneNumbersForClientId(clientId);
			return phonenumbers;
		}

		public Task StoreGroup(Group groupObject)
		{
			return this.Storage.StoreGroup(groupObject);
		}

		public Task StoreGroups(GroupCollection groups)
		{
			return this.Storage.StoreGroups(groups);
		}

		public Task StoreOrganization(Organization organizationObject)
		{
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Storing organization {organizationObject.ObjectId} ({organizationObject.Name})");
			return this.Storage.StoreOrganization(organizationObject);
		}

		public async Task StoreOrganizations(List<Organization> organizations)
		{
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Storing {organizations.Count} organizations ");
			var result = await this.Storage.StoreOrganizations(organizations);
		}

		public Task<Resource> GetResourceByObjectId(string id)
		{
			return this.Storage.GetResourceByObjectId(id);
		}

		public Task<ResourceCollection> GetAllResources()
		{
			return this.Storage.GetAllResources();
		}

		public Task RemoveAllResources()
		{
			return this.Storage.RemoveAllResources();
		}

		public Task StoreResource(Resource resourceObject)
		{
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Storing resource " + resourceObject.ObjectId);
			return this.Storage.StoreResource(resourceObject);
		}

		public async Task StoreResources(List<Resource> resources)
		{
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Storing {resources.Count} resources ");
			var result = await this.Storage.StoreResources(resources);
		}

		public async Task<bool> StoreRestrictedResources(RestrictedResourceCollection restrictedResourceCollection)
		{
			// Count is read before storing, so a null collection throws here before any database
			// call.
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Storing {restrictedResourceCollection.Count} restricted resources entries ");
			var result = await this.Storage.StoreRestrictedResources(restrictedResourceCollection);
			// The clients of every restricted resource are flattened into one collection. For
			// example, entries holding clients {A,B} and {C} give one collection of A, B and C.
			var restrictedClients = new RestrictedClientCollection();
			restrictedClients.AddRange(restrictedResourceCollection.SelectMany(restrictedResource => restrictedResource.Clients));

			// Both stores always run, because &= still evaluates its right side. The result is
			// true only if both stores report true.
			result &= await this.Storage.StoreRestrictedClients(restrictedClients);

			return result;
		}

		#region Reports

		internal async Task StoreReport(Report report)
		{
			// Dispatches on the report's runtime type to its own table. A null report falls to
			// default, where GetType throws NullReferenceException.
			switch (report)
			{
				case AppVersionReport appVersionReport:
					await this.Storage.StoreAppVersionReport(appVersionReport);
					break;
				case ResourceLoggedInOfflineReport resourceLoggedInOfflineReport:
					await this.Storage.StoreResourceLoginReport(resourceLoggedInOfflineReport);
					break;
				case ResourceLoggedOutOfflineReport resourceLoggedOutOfflineReport:
					await this.Storage.StoreResourceLogoutReport(resourceLoggedOutOfflineReport);
					break;
				case ClientInformaionViewedReport clientInformaionViewedReport:
					await this.Storage.StoreClientInformaionViewedReport(clientInformaionViewedReport);
					break;
				default:
					throw new SharedCoreException(SharedCoreErrorCode.Unknown, "Failed storing report. Type not supported; " + report.GetType().FullName);
			}
		}

		internal async Task RemoveReport(Report report)
		{
			// Removal uses the same type routing as StoreReport, deleting by the report's ObjectId
			// from the matching table. Unsupported types throw the same kind of exception.
			switch (report)
			{
				case AppVersionReport _:
					await this.Storage.RemoveAppVersionReportByObjectId(report.ObjectId);
					break;
				case ResourceLoggedInOfflineReport _:
					await this.Storage.RemoveResourceLoginReportByObjectId(report.ObjectId);
					break;
				case ResourceLoggedOutOfflineReport _:
					await this.Storage.RemoveResourceLogoutReportByObjectId(report.ObjectId);
					break;
				case ClientInformaionViewedReport _:
					await this.Storage.RemoveClientInformaionViewedReportByObjectId(report.ObjectId);
					break;
				default:
					throw new SharedCoreException(SharedCoreErrorCode.Unknown, "Failed remove report. Type not supported; " + report.GetType().FullName);
			}
		}

		#endregion Reports

		#region ConvenienceList

		public async Task<int> SanitizeClientConvenienceList(ClientConvenienceListType type)
		{
			var mappingsRemoved = 0;
			// Checks go straight to Storage rather than to this class's client getters. A mapping
			// for a restricted but existing client is therefore kept, and only truly missing rows
			// cause a removal.
			var mappings = await this.Storage.GetAllClientConvenienceListMappings(type);

			foreach (var map in mappings)
			{
				var client = await this.Storage.GetClientByObjectId(map.ClientId);
				var resource = await this.Storage.GetResourceByObjectId(map.ResourceId);

				// Needs one client lookup and one resource lookup per mapping. For example, three
				// mappings where one names a deleted resource give a return value of 1.
				if (client == null || resource == null)
				{
					// Client and/or resource is missing. Remove the map.
					await this.Storage.RemoveClientConvenienceListMapping(map);
					mappingsRemoved++;
				}
			}

			return mappingsRemoved;
		}

		/// <summary>
		/// Transaction state lives in the storage wrapper. These three methods only pass through
		/// its success flags.
		/// </summary>
		public Task<bool> BeginTransaction()
		{
			return this.Storage.BeginTransaction();
		}

		public Task<bool> RollbackTransaction()
		{
			return this.Storage.RollbackTransaction();
		}

		public Task<bool> CommitTransaction()
		{
			return this.Storage.CommitTransaction();
		}

		internal async Task<ReportCollection<Report>> GetAllUnsubmittedReports()
		{
			var allUnsynchronizedReports = new ReportCollection<Report>();

			allUnsynchronizedReports.AddRange(await this.Storage.GetAllUnsynchronizedAppVersionReports());
			allUnsynchronizedReports.AddRange(await this.Storage.GetAllUnsynchronizedResourceLoginReports());
			allUnsynchronizedReports.AddRange(await this.Storage.GetAllUnsynchronizedResourceLogoutReports());
			allUnsynchronizedReports.AddRange(await this.Storage.GetAllUnsynchronizedClientInformaionViewedReports());

			// Merges the four report tables into one list ordered by Created, oldest first.
			allUnsynchronizedReports.Sort((b1, b2) => b1.Created.CompareTo(b2.Created));

			return allUnsynchronizedReports;
		}

		public async Task<List<string>> GetClientIDsConvenienceList(string resourceId, ClientConvenienceListType type)
		{
			var mappings = (await this.Storage.GetClientConvenienceListMappings(resourceId, type)).ToList();
			// Applies the same restriction rule as ValidateResourceRestrictionForClient, but
			// filters the mapping list in one pass instead of checking each client.
			var restrictedResources = await this.Storage.GetRestrictedResource(authorization.CurrentUserId, authorization.CurrentOrganizationId);

			if (restrictedResources.Any())
			{
				var restrictedClients = await this.Storage.GetRestrictedClient(authorization.CurrentUserId, authorization.CurrentOrganizationId);
				var filteredClientIds = mappings.Select(mapping => mapping.ClientId).Intersect(restrictedClients.Select(restrictedClient => restrictedClient.ClientId));
				// Keeps the mapping objects whose client id is in the allowed set. Their storage
				// order is preserved.
				mappings = mappings.Where(mapping => filteredClientIds.Contains(mapping.ClientId)).ToList();
			}
			if (type == ClientConvenienceListType.LastVisited)
			{
				// Only LastVisited is reordered, newest first. For example, Created values 09:00,
				// 11:00 and 10:00 give the order 11:00, 10:00, 09:00. Other types keep storage
				// order.
				mappings.Sort((b1, b2) => b2.Created.CompareTo(b1.Created));
			}
			
			return mappings.Select(x => x.ClientId).ToList();
		}

		public async Task AddToClientConvenienceList(string resourceId, string clientId, ClientConvenienceListType type)
		{
			// Created is stamped with local time from TimeManager, which is the value LastVisited
			// ordering sorts on.
			var mapping = new ClientConvenienceListMapping()
			{
				ResourceId = resourceId,
				ClientId = clientId,
				Type = type,
				Created = TimeManager.GetTimeLocal()
			};

			var result = await this.Storage.StoreClientConvenienceListMapping(mapping);
		}

		#endregion ConvenienceList

		#region Group

		public async Task<GroupCollection> GetGroupsForClient(string clientId)
		{
			// Groups are looked up one per mapping, and mappings whose group no longer exists are
			// skipped.
			var mappings = await this.Storage.GetGroupClientMappingsByClient(clientId);
			var groups = new GroupCollection();

			foreach (var mapping in mappings)
			{
				var group = await this.Storage.GetGroupByObjectId(mapping.GroupId);

				if (group != null)
				{
					groups.Add(group);
				}
			}

			return groups;
		}

		public async Task UpdateClientRelationsToGroup(string groupId, List<string> clientIds)
		{
			// Applies a diff rather than replacing every row. With stored clients {A,B} and a new
			// list {B,C}, A's mapping is removed, B's is left alone, and one mapping for C is
			// added.
			var mappings = await this.Storage.GetGroupClientMappingsByGroup(groupId);
			var currentClientIds = new List<string>();
			var removedMappings = new List<GroupClientMapping>();
			var addedMappings = new List<GroupClientMapping>();

			foreach (var mapping in mappings)
			{
				if (!clientIds.Contains(mapping.ClientId))
				{
					removedMappings.Add(mapping);
				}
				else
				{
					currentClientIds.Add(mapping.ClientId);
				}
			}

			// Removals happen before additions, and only ids that are not already mapped are
			// added.
			await this.Storage.RemoveGroupClientMappings(removedMappings);

			foreach (var clientId in clientIds)
			{
				if (!currentClientIds.Contains(clientId))
				{
					addedMappings.Add(new GroupClientMapping() {ClientId = clientId, GroupId = groupId});
				}
			}

			await this.Storage.StoreGroupClientMappings(addedMappings);
		}

		public Task<GroupClientMappingCollection> GetClientGroupMappingsByGroup(string groupId)
		{
			return this.Storage.GetGroupClientMappingsByGroup(groupId);
		}

		public async Task<GroupCollection> GetGroupsForResource(string resourceId)
		{
			var mappings = await this.Storage.GetGroupResourceMappingsByResource(resourceId);
			var groups = new GroupCollection();

			foreach (var mapping in mappings)
			{
				var group = await this.Storage.GetGroupByObjectId(mapping.GroupId);

				if (group != null)
				{
					groups.Add(group);
				}
			}

			return groups;
		}

		public async Task UpdateResourceRelationsToGroup(string groupId, List<string> resourceIds)
		{
			// Uses the same diff as UpdateClientRelationsToGroup, on group–resource mappings.
			var mappings = await this.Storage.GetGroupResourceMappingsByGroup(groupId);
			var currentResourceIds = new List<string>();
			var removedMappings = new List<GroupResourceMapping>();
			var addedMappings = new List<GroupResourceMapping>();

			foreach (var mapping in mappings)
			{
				if (!resourceIds.Contains(mapping.ResourceId))
				{
					removedMappings.Add(mapping);
				}
				else
				{
					currentResourceIds.Add(mapping.ResourceId);
				}
			}

			await this.Storage.RemoveGroupResourceMappings(removedMappings);

			foreach (var resourceId in resourceIds)
			{
				if (!currentResourceIds.Contains(resourceId))
				{
					addedMappings.Add(new GroupResourceMapping() { ResourceId = resourceId, GroupId = groupId });
				}
			}

			await this.Storage.StoreGroupResourceMappings(addedMappings);
		}

		public Task<OrganizationCollection> GetAllOrganizations()
		{
			return this.Storage.GetOrganzations();
		}

		public async Task<OrganizationCollection> GetOrganizationsForResource(string resourceId)
		{
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Getting organizations for resource " + resourceId);
			// Builds the list from resource–organization mapping rows, dropping mappings whose
			// organization is not stored.
			var resourceOrganizationMappings = await this.Storage.GetResourceOrganizationMappingsByResource(resourceId);
			var organizations = new OrganizationCollection();

			foreach (var mapping in resourceOrganizationMappings)
			{
				var organization = await this.Storage.GetOrganizationByObjectId(mapping.OrganizationId);

				if (organization != null)
				{
					organizations.Add(organization);
				}
			}

			return organizations;
		}

		public Task StoreResourceOrganizationMappings(ResourceOrganizationMappingCollection resourceOrganizationMappings)
		{
			return this.Storage.StoreResourceOrganizationMappings(resourceOrganizationMappings);
		}

		#endregion Group

		protected async Task<bool> ValidateResourceRestrictionForClient(string clientId)
		{
			// Restriction applies only when the current user and organization have at least one
			// restricted-resource entry. With none, every client is allowed.
			var restrictedResource = await this.Storage.GetRestrictedResource(authorization.CurrentUserId, authorization.CurrentOrganizationId);

			if (!restrictedResource.Any())
			{
				return true;
			}

			var restrictedClient = await this.Storage.GetRestrictedClient(authorization.CurrentUserId, authorization.CurrentOrganizationId);

			// With entries present, access needs a restricted-client row whose ClientId equals the
			// given id. For example, rows {A,C} allow A and deny B.
			return restrictedClient.Where(restrictedClient => restrictedClient.ClientId == clientId).Any();
		}

		/// <summary>
		/// Item1 is true when no restriction applies, and Item2 is then the input sequence itself.
		/// Otherwise Item2 is a deferred Intersect, which drops duplicate ids.
		/// </summary>
		protected async Task<Tuple<bool, IEnumerable<string>>> ValidateResourceRestrictionForClients(IEnumerable<string> clientIds)
		{
			var restrictedResource = await this.Storage.GetRestrictedResource(authorization.CurrentUserId, authorization.CurrentOrganizationId);

			if (!restrictedResource.Any())
			{
				return Tuple.Create(true, clientIds);
			}

			var restrictedClient = await this.Storage.GetRestrictedClient(authorization.CurrentUserId, authorization.CurrentOrganizationId);

			return Tuple.Create(false, clientIds.Intersect(restrictedClient.Select(restrictedClient => restrictedClient.ClientId)));
		}

		protected async Task<List<Client>> ValidateResourceRestrictionForClients(List<Client> clients)
		{
			var restrictedResource = await this.Storage.GetRestrictedResource(authorization.CurrentUserId, authorization.CurrentOrganizationId);

			if (!restrictedResource.Any())
			{
				return clients;
			}

			var restrictedClient = await this.Storage.GetRestrictedClient(authorization.CurrentUserId, authorization.CurrentOrganizationId);

			// Intersect removes duplicate ids before the Where below restores the client objects
			// in their input order. For example, clients [A,B,C] with allowed {C,A} give [A,C].
			var filteredClientIds = clients.Select(client => client.ObjectId)
				.Intersect(restrictedClient.Select(restrictedClient => restrictedClient.ClientId))
				.ToList();

			return clients.Where(client => filteredClientIds.Contains(client.ObjectId)).ToList();
		}

		#endregion Logic
	}
}
