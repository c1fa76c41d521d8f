/*
 * Handles a push message about a planned workshift update. When a user is signed in, the message's
 * resource id matches that user and a workspace is active, the message is queued on that workspace
 * as a pending change. Otherwise it logs why the message was dropped. The method runs
 * synchronously and returns a completed task.
 */
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Notifications.Request;
using SharedCore.Notifications.Response;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.TimeAndAttendance.Notifications.MessageContent;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class PlannedWorkshiftUpdatePushRequest : AbstractIncommingPushRequest<ITimeAndAttendanceSupportedCore>
    {
        private readonly string DEBUG_TAG = "IncomingNotificationRequest";

        protected override Task<IncomingPushResponse> ProcessRequest()
        {
            var planningMessage =
                JsonHelper.DeserializeObject<JsonPlannedWorkshiftUpdatedMessage>(Message) ?? new();


            if (Core.TimeAndAttendance.Authorization.IsAuthorized)
            {
                // The resource id is compared as a string with ordinal equality, so both ids must
                // be formatted exactly alike for a match.
                if (planningMessage.ResourceId.ToString() ==
                    Core.TimeAndAttendance.Authorization.CurrentUserId)
                {
                    if (Core.TimeAndAttendance.CurrentWorkspace != null)
                        Core.TimeAndAttendance.CurrentWorkspace.AddPendingWorkshiftChange(planningMessage);
                    else
                        Logger.Warn(DEBUG_TAG, $"No active Workspace, unable to handle message.");


                }
                else
                    Logger.Info(DEBUG_TAG,
                        $"Message for not intended for the CurrentLoggedInUser ID: {Core.AssistedLivingManager.Authorization.CurrentUserId}");

            }
            else
                Logger.Info(DEBUG_TAG, "No user is currently logged in, discarding message.");

            // Task.FromResult is used because nothing in this method awaits.
            return Task.FromResult(new IncomingPushResponse());
        }
    }
}
