/*
 * Reads and writes communication data through the shared SQLite storage inherited from
 * AbstractAssistedLivingStorage. Each call names both the model type and its SQLite row class, and
 * the storage helper maps between them. Methods that store a whole collection first clear the
 * table and then bulk insert, so afterwards the table holds only the given items. Single-object
 * stores use insert-or-update instead. The two mapping stores can skip the clear in order to add
 * to existing rows. Removal methods report through a bool whether anything was actually removed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Communication.Model.Reports;
using DalviDex.AssistedLiving.Communication.Storage.Reports;
using DalviDex.AssistedLiving.Communication.Storage.StorageModel;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Storage.SQLite;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Storage.BaseSQLite;

namespace DalviDex.AssistedLiving.Communication.Storage
{
    public class CommunicationStorage : AbstractAssistedLivingStorage
    {
        const string DEBUG_TAG = "CommunicationStorage";



        /// <summary>
        /// Internal, so only code inside this assembly can create the storage. It passes the SQLite
        /// storage to the base class.
        /// </summary>
        internal CommunicationStorage(IBaseSQLiteStorage baseSQLiteStorage) : base(baseSQLiteStorage)
        {
        }


        /// <summary>
        /// Empties all six communication tables one after another. If one awaited clear throws, the
        /// tables after it stay untouched.
        /// </summary>
        internal async Task ClearDatabase()
        {
            await storage.ClearTable<SQLiteOnlineDevice, OnlineDevice>();
            await storage.ClearTable<SQLiteResourceOnlineStatusMappings, ResourceOnlineStatusMappings>();
            await storage.ClearTable<SQLiteAdministrationMessage, AdministrationMessage>();
            await storage.ClearTable<SQLiteAdministrationMessageReadByMapping, AdministrationMessageReadByMapping>();
            await storage.ClearTable<SQLiteAdministrationMessageReceiverMapping, AdministrationMessageReceiverMapping>();
            await storage.ClearTable<SQLiteAdministrationMessageReadByReport, AdministrationMessageReadByReport>();
        }


        #region Get

        /// <summary>
        /// Returns every stored online-status mapping without any filter.
        /// </summary>
        internal Task<ResourceOnlineStatusMappingsCollection> GetAllResourceOnlineStatusMappings()
            => storage.FindAndExtractObjects<SQLiteResourceOnlineStatusMappings, ResourceOnlineStatusMappings, ResourceOnlineStatusMappingsCollection>();

        /// <summary>
        /// Looks up one device row by its object id and maps it back to an OnlineDevice.
        /// </summary>
        internal Task<OnlineDevice> GetOnlineDeviceByObjectId(string objectId)
            => storage.FindAndExtractObject<SQLiteOnlineDevice, OnlineDevice>(objectId);

        internal Task<List<OnlineDevice>> GetAllOnlineDevice()
            => storage.FindAndExtractObjects<SQLiteOnlineDevice, OnlineDevice, List<OnlineDevice>>();

        internal Task<AdministrationMessage> GetAdministrationMessage(string messageId) =>
            storage.FindAndExtractObject<SQLiteAdministrationMessage, AdministrationMessage>(messageId);

        /// <summary>
        /// Returns all stored messages for every user. Any filtering by user has to happen in the
        /// caller.
        /// </summary>
        internal Task<List<AdministrationMessage>> GetAdministrationMessages() =>
            storage.FindAndExtractObjects<SQLiteAdministrationMessage, AdministrationMessage, List<AdministrationMessage>>();

        /// <summary>
        /// Returns only the read-by mappings whose ResourceId equals the given id. Rows for other
        /// resources are ignored.
        /// </summary>
        internal Task<MappingObjectCollection<AdministrationMessageReadByMapping>> GetAdministrationMessageReadByMappings(string resourceId) =>
            storage.FindAndExtractObjects<SQLiteAdministrationMessageReadByMapping, AdministrationMessageReadByMapping, MappingObjectCollection<AdministrationMessageReadByMapping>>(mapping => mapping.ResourceId == resourceId);

        /// <summary>
        /// The same filter as above, applied to the receiver mapping table.
        /// </summary>
        internal Task<MappingObjectCollection<AdministrationMessageReceiverMapping>> GetAdministrationMessageReceiverMappings(string resourceId) =>
            storage.FindAndExtractObjects<SQLiteAdministrationMessageReceiverMapping, AdministrationMessageReceiverMapping, MappingObjectCollection<AdministrationMessageReceiverMapping>>(mapping => mapping.ResourceId == resourceId);

        /// <summary>
        /// Uses the base class helper for unsubmitted reports, so the rule for what counts as
        /// unsubmitted lives there.
        /// </summary>
        internal Task<ReportCollection<AdministrationMessageReadByReport>> GetAllUnsynchronizedAdministrationMessageReadByReports() =>
            FindAndExtractUnsubmittedReports<SQLiteAdministrationMessageReadByReport, AdministrationMessageReadByReport, ReportCollection<AdministrationMessageReadByReport>>();
        #endregion Get






        #region Remove

        /// <summary>
        /// The row is looked up by id and removed. The result is true only when the storage
        /// returned a removed object.
        /// </summary>
        internal async Task<bool> RemoveAdministrationMessageReadByReport(string id)
        {
            Logger.Debug(DEBUG_TAG, $"Removing AdministrationMessageReadByReport for id: {id}");

            var removedAdministrationMessageReadByReport = await 
                storage.FindAndRemoveObject<SQLiteAdministrationMessageReadByReport, AdministrationMessageReadByReport>(id);
            return removedAdministrationMessageReadByReport != null;
        }

        /// <summary>
        /// Removes every read-by mapping for the message id. The result is true if at least one row
        /// was removed and false when none matched.
        /// </summary>
        internal async Task<bool> RemoveAdministrationReadByMappingByMessageId(string id)
        {
            var removedAdministrationReadByMapping = await
                storage.FindAndRemoveObjects<SQLiteAdministrationMessageReadByMapping, AdministrationMessageReadByMapping>(mapping => mapping.MessageId == id);

            return removedAdministrationReadByMapping.Count > 0;
        }

        /// <summary>
        /// Removes every receiver mapping for the message id. Zero matches give false, exactly as
        /// for read-by mappings.
        /// </summary>
        internal async Task<bool> RemoveAdministrationReceiverMappingByMessageId(string id)
        {
            var removedAdministrationReceiverMapping = await
                storage.FindAndRemoveObjects<SQLiteAdministrationMessageReceiverMapping, AdministrationMessageReceiverMapping>(mapping => mapping.MessageId == id);

            return removedAdministrationReceiverMapping.Count > 0;
        }

        #endregion Remove

        #region Set

        /// <summary>
        /// The clear runs before the insert, so devices that are missing from the new list
        /// disappear from the table.
        /// </summary>
        internal async Task StoreOnlineDevices(List<OnlineDevice> devices)
        {
            await storage.ClearTable<SQLiteOnlineDevice, OnlineDevice>();
            await storage.BulkInsertObjects<SQLiteOnlineDevice, OnlineDevice>(devices);
        }

        /// <summary>
        /// Replaces the entire status mapping table with the given collection.
        /// </summary>
        internal async Task StoreResourceOnlineStatusMappings(ResourceOnlineStatusMappingsCollection onlineResourceCollection)
        {
            await storage.ClearTable<SQLiteResourceOnlineStatusMappings, ResourceOnlineStatusMappings>();
            await storage.BulkInsertObjects<SQLiteResourceOnlineStatusMappings, ResourceOnlineStatusMappings>(onlineResourceCollection);
        }

        /// <summary>
        /// Upserts a single message without touching the other rows, unlike
        /// StoreAdministrationMessages, which replaces the whole table.
        /// </summary>
        internal Task StoreAdministrationMessage(AdministrationMessage administrationMessage) =>
            storage.InsertOrUpdateObject<SQLiteAdministrationMessage, AdministrationMessage>(administrationMessage);

        internal async Task StoreAdministrationMessages(AdministrationMessageCollection administrationMessageCollection)
        {
            await storage.ClearTable<SQLiteAdministrationMessage, AdministrationMessage>();
            await storage.BulkInsertObjects<SQLiteAdministrationMessage, AdministrationMessage>(administrationMessageCollection);
        }

        internal Task StoreAdministrationMessageReadByMapping(AdministrationMessageReadByMapping administrationMessageReadbyMapping) =>
            storage.InsertOrUpdateObject<SQLiteAdministrationMessageReadByMapping, AdministrationMessageReadByMapping>(administrationMessageReadbyMapping);

        /// <summary>
        /// By default the table is replaced. For example, with rows A and B stored, passing [C]
        /// leaves only C, while clearTable false leaves A, B and C.
        /// </summary>
        internal async Task StoreAdministrationMessageReadByMappings(List<AdministrationMessageReadByMapping> administrationMessageReadByMappings, bool clearTable = true)
        {
            if (clearTable)
            {
                await storage.ClearTable<SQLiteAdministrationMessageReadByMapping, AdministrationMessageReadByMapping>();
            }
            await storage.BulkInsertObjects<SQLiteAdministrationMessageReadByMapping, AdministrationMessageReadByMapping>(administrationMessageReadByMappings);
        }

        /// <summary>
        /// The same replace-or-append choice as for read-by mappings, applied to the receiver
        /// mapping table.
        /// </summary>
        internal async Task StoreAdministrationMessageReceiverMappings(List<AdministrationMessageReceiverMapping> administrationMessageReceiverMappings, bool clearTable = true)
        {
            if (clearTable)
            {
                await storage.ClearTable<SQLiteAdministrationMessageReceiverMapping, AdministrationMessageReceiverMapping>();
            }
            await storage.BulkInsertObjects<SQLiteAdministrationMessageReceiverMapping, AdministrationMessageReceiverMapping>(administrationMessageReceiverMappings);
        }

        /// <summary>
        /// Upserts the report, so storing one with an existing id overwrites that row instead of
        /// adding another.
        /// </summary>
        internal async Task StoreAdministrationMessageReadByReport(AdministrationMessageReadByReport administrationmessageReadByReport)
        {
            await storage.InsertOrUpdateObject<SQLiteAdministrationMessageReadByReport, AdministrationMessageReadByReport>(administrationmessageReadByReport);
        }
        #endregion Set
    }
}
