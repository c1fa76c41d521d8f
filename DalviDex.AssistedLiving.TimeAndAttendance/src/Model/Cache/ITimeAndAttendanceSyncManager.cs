/*
 * Contract for syncing planned workshifts, one by id or all at once, with a background-sync flag
 * and an event for an external cache dependency.
 */
using System.Threading.Tasks;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model.Cache
{
    public interface ITimeAndAttendanceSyncManager
    {
        event AsyncEventHandlerHelper.SingleAsyncEventHandler<bool> OnExternalCacheDependecy;
        bool BackgroundSyncInProgress { get; }
        Task<bool> SyncPlannedWorkshift(string plannedWorkshiftId);
        Task<bool> SyncPlannedWorkshifts();
    }
}
