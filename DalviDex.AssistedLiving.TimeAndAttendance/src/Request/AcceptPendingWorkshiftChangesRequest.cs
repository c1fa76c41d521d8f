/*
 * Applies the pending planned-workshift changes the user accepted by re-syncing each referenced
 * planned workshift through the cache. The outcome is reported as three independent flags. It
 * first drops the pending-change notification and its stored id. It then edits the workspace's
 * shared PendingPlannedWorkshiftChanges list in place, removing entries that synced or whose
 * workshift is missing and keeping failed entries for a later attempt.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Notifications.MessageContent;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using Entities = DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class AcceptPendingWorkshiftChangesRequest : AbstractLoggedInRequest<PendingWorkshiftChangesResponse, ITimeAndAttendanceSupportedCore>
    {
        private const string DEBUG_TAG = "AcceptPendingWorkshiftChangesRequest";

        protected override async Task<PendingWorkshiftChangesResponse> ProcessRequest()
        {
            PendingWorkshiftChangesResponse workshiftChangesResponse = new PendingWorkshiftChangesResponse();

            Logger.Info(DEBUG_TAG, $"User accepted {Core.TimeAndAttendance.CurrentWorkspace.PendingPlannedWorkshiftChanges.Count} pending {nameof(Entities.PlannedWorkshift)} changes.");

            //Cancel notification
            Core.AssistedLivingManager.NotificationManager.RemoveNotification(Core.TimeAndAttendance.CurrentWorkspace.PlannedWorkshiftPendingChangeNotificationId);
            // The notification is removed and its id cleared before any sync runs, so it stays
            // gone even if every entry fails and remains pending.
            Core.TimeAndAttendance.CurrentWorkspace.PlannedWorkshiftPendingChangeNotificationId = String.Empty;

            //Assume all updates will succeed (or missing) until some fails
            int i = 0;
            // Count is read again on every pass because entries are removed during the loop. The
            // index advances only on failure, since removal shifts the next entry into position i.
            // For example, with [A,B,C]: A succeeds and is removed, B fails so i becomes 1, C
            // succeeds, and the list ends as [B].
            while(i < Core.TimeAndAttendance.CurrentWorkspace.PendingPlannedWorkshiftChanges.Count)
            {
                JsonPlannedWorkshiftUpdatedMessage pendingChange = Core.TimeAndAttendance.CurrentWorkspace.PendingPlannedWorkshiftChanges[i];
                Logger.Info(DEBUG_TAG, $"Updating PlannedWorkshift {pendingChange.PlannedWorkshiftId} according to pending change");

                try
                {
                    // The id is passed as a string, and a true result means the planned workshift
                    // was updated, so the entry is removed.
                    if(await Core.TimeAndAttendance.Cache.SyncPlannedWorkshift(pendingChange.PlannedWorkshiftId.ToString()))
                    {
                        workshiftChangesResponse.WorkshiftsUpdated = true;
                        Logger.Info(DEBUG_TAG, $"Update of PlannedWorkshift {pendingChange.PlannedWorkshiftId} succeeded.");
                        Core.TimeAndAttendance.CurrentWorkspace.PendingPlannedWorkshiftChanges.RemoveAt(i);
                    }
                    else
                    {
                        Logger.Info(DEBUG_TAG, $"Update of PlannedWorkshift {pendingChange.PlannedWorkshiftId} failed.");
                        // A false result is turned into a NoConnection exception so that the catch
                        // below handles it like any other failure: the failed flag is set and the
                        // entry is kept.
                        throw new SharedCoreException(SharedCoreErrorCode.NoConnection);
                    }
                }
                catch(Exception ex)
                {
                    // The `as` cast yields null for other exception types, so only a
                    // TimeAndAttendanceException with MissingWorkshift drops the entry instead of
                    // counting as a failure.
                    TimeAndAttendanceException taEx = ex as TimeAndAttendanceException;

                    // If the missing workshift error is for a Planned workshift, we ignore said pending change.
                    if(taEx != null && taEx.GetEnumErrorCode() == TimeAndAttendanceErrorCode.MissingWorkshift)
                    {
                        Logger.Warn(DEBUG_TAG, $"PlannedWorkshift {pendingChange.PlannedWorkshiftId} missing! Probably deleted in Care.");
                        Core.TimeAndAttendance.CurrentWorkspace.PendingPlannedWorkshiftChanges.RemoveAt(i);
                        workshiftChangesResponse.WorkshiftsMissing = true;
                    }
                    else
                    {
                        Logger.Error(DEBUG_TAG, $"Exception during syncing of workshift {pendingChange.PlannedWorkshiftId}. Treating as failed. Ex: {ex}.", ex);
                        // The flags are set independently, so one response can report updated,
                        // missing and failed workshifts together.
                        workshiftChangesResponse.WorkshiftsFailed = true;

                        //Go to next item in list
                        i++;
                    }
                }
            }

            Logger.Info(DEBUG_TAG, $"We are done, did any workshift update fail? {workshiftChangesResponse.WorkshiftsFailed}.");
            // Failures are reported through the flags rather than thrown, so the caller reads the
            // response to learn what happened.
            return workshiftChangesResponse;
        }
    }
}
