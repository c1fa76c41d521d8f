/*
 * Defines an async contract for syncing lock data. Each of the three sync methods returns a bool.
 * An async multi-handler event is raised when accesses are refreshed.
 */
using Newtonsoft.Json;

using SharedCore.Helpers;

using SharedCore.Server.Interfaces;

using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Server;

using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Cache
{
    public interface IDigitalKeySyncManager
    {
        event AsyncEventHandlerHelper.MultiAsyncEventHandler AccessesRefreashed;

        /// <summary>
        /// This timestamp can be read and written. What it controls is decided by the implementer.
        /// </summary>
        DateTime AccessSanitizeTime { get; set; }

        Task<bool> SyncDisconnectedLocks();
        Task<bool> SyncLockAccess();
        Task<bool> SyncLockAccessSchedules();
    }
}
