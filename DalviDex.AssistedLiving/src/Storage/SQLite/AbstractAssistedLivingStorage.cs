/*
 * Wraps an IBaseSQLiteStorage with logged, typed accessors for groups, organizations, group–client
 * and group–resource mappings and unsubmitted reports. Each accessor pairs a row type from the
 * storage Model namespace with a model type and hands both to one generic storage call. The three
 * transaction methods share one semaphore, so checking IsInTransaction and acting on the answer
 * happen as one step. Each of them reports whether it actually changed the transaction state.
 */
using SharedCore.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Reports;
using System.Threading;
using DalviDex.AssistedLiving.Storage.SQLite.Model;
using SharedCore.Storage.BaseSQLite;
using SharedCore.Storage.BaseSQLite.Model;
using System.Linq.Expressions;
using DalviDex.AssistedLiving.Storage.SQLite.Model.Reports;

namespace DalviDex.AssistedLiving.Storage.SQLite
{
    public abstract class AbstractAssistedLivingStorage
    {
        private const string DEBUG_TAG = "AbstractAssistedLivingStorage";

        /// <summary>
        /// A count of one makes this a lock around the check-then-act in the transaction methods.
        /// Without it, two concurrent BeginTransaction calls could both see no open transaction and
        /// both call storage.BeginTransaction.
        /// </summary>
        private readonly SemaphoreSlim transactionMutex = new SemaphoreSlim(1);

        /// <summary>
        /// Shared with subclasses; every read and write here goes through it, and the transaction
        /// state lives in it rather than in this class.
        /// </summary>
        protected readonly IBaseSQLiteStorage storage;

        protected AbstractAssistedLivingStorage(IBaseSQLiteStorage baseSQLiteStorage)
        {
            storage = baseSQLiteStorage;
        }

        /// <summary>
        /// Returns true only when this call opened the transaction; false means one was already
        /// open. Example: A calls first and gets true; B calls while A's transaction is open and
        /// gets false, so B did not start it.
        /// </summary>
        public async Task<bool> BeginTransaction()
        {
            Logger.Debug(DEBUG_TAG, "Request to begin transaction!");
            try
            {
                await transactionMutex.WaitAsync();
                if (!storage.IsInTransaction())
                {
                    // Awaited while the semaphore is still held, so a concurrent Commit or
                    // Rollback waits until the transaction is fully open.
                    await storage.BeginTransaction();
                    return true;
                }
                return false;
            }
            finally
            {
                transactionMutex.Release();
            }
        }

        /// <summary>
        /// The result tells the caller whether anything was undone. A rollback after a commit, or a
        /// second rollback, returns false without calling storage.
        /// </summary>
        public async Task<bool> RollbackTransaction()
        {
            try
            {
                await transactionMutex.WaitAsync();
                Logger.Debug(DEBUG_TAG, "Rollback transaction!");
                //Rollbacks are always okay, if the storage is in a transaction
                if (storage.IsInTransaction())
                {
                    await storage.RollbackTransaction();
                    return true;
                }
                return false;
            }
            finally
            {
                transactionMutex.Release();
            }
        }

        /// <summary>
        /// Uses the same semaphore as BeginTransaction, so a commit cannot slip between a begin's
        /// check and its start. Returns false without touching storage when no transaction is open.
        /// </summary>
        public async Task<bool> CommitTransaction()
        {
            try
            {
                await transactionMutex.WaitAsync();
                Logger.Debug(DEBUG_TAG, "Commit transaction!");
                //Commits are only okay if the storage is in a transaction
                if (storage.IsInTransaction())
                {
                    await storage.CommitTransaction();
                    return true;
                }
                return false;
            }
            finally
            {
                transactionMutex.Release();
            }
        }

        /// <summary>
        /// Reads the storage state directly without taking the semaphore, so the answer can change
        /// as soon as another caller's begin or commit runs.
        /// </summary>
        public bool IsInTransaction()
        {
            return storage.IsInTransaction();
        }

        /// <summary>
        /// Loads rows of type T whose Submitted flag is false and returns them as report type D
        /// inside a collection of type C. The new() constraints let the storage construct all three
        /// types.
        /// </summary>
        protected Task<C> FindAndExtractUnsubmittedReports<T, D, C>()
            where T : SQLiteReport, new()
            where D : Report, new()
            where C : List<D>, new()
        {
            return storage.FindAndExtractObjects<T, D, C>(u => !u.Submitted);
        }

        #region Group
        protected internal Task<Group> GetGroupByObjectId(String id)
        {
            Logger.Debug("SQLiteStorage", "Getting Group for id " + id);
            return storage.FindAndExtractObject<SQLiteGroup, Group>(id);
        }

        protected internal async Task<Boolean> StoreGroup(Group groupObject)
        {
            Logger.Debug("SQLiteStorage", "Storing group " + groupObject.ObjectId);

            // The awaited call's outcome is not inspected; the method returns true once it
            // completes, so a failure can only surface as an exception.
            await storage.InsertOrUpdateObject<SQLiteGroup, Group>(groupObject);
            return true;
        }

        protected internal async Task<Boolean> StoreGroups(GroupCollection groups)
        {
            Logger.Debug("SQLiteStorage", $"Storing {groups.Count} groups");

            // One bulk call for the whole collection rather than one upsert per group.
            await storage.BulkInsertObjects<SQLiteGroup, Group>(groups);
            return true;
        }
        #endregion

