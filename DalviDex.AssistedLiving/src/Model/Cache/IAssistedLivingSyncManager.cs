/*
 * Contract for the cache synchronizer. It has an Initialize step and full, background,
 * client-message and resource syncs that each return a bool, plus calls that clear cached data or
 * all data. Its events tell listeners about status updates, synced settings and groups, the start
 * and end of a sync, clears and rollbacks. Most of them use the multi-async handler type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Model.Cache
{
    public interface IAssistedLivingSyncManager
    {
        event EventHandler<CoreStatusUpdateEventArgs> CacheStatusUpdate;

        event AsyncEventHandlerHelper.MultiAsyncEventHandler<JsonSettings> OnSettingsSynced;

        event AsyncEventHandlerHelper.MultiAsyncEventHandler<List<JsonGroup>> OnGroupsSynced;

        event AsyncEventHandlerHelper.MultiAsyncEventHandler<OrganizationCollection> OnCacheSynchronizing;

        event AsyncEventHandlerHelper.MultiAsyncEventHandler OnCacheSynchronizeCompleted;

        event AsyncEventHandlerHelper.MultiAsyncEventHandler OnCacheClear;

        event AsyncEventHandlerHelper.MultiAsyncEventHandler OnFullCacheClear;

        event AsyncEventHandlerHelper.MultiAsyncEventHandler OnRollback;

        /// <summary>
        /// Reports whether a background sync is currently underway.
        /// </summary>
        bool BackgroundSyncInProgress { get; }

        Task Initialize();

        bool IsCacheValid();

        Task<bool> DoBackgroundSync();

		Task<bool> SynchronizeCache();

        Task<bool> SynchronizeClientMessages();

        Task<bool> SynchronizeResources();

		Task ClearCacheData();

        Task ClearAllData();

        Task DownloadAndStoreSettings();
    }
}
