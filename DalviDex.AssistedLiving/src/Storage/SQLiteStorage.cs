/*
 * Persists the assisted-living domain objects (clients and their comments, addresses and phone
 * numbers, messages and read-by records, resources, restrictions, organization and
 * convenience-list mappings, and four kinds of offline report) through the `storage` object
 * inherited from AbstractAssistedLivingStorage. Each method makes one or a few awaited generic
 * calls that pair an SQLite row type with its domain type. Some collection stores clear their
 * table before bulk inserting, which replaces the whole table; others bulk insert on top of what
 * is already there. Most store and remove methods return true whenever the awaited calls finish,
 * so failures only reach callers as exceptions. Convenience-list mappings are trimmed to a fixed
 * cap after every single store.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Storage.SQLite.Model;
using DalviDex.AssistedLiving.Storage.SQLite;
using DalviDex.AssistedLiving.Storage.SQLite.Model.Reports;
using SharedCore.Device;
using SharedCore.Logging;
using SharedCore.Storage.BaseSQLite;

namespace DalviDex.AssistedLiving.Storage
{
    public class SQLiteStorage : AbstractAssistedLivingStorage
    {
        /// <summary>
        /// Compared with the version saved in preferences by Initialize; changing this constant
        /// makes the next Initialize log a mismatch and overwrite the saved value.
        /// </summary>
        public const string SQLITE_DB_VERSION = "1.23.0.1";

        public const string DATABASE_FILENAME= "contents.db3";
        private const string DEBUG_TAG = "SQLiteStorage";
        /// <summary>
        /// Upper bound on convenience-list mappings kept for one resource and one list type;
        /// StoreClientConvenienceListMapping deletes the oldest rows beyond it.
        /// </summary>
        private const int MAX_CLIENT_CONVENIENCE_MAPPINGS = 50;

        public SQLiteStorage(IBaseSQLiteStorage baseSQLiteStorage) : base(baseSQLiteStorage)
        {
            // The base constructor has already run here, so the inherited `storage` can be read
            // for its IsEncrypted flag.
            Logger.Debug(DEBUG_TAG, string.Format("Creating AssistedLiving storage. UseEncryption={0}", storage.IsEncrypted));
        }

        #region Init


        /// <summary>
        /// Only reconciles the saved version preference and never touches any table, so a version
        /// change does not migrate or clear data here. The task is already completed with true, so
        /// callers can await it without any real asynchronous work.
        /// </summary>
        internal Task<bool> Initialize()
        {
            var version = SharedEssentials.GetPreferences.Get("StorageVersion", string.Empty, "TellaRenStorage");
            // When nothing is saved yet, the empty default skips the write, so a first run leaves
            // the preference empty. Only a saved, non-empty value that differs from
            // SQLITE_DB_VERSION is logged and replaced.
            if (!string.IsNullOrEmpty(version) && version != SQLITE_DB_VERSION)
            {
                Logger.Info(DEBUG_TAG, $"Fetched DB version ({version}) is different from this build's DB version ({SQLITE_DB_VERSION})");
                SharedEssentials.GetPreferences.Set("StorageVersion", SQLITE_DB_VERSION, "TellaRenStorage");
            }
            return Task.FromResult(true);
        }
        /// <summary>
        /// Clears all nineteen tables one after another. Each clear is awaited before the next
        /// starts, so an exception stops the sequence and leaves the later tables with their data.
        /// Unlike ClearCacheData, this also wipes convenience-list mappings and all four report
        /// tables.
        /// </summary>
        internal async Task<bool> ClearDatabase()
        {
            await storage.ClearTable<SQLiteClient, Client>();
            await storage.ClearTable<SQLiteClientComment, ClientComment>();
            await storage.ClearTable<SQLiteClientConvenienceListMapping, ClientConvenienceListMapping>();
            await storage.ClearTable<SQLiteClientAddress, ClientAddress>();
            await storage.ClearTable<SQLiteClientPhoneNumber, ClientPhoneNumber>();
            await storage.ClearTable<SQLiteGroup, Group>();
            await storage.ClearTable<SQLiteGroupClientMapping, GroupClientMapping>();
            await storage.ClearTable<SQLiteGroupResourceMapping, GroupResourceMapping>();
            await storage.ClearTable<SQLiteOrganization, Organization>();
            await storage.ClearTable<SQLiteResource, Resource>();
            await storage.ClearTable<SQLiteResourceOrganizationMapping, ResourceOrganizationMapping>();
            await storage.ClearTable<SQLiteRestrictedResource, RestrictedResource>();
            await storage.ClearTable<SQLiteRestrictedClient, RestrictedClient>();
            await storage.ClearTable<SQLiteClientMessage, ClientMessage>();
            await storage.ClearTable<SQLiteClientMessageReadBy, ClientMessageReadBy>();
            await storage.ClearTable<SQLiteAppVersionReport, AppVersionReport>();
            await storage.ClearTable<SQLiteResourceLoggedInOfflineReport, ResourceLoggedInOfflineReport>();
            await storage.ClearTable<SQLiteResourceLoggedOutOfflineReport, ResourceLoggedOutOfflineReport>();
            await storage.ClearTable<SQLiteClientInformaionViewedReport, ClientInformaionViewedReport>();
            return true;
        }
        #endregion

        #region Cache
        /// <summary>
        /// Clears fourteen of the nineteen tables that ClearDatabase clears. Convenience-list
        /// mappings and the four report tables are kept, so reports that have not been synchronized
        /// yet and per-resource convenience lists survive a cache reset.
        /// </summary>
        internal async Task<bool> ClearCacheData()
        {
            await storage.ClearTable<SQLiteClient, Client>();
            await storage.ClearTable<SQLiteClientComment, ClientComment>();
            await storage.ClearTable<SQLiteClientAddress, ClientAddress>();
            await storage.ClearTable<SQLiteClientPhoneNumber, ClientPhoneNumber>();
            await storage.ClearTable<SQLiteGroup, Group>();
            await storage.ClearTable<SQLiteGroupClientMapping, GroupClientMapping>();
            await storage.ClearTable<SQLiteGroupResourceMapping, GroupResourceMapping>();
            await storage.ClearTable<SQLiteOrganization, Organization>();
            await storage.ClearTable<SQLiteResource, Resource>();
            await storage.ClearTable<SQLiteResourceOrganizationMapping, ResourceOrganizationMapping>();
            await storage.ClearTable<SQLiteRestrictedResource, RestrictedResource>();
            await storage.ClearTable<SQLiteRestrictedClient, RestrictedClient>();
            await storage.ClearTable<SQLiteClientMessage, ClientMessage>();
            await storage.ClearTable<SQLiteClientMessageReadBy, ClientMessageReadBy>();
            return true;
        }
        #endregion

        #region AssistedLiving Messages
        /// <summary>
        /// Upserts one message without a match predicate, unlike StoreClientMessageReadBy, which
        /// matches on message and resource.
        /// </summary>
        internal async Task<bool> StoreClientMessage(ClientMessage clientMessage)
        {
            await storage.InsertOrUpdateObject<SQLiteClientMessage, ClientMessage>(clientMessage);
            return true;
        }
        /// <summary>
        /// Bulk insert without clearing first, so existing messages stay in the table. A null
        /// collection throws at the Count in the log line before anything is stored.
        /// </summary>
        internal async Task<bool> StoreClientMessages(ClientMessageCollection clientMessages)
        {
            Logger.Debug(DEBUG_TAG, "Storing clientMessages (count: " + clientMessages.Count.ToString() + ")");
            await storage.BulkInsertObjects<SQLiteClientMessage, ClientMessage>(clientMessages);
            return true;
        }
        /// <summary>
        /// Returns a single ClientMessage found by the key passed in, not a collection.
        /// </summary>
        internal Task<ClientMessage> GetClientMessagesById(string messageId)
        {
            return storage.FindAndExtractObject<SQLiteClientMessage, ClientMessage>(messageId);
        }
        /// <summary>
        /// Filters on the ClientId column; the thread lookup below does the same on
        /// ClientMessageClientMessageThreadId.
        /// </summary>
        internal Task<ClientMessageCollection> GetClientMessagesByClientId(string clientId)
        {
            return storage.FindAndExtractObjects<SQLiteClientMessage, ClientMessage, ClientMessageCollection>(x => x.ClientId == clientId);
        }
        internal Task<ClientMessageCollection> GetClientMessagesByThreadId(string threadId)
        {
            return storage.FindAndExtractObjects<SQLiteClientMessage, ClientMessage, ClientMessageCollection>(x => x.ClientMessageThreadId == threadId);
        }
        /// <summary>
        /// Returns every read-by record whose ClientMessageId matches, one per reading resource
        /// when stored through the single-item overload.
        /// </summary>
        internal Task<ClientMessageReadByCollection> GetClientMessageReadBy(string messageId)
        {
            return storage.FindAndExtractObjects<SQLiteClientMessageReadBy, ClientMessageReadBy, ClientMessageReadByCollection>(x => x.ClientMessageId == messageId);
        }
        /// <summary>
        /// Returns true whatever the removal call finds, unlike RemoveClientByObjectId, which
        /// reports whether it got something back.
        /// </summary>
        internal async Task<bool> RemoveClientMessageById(string messageId)
        {
            await storage.FindAndRemoveObject<SQLiteClientMessage, ClientMessage>(messageId);
            return true;
        }
        /// <summary>
        /// Empties only the message table; read-by rows for those messages remain until
        /// RemoveAllClientMessagesReadBy or RemoveClientMessageReadByForMessageId is called.
        /// </summary>
        internal Task RemoveAllClientMessages()
        {
            return storage.ClearTable<SQLiteClientMessage, ClientMessage>();
        }
        /// <summary>
        /// The match predicate makes the pair (ClientMessageId, ResourceId) the upsert key, so
        /// storing the same pair twice targets the same row instead of adding a second one. Returns
        /// true only when the upsert call hands back a non-null result.
        /// </summary>
        internal async Task<bool> StoreClientMessageReadBy(ClientMessageReadBy clientMessageReadBy)
        {
            var result = await storage.InsertOrUpdateObject<SQLiteClientMessageReadBy, ClientMessageReadBy>(clientMessageReadBy, x => x.ClientMessageId == clientMessageReadBy.ClientMessageId && x.ResourceId == clientMessageReadBy.ResourceId);
            return result != null;
        }
        /// <summary>
        /// This overload bulk inserts the collection and does not apply the message/resource match
        /// used by the single-item overload above.
        /// </summary>
        internal async Task<bool> StoreClientMessageReadBy(ClientMessageReadByCollection clientMessageReadBy)
        {
            Logger.Debug(DEBUG_TAG, "Storing ClientMessageReadBy (count: " + clientMessageReadBy.Count.ToString() + ")");
            await storage.BulkInsertObjects<SQLiteClientMessageReadBy, ClientMessageReadBy>(clientMessageReadBy);
            return true;
        }
        /// <summary>
        /// Removes every read-by row for the message in one call and returns true regardless of how
        /// many were removed.
        /// </summary>
        internal async Task<bool> RemoveClientMessageReadByForMessageId(string messageId)
        {
            await storage.FindAndRemoveObjects<SQLiteClientMessageReadBy, ClientMessageReadBy>(x => x.ClientMessageId == messageId);
            return true;
        }
        internal Task RemoveAllClientMessagesReadBy()
        {
            return storage.ClearTable<SQLiteClientMessageReadBy, ClientMessageReadBy>();
        }
        #endregion

        #region Clients
        /// <summary>
        /// Passes null instead of a predicate, the same form GetAllResources and RemoveAllResources
        /// use for their whole-table operations.
        /// </summary>
        internal Task<ClientCollection> GetAllClients()
        {
            return storage.FindAndExtractObjects<SQLiteClient, Client, ClientCollection>(null);
        }
        /// <summary>
        /// Case-insensitive substring search: both the filter and Fullname are lowercased with the
        /// current culture. For example, "Ann" becomes "ann", which matches "Johanna" because
        /// "johanna" contains "ann". An empty filter matches every name, and a null filter throws
        /// at ToLower.
        /// </summary>
        internal Task<ClientCollection> GetClientsForFilter(string filter)
        {
            filter = filter.ToLower();
            return storage.FindAndExtractObjects<SQLiteClient, Client, ClientCollection>(c => c.Fullname.ToLower().Contains(filter) == true);
        }
        /// <summary>
        /// Looks up by the storage key. GetClientBySyncId below searches the SyncId column instead,
        /// although both write the same log text.
        /// </summary>
        protected internal Task<Client> GetClientByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Getting client for id " + id);
            return storage.FindAndExtractObject<SQLiteClient, Client>(id);
        }
        protected internal Task<Client> GetClientBySyncId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Getting client for id " + id);
            return storage.FindAndExtractObject<SQLiteClient, Client>(client => client.SyncId == id);
        }
        /// <summary>
        /// The null-conditional only protects the log line; the client is passed to the upsert as
        /// given.
        /// </summary>
        internal async Task<bool> StoreClient(Client clientObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing client " + clientObject?.ToString());

            await storage.InsertOrUpdateObject<SQLiteClient, Client>(clientObject);
            return true;
        }
        /// <summary>
        /// Adds to the existing client rows without clearing the table, unlike StoreResources.
        /// </summary>
        internal async Task<bool> StoreClients(ClientCollection clients)
        {
            Logger.Debug(DEBUG_TAG, "Storing clients (count: " + clients.Count.ToString() + ")");

            await storage.BulkInsertObjects<SQLiteClient, Client>(clients);
            return true;
        }
        /// <summary>
        /// Returns true only when the removal call returns a non-null object. The client's
        /// comments, addresses and phone numbers are not removed here; they have their own
        /// per-client removal methods.
        /// </summary>
        internal async Task<bool> RemoveClientByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing client for id " + id);

            var gone = await storage.FindAndRemoveObject<SQLiteClient, Client>(id);
            return gone != null;
        }
        #endregion
        #region ClientComment
        /// <summary>
        /// Passes an explicit null predicate to the two-argument upsert overload. Comments,
        /// addresses and phone numbers all store single items this way.
        /// </summary>
        internal async Task<bool> StoreClientComment(ClientComment clientCommentObject)
        {
            await storage.InsertOrUpdateObject<SQLiteClientComment, ClientComment>(clientCommentObject, null);
            return true;
        }
        /// <summary>
        /// Bulk insert on top of existing comments; to replace one client's comments, call
        /// RemoveAllClientCommentsForClientId first.
        /// </summary>
        internal async Task<bool> StoreClientComments(ClientCommentCollection clientComments)
        {
            Logger.Debug(DEBUG_TAG, "Storing client comments (count: " + clientComments.Count.ToString() + ")");

            await storage.BulkInsertObjects<SQLiteClientComment, ClientComment>(clientComments);
            return true;
        }
        /// <summary>
        /// Returns the Count of the collection the removal call hands back for rows whose ClientId
        /// equals id.
        /// </summary>
        internal async Task<int> RemoveAllClientCommentsForClientId(string id)
        {
            var items = await storage.FindAndRemoveObjects<SQLiteClientComment, ClientComment>(u => u.ClientId == id);
            return items.Count;
        }
        internal Task<ClientCommentCollection> GetClientCommentsForClientId(string id)
        {
            return storage.FindAndExtractObjects<SQLiteClientComment, ClientComment, ClientCommentCollection>(u => u.ClientId == id);
        }
        #endregion
        #region ClientAddresses
        internal async Task<bool> StoreClientAddress(ClientAddress clientAddressObject)
        {
            await storage.InsertOrUpdateObject<SQLiteClientAddress, ClientAddress>(clientAddressObject, null);
            return true;
        }
        /// <summary>
        /// Appends to the table without clearing it, like the other per-client child collections.
        /// </summary>
        internal async Task<bool> StoreClientAddresses(ClientAddressCollection clientAddresses)
        {
            Logger.Debug(DEBUG_TAG, "Storing client addresses (count: " + clientAddresses.Count.ToString() + ")");

            await storage.BulkInsertObjects<SQLiteClientAddress, ClientAddress>(clientAddresses);
            return true;
        }
        /// <summary>
        /// Removes every address row for the client and reports how many the removal call returned.
        /// </summary>
        internal async Task<int> RemoveAllClientAddressesForClientId(string id)
        {
            var items = await storage.FindAndRemoveObjects<SQLiteClientAddress, ClientAddress>(u => u.ClientId == id);
            return items.Count;
        }
        internal Task<ClientAddressCollection> GetClientAddressesForClientId(string id)
        {
            return storage.FindAndExtractObjects<SQLiteClientAddress, ClientAddress, ClientAddressCollection>(u => u.ClientId == id);
        }
        #endregion
        #region ClientPhoneNumbers
        internal async Task<bool> StoreClientPhoneNumber(ClientPhoneNumber clientPhoneNumberObject)
        {
            await storage.InsertOrUpdateObject<SQLiteClientPhoneNumber, ClientPhoneNumber>(clientPhoneNumberObject, null);
            return true;
        }
        /// <summary>
        /// Same append-only bulk insert as addresses and comments.
        /// </summary>
        internal async Task<bool> StoreClientPhoneNumbers(ClientPhoneNumberCollection clientPhoneNumbers)
        {
            Logger.Debug(DEBUG_TAG, "Storing client phonenumbers (count: " + clientPhoneNumbers.Count.ToString() + ")");

            await storage.BulkInsertObjects<SQLiteClientPhoneNumber, ClientPhoneNumber>(clientPhoneNumbers);
            return true;
        }
        /// <summary>
        /// Removes every phone number row for the client and returns the Count of what was removed.
        /// </summary>
        internal async Task<int> RemoveAllClientPhoneNumbersForClientId(string id)
        {
            var items = await storage.FindAndRemoveObjects<SQLiteClientPhoneNumber, ClientPhoneNumber>(u => u.ClientId == id);
            return items.Count;
        }
        internal Task<ClientPhoneNumberCollection> GetClientPhoneNumbersForClientId(string id)
        {
            return storage.FindAndExtractObjects<SQLiteClientPhoneNumber, ClientPhoneNumber, ClientPhoneNumberCollection>(u => u.ClientId == id);
        }
        #endregion
        #region Resource
        internal Task<Resource> GetResourceByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching resource " + id);
            return storage.FindAndExtractObject<SQLiteResource, Resource>(id);
        }
        internal Task<ResourceCollection> GetAllResources()
        {
            return storage.FindAndExtractObjects<SQLiteResource, Resource, ResourceCollection>(null);
        }
        /// <summary>
        /// Uses the find-and-remove call with a null predicate rather than ClearTable, so it can
        /// return the number of rows the call reports as removed.
        /// </summary>
        internal async Task<int> RemoveAllResources()
        {
            var items = await storage.FindAndRemoveObjects<SQLiteResource, Resource>(null);
            return items.Count;
        }

        internal async Task<bool> StoreResource(Resource resourceObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing resource " + resourceObject?.ToString());

            await storage.InsertOrUpdateObject<SQLiteResource, Resource>(resourceObject);
            return true;
        }
        /// <summary>
        /// Replaces the whole resource table: it is cleared first and then filled from the list.
        /// For example, ten stored rows and a list of three leave three rows. If the bulk insert
        /// throws after the clear, the table stays empty.
        /// </summary>
        internal async Task<bool> StoreResources(List<Resource> resourceObject)
        {

            Logger.Debug(DEBUG_TAG, "Storing resources (count: " + resourceObject.Count.ToString() + ")");
            await storage.ClearTable<SQLiteResource, Resource>();
            await storage.BulkInsertObjects<SQLiteResource, Resource>(resourceObject);
            return true;
        }
        /// <summary>
        /// Both ids must match for a row to be returned; the result is a collection because several
        /// rows can share that pair. GetRestrictedClient below applies the same two-column match to
        /// restricted clients.
        /// </summary>
        public Task<RestrictedResourceCollection> GetRestrictedResource(string resourceId, string organizationId)
        {
            return storage.FindAndExtractObjects<SQLiteRestrictedResource, RestrictedResource, RestrictedResourceCollection>(restrictedResource => restrictedResource.ResourceId == resourceId && restrictedResource.OrganizationId == organizationId);
        }
        public Task<RestrictedClientCollection> GetRestrictedClient(string resourceId, string organizationId)
        {
            return storage.FindAndExtractObjects<SQLiteRestrictedClient, RestrictedClient, RestrictedClientCollection>(restrictedClient => restrictedClient.ResourceId == resourceId && restrictedClient.OrganizationId == organizationId);
        }
        /// <summary>
        /// Same clear-then-insert replacement as StoreResources, so the table holds exactly the
        /// given collection afterwards.
        /// </summary>
        internal async Task<bool> StoreRestrictedResources(RestrictedResourceCollection restrictedResourceCollection)
        {
            Logger.Debug(DEBUG_TAG, string.Format("Storing restricted resource and organization mappings (count: {0})", restrictedResourceCollection.Count));
            await storage.ClearTable<SQLiteRestrictedResource, RestrictedResource>();
            await storage.BulkInsertObjects<SQLiteRestrictedResource, RestrictedResource>(restrictedResourceCollection);
            return true;
        }
        /// <summary>
        /// Clear-then-insert replacement for restricted client rows, in the same order as
        /// StoreRestrictedResources.
        /// </summary>
        internal async Task<bool> StoreRestrictedClients(RestrictedClientCollection restrictedClientCollection)
        {
            Logger.Debug(DEBUG_TAG, string.Format("Storing restricted resource and client mappings (count: {0})", restrictedClientCollection.Count));
            await storage.ClearTable<SQLiteRestrictedClient, RestrictedClient>();
            await storage.BulkInsertObjects<SQLiteRestrictedClient, RestrictedClient>(restrictedClientCollection);
            return true;
        }
        #endregion
        #region Report
        #region AppVersionReport
        /// <summary>
        /// Each report type has the same get, store and remove trio keyed by object id. The
        /// unsynchronized lists further down read these same tables.
        /// </summary>
        internal Task<AppVersionReport> GetAppVersionReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching app version report " + id);
            return storage.FindAndExtractObject<SQLiteAppVersionReport, AppVersionReport>(id);
        }

        internal async Task<bool> StoreAppVersionReport(AppVersionReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing app version report " + reportObject?.ToString());

            await storage.InsertOrUpdateObject<SQLiteAppVersionReport, AppVersionReport>(reportObject);
            return true;
        }

        /// <summary>
        /// Returns true only when the removal call gives back a non-null object; the other report
        /// removals use the same check.
        /// </summary>
        internal async Task<bool> RemoveAppVersionReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing app version report for id " + id);

            var gone = await storage.FindAndRemoveObject<SQLiteAppVersionReport, AppVersionReport>(id);
            return gone != null;
        }
        #endregion
        #region ResourceLoginReport
        internal Task<ResourceLoggedInOfflineReport> GetResourceLoginReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching resource login report " + id);
            return storage.FindAndExtractObject<SQLiteResourceLoggedInOfflineReport, ResourceLoggedInOfflineReport>(id);
        }

        /// <summary>
        /// The null-conditional in the log lets a null report reach the upsert call instead of
        /// failing here.
        /// </summary>
        internal async Task<bool> StoreResourceLoginReport(ResourceLoggedInOfflineReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing resource login report " + reportObject?.ToString());

            await storage.InsertOrUpdateObject<SQLiteResourceLoggedInOfflineReport, ResourceLoggedInOfflineReport>(reportObject);
            return true;
        }

        /// <summary>
        /// Same removal-by-id check as the app version report removal.
        /// </summary>
        internal async Task<bool> RemoveResourceLoginReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing resource login report for id " + id);

            var gone = await storage.FindAndRemoveObject<SQLiteResourceLoggedInOfflineReport, ResourceLoggedInOfflineReport>(id);
            return gone != null;
        }
        #endregion
        #region ResourceLogoutReport
        internal Task<ResourceLoggedOutOfflineReport> GetResourceLogoutReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Fetching resource logout report " + id);
            return storage.FindAndExtractObject<SQLiteResourceLoggedOutOfflineReport, ResourceLoggedOutOfflineReport>(id);
        }

        /// <summary>
        /// Same upsert pattern as the other report stores, with a null-safe log line.
        /// </summary>
        internal async Task<bool> StoreResourceLogoutReport(ResourceLoggedOutOfflineReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing resource logout report " + reportObject?.ToString());

            await storage.InsertOrUpdateObject<SQLiteResourceLoggedOutOfflineReport, ResourceLoggedOutOfflineReport>(reportObject);
            return true;
        }

        /// <summary>
        /// Returns true only when the removal call returns a non-null object.
        /// </summary>
        internal async Task<bool> RemoveResourceLogoutReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, "Removing resource logout report for id " + id);

            var gone = await storage.FindAndRemoveObject<SQLiteResourceLoggedOutOfflineReport, ResourceLoggedOutOfflineReport>(id);
            return gone != null;
        }
        #endregion
        #region ClientInformationViewedReport
        internal Task<ClientInformaionViewedReport> GetClientInformaionViewedReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Fetching ClientInformationViewed report: {id}");
            return storage.FindAndExtractObject<SQLiteClientInformaionViewedReport, ClientInformaionViewedReport>(id);
        }

        internal async Task<bool> StoreClientInformaionViewedReport(ClientInformaionViewedReport reportObject)
        {
            // Reads ObjectId directly, so a null report throws here before the upsert. The other
            // report stores build their log text with a null-conditional instead.
            Logger.Debug(DEBUG_TAG, $"Storing ClientInformationViewed report: {reportObject.ObjectId}");

            await storage.InsertOrUpdateObject<SQLiteClientInformaionViewedReport, ClientInformaionViewedReport>(reportObject);
            return true;
        }

        /// <summary>
        /// Same removal check as the other three report types.
        /// </summary>
        internal async Task<bool> RemoveClientInformaionViewedReportByObjectId(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing ClientInformationViewed report for id: {id}");

            var gone = await storage.FindAndRemoveObject<SQLiteClientInformaionViewedReport, ClientInformaionViewedReport>(id);
            return gone != null;
        }
        #endregion
        #endregion
        #region ClientConvenienceListMapping
        /// <summary>
        /// Upserts the mapping keyed by (ResourceId, ClientId, Type), then trims that resource's
        /// list of this type to MAX_CLIENT_CONVENIENCE_MAPPINGS. Re-storing an existing triple
        /// updates its row instead of adding one. Lists for other resources or other types are
        /// never touched here.
        /// </summary>
        internal async Task<bool> StoreClientConvenienceListMapping(ClientConvenienceListMapping mapping)
        {
            await storage.InsertOrUpdateObject<SQLiteClientConvenienceListMapping, ClientConvenienceListMapping>(mapping, u => u.ResourceId == mapping.ResourceId && u.ClientId == mapping.ClientId && u.Type == mapping.Type);

            var allMappings = await GetClientConvenienceListMappings(mapping.ResourceId, mapping.Type);
            // Comparing b2 to b1 sorts by Created newest first, so the oldest mappings end up at
            // the tail of the list.
            allMappings.Sort((b1, b2) => b2.Created.CompareTo(b1.Created));
            // Removes from the tail until the cap is met. For example, 51 mappings after the
            // upsert lose the one at index 50, the oldest, and then the loop stops at 50. The row
            // is deleted from storage before the in-memory list shrinks, and the count of the list
            // controls the loop.
            while (allMappings.Count > MAX_CLIENT_CONVENIENCE_MAPPINGS)
            {
                await RemoveClientConvenienceListMapping(allMappings[allMappings.Count - 1]);
                allMappings.Remove(allMappings[allMappings.Count - 1]);
            }
            return true;
        }
        internal Task RemoveAllClientConvenienceListMapping()
        {
            return storage.ClearTable<SQLiteClientConvenienceListMapping, ClientConvenienceListMapping>();
        }
        /// <summary>
        /// Matches on the same three columns the upsert uses. Returns true only when the removal
        /// call returns a non-null object.
        /// </summary>
        internal async Task<bool> RemoveClientConvenienceListMapping(ClientConvenienceListMapping mapping)
        {
            Logger.Debug(DEBUG_TAG, "Removing client convenience mapping: " + mapping?.ToString());

            var removed = await storage.FindAndRemoveObject<SQLiteClientConvenienceListMapping, ClientConvenienceListMapping>(u => u.ResourceId == mapping.ResourceId && u.ClientId==mapping.ClientId && u.Type==mapping.Type);
            return removed != null;
        }
        /// <summary>
        /// Filters on Type alone, so mappings of every resource are returned, unlike
        /// GetClientConvenienceListMappings below.
        /// </summary>
        internal Task<ClientConvenienceListMappingCollection> GetAllClientConvenienceListMappings(ClientConvenienceListType type)
        {
            Logger.Debug(DEBUG_TAG, "Fetching Client convenience list mappings for all resources and type: " + type.ToString());

            return storage.FindAndExtractObjects<SQLiteClientConvenienceListMapping, ClientConvenienceListMapping, ClientConvenienceListMappingCollection>(u => u.Type == type);
        }
        /// <summary>
        /// This is the per-resource list that StoreClientConvenienceListMapping reloads and trims
        /// after each store.
        /// </summary>
        internal Task<ClientConvenienceListMappingCollection> GetClientConvenienceListMappings(string resourceId, ClientConvenienceListType type)
        {
            Logger.Debug(DEBUG_TAG, "Fetching Client convenience list mappings for resource: " + resourceId + " and type: " + type.ToString());

            return storage.FindAndExtractObjects<SQLiteClientConvenienceListMapping, ClientConvenienceListMapping, ClientConvenienceListMappingCollection>(u => u.ResourceId == resourceId && u.Type == type);
        }
        #endregion
        #region ResourceOrganizationMapping
        /// <summary>
        /// Returns every organization mapping for the resource, matched on ResourceId only.
        /// </summary>
        internal Task<ResourceOrganizationMappingCollection> GetResourceOrganizationMappingsByResource(string resourceId)
        {
            Logger.Debug(DEBUG_TAG, "Fetching organization mappings for resource " + resourceId);
            return storage.FindAndExtractObjects<SQLiteResourceOrganizationMapping, ResourceOrganizationMapping, ResourceOrganizationMappingCollection>(u => u.ResourceId == resourceId);
        }
        /// <summary>
        /// Clear-then-insert replacement: mappings missing from the given collection disappear from
        /// the table.
        /// </summary>
        internal async Task<bool> StoreResourceOrganizationMappings(ResourceOrganizationMappingCollection resourceOrganizationMappings)
        {
            Logger.Debug(DEBUG_TAG, "Storing ResourceOrganizationMapping (count: " + resourceOrganizationMappings.Count.ToString() + ")");
            await storage.ClearTable<SQLiteResourceOrganizationMapping, ResourceOrganizationMapping>();
            await storage.BulkInsertObjects<SQLiteResourceOrganizationMapping, ResourceOrganizationMapping>(resourceOrganizationMappings);
            return true;
        }
        /// <summary>
        /// Matches on the (ResourceId, OrganizationId) pair and returns true only when the removal
        /// call returns a non-null object.
        /// </summary>
        internal async Task<bool> RemoveResourceOrganizationMapping(ResourceOrganizationMapping mapping)
        {
            Logger.Debug(DEBUG_TAG, "Removing mapping " + mapping?.ToString());

            var removed = await storage.FindAndRemoveObject<SQLiteResourceOrganizationMapping, ResourceOrganizationMapping>(u => u.ResourceId == mapping.ResourceId && u.OrganizationId==mapping.OrganizationId);
            return removed != null;
        }
        #endregion
        #region Report
        #region AppVersionReport
        /// <summary>
        /// Delegates to the inherited generic FindAndExtractUnsubmittedReports with this report's
        /// row, domain and collection types. The three methods below follow the same pattern for
        /// their report tables.
        /// </summary>
        internal Task<ReportCollection<AppVersionReport>> GetAllUnsynchronizedAppVersionReports()
        {
            return FindAndExtractUnsubmittedReports<SQLiteAppVersionReport, AppVersionReport, ReportCollection<AppVersionReport>>();
        }
        #endregion
        #region ResourceLoginReport
        internal Task<ReportCollection<ResourceLoggedInOfflineReport>> GetAllUnsynchronizedResourceLoginReports()
        {
            return FindAndExtractUnsubmittedReports<SQLiteResourceLoggedInOfflineReport, ResourceLoggedInOfflineReport, ReportCollection<ResourceLoggedInOfflineReport>>();
        }
        #endregion
        #region ResourceLogoutReport
        internal Task<ReportCollection<ResourceLoggedOutOfflineReport>> GetAllUnsynchronizedResourceLogoutReports()
        {
            return FindAndExtractUnsubmittedReports<SQLiteResourceLoggedOutOfflineReport, ResourceLoggedOutOfflineReport, ReportCollection<ResourceLoggedOutOfflineReport>>();
        }
        #endregion
        #region ClientInformaionViewReport
        internal Task<ReportCollection<ClientInformaionViewedReport>> GetAllUnsynchronizedClientInformaionViewedReports()
        {
            return FindAndExtractUnsubmittedReports<SQLiteClientInformaionViewedReport, ClientInformaionViewedReport, ReportCollection<ClientInformaionViewedReport>>();
        }
        #endregion
        #endregion
    }
}