        #region Organization

        protected internal Task<OrganizationCollection> GetOrganzations()
        {
            Logger.Debug("SQLiteStorage", "Getting all organizations");
            return storage.FindAndExtractObjects<SQLiteOrganization, Organization, OrganizationCollection>(null);
        }

        protected internal Task<Organization> GetOrganizationByObjectId(String id)
        {
            Logger.Debug("SQLiteStorage", "Getting organization for id " + id);
            return storage.FindAndExtractObject<SQLiteOrganization, Organization>(id);
        }

        protected internal async Task<Boolean> StoreOrganization(Organization organizationObject)
        {
            Logger.Debug("SQLiteStorage", "Storing organization " + organizationObject.ObjectId);

            await storage.InsertOrUpdateObject<SQLiteOrganization, Organization>(organizationObject);
            return true;
        }

        protected internal async Task<Boolean> StoreOrganizations(List<Organization> organizationObject)
        {
            Logger.Debug("SQLiteStorage", "Storing organizations (count: " + organizationObject.Count.ToString() + ")");

            await storage.BulkInsertObjects<SQLiteOrganization, Organization>(organizationObject);

            return true;
        }

        #endregion

        #region Group - Client mappings
        internal Task<GroupClientMappingCollection> GetGroupClientMappingsByClient(String clientId)
        {
            Logger.Debug("SQLiteStorage", "Fetching Group mappings for client " + clientId);
            // Filters on ClientId alone, giving the mapping rows for every group this client is
            // linked to.
            return storage.FindAndExtractObjects<SQLiteGroupClientMapping, GroupClientMapping, GroupClientMappingCollection>(u => u.ClientId == clientId);
        }

        internal Task<GroupClientMappingCollection> GetGroupClientMappingsByGroup(String groupId)
        {
            Logger.Debug("SQLiteStorage", "Fetching client mappings for Group " + groupId);
            return storage.FindAndExtractObjects<SQLiteGroupClientMapping, GroupClientMapping, GroupClientMappingCollection>(u => u.GroupId == groupId);
        }

        internal async Task<Boolean> StoreGroupClientMappings(List<GroupClientMapping> mappings)
        {
            await storage.BulkInsertObjects<SQLiteGroupClientMapping, GroupClientMapping>(mappings);
            return true;
        }

        internal async Task<Boolean> RemoveGroupClientMapping(GroupClientMapping mapping)
        {
            // Matches on the ClientId and GroupId pair rather than an object id, so a mapping
            // built fresh from the two ids still finds the stored row. Returns true only when a
            // row was found and removed.
            var removedObject = await storage.FindAndRemoveObject<SQLiteGroupClientMapping, GroupClientMapping>(u => u.ClientId == mapping.ClientId && u.GroupId == mapping.GroupId);
            return removedObject != null;
        }

        /// <summary>
        /// Removes one mapping per awaited call, in list order. Individual results are discarded,
        /// so it returns true even when some or none matched. An empty list does nothing and
        /// returns true.
        /// </summary>
        internal async Task<Boolean> RemoveGroupClientMappings(List<GroupClientMapping> mappings)
        {
            foreach (var mapping in mappings)
            {
                await RemoveGroupClientMapping(mapping);
            }
            return true;
        }
        #endregion

        #region Group - Resource mappings
        internal Task<GroupResourceMappingCollection> GetGroupResourceMappingsByResource(String resourceId)
        {
            Logger.Debug("SQLiteStorage", "Fetching Group mappings for resource " + resourceId);
            return storage.FindAndExtractObjects<SQLiteGroupResourceMapping, GroupResourceMapping, GroupResourceMappingCollection>(u => u.ResourceId == resourceId);
        }

        internal Task<GroupResourceMappingCollection> GetGroupResourceMappingsByGroup(String groupId)
        {
            Logger.Debug("SQLiteStorage", "Fetching resource mappings for Group " + groupId);
            return storage.FindAndExtractObjects<SQLiteGroupResourceMapping, GroupResourceMapping, GroupResourceMappingCollection>(u => u.GroupId == groupId);
        }

        internal async Task<Boolean> StoreGroupResourceMappings(List<GroupResourceMapping> mappings)
        {
            await storage.BulkInsertObjects<SQLiteGroupResourceMapping, GroupResourceMapping>(mappings);
            return true;
        }

        internal async Task<Boolean> RemoveGroupResourceMapping(GroupResourceMapping mapping)
        {
            Logger.Debug("SQLiteStorage", "Removing mapping " + mapping?.ToString());
            // Same pair match as the client variant, on ResourceId and GroupId.
            var removedObject = await storage.FindAndRemoveObject<SQLiteGroupResourceMapping, GroupResourceMapping>(u => u.ResourceId == mapping.ResourceId && u.GroupId == mapping.GroupId);
            return removedObject != null;
        }

        /// <summary>
        /// Like the client variant: sequential, per-item results ignored, always true on
        /// completion.
        /// </summary>
        internal async Task<Boolean> RemoveGroupResourceMappings(List<GroupResourceMapping> mappings)
        {
            foreach (var mapping in mappings)
            {
                await RemoveGroupResourceMapping(mapping);
            }
            return true;
        }
        #endregion
    }

}
