/*
 * Handles a push message saying a planned workshift was deleted. It parses the message, fetches
 * the planned workshift by the id it carries, and removes it locally only while its state is still
 * Planned. Shifts already past planning, and ids that are not found, are left alone and only
 * logged. The push always gets an empty response.
 */
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Notifications.Request;
using SharedCore.Notifications.Response;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Notifications.MessageContent;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class PlannedWorkshiftDeletedPushRequest : AbstractIncommingPushRequest<ITimeAndAttendanceSupportedCore>
    {
        private readonly string DEBUG_TAG = "IncomingNotificationRequest";

        protected override async Task<IncomingPushResponse> ProcessRequest()
        {
            // If the message deserializes to null, a default message is used instead, so the
            // lookup still runs with that message's default id.
            var deletedMessageContent = JsonHelper.DeserializeObject<PlannedWorkShiftDeletedMessage>(Message) ?? new();

            var plannedWorkshift = await Core.TimeAndAttendance.Model.GetPlannedWorkshiftsById(deletedMessageContent.PlannedWorkShiftId.ToString());

            if (plannedWorkshift != null)
            {
                //The incoming message is when the Demand is made, so this part is for handling if a message for a deleted WorkShift is recieved
                //after it has past the planning stage and is ongoing

                if (plannedWorkshift.State == DalviDex.AssistedLiving.TimeAndAttendance.Model.WorkshiftState.Planned)
                    await Core.TimeAndAttendance.Model.RemovePlannedWorkshiftById(deletedMessageContent.PlannedWorkShiftId.ToString());
                else
                {
                    Logger.Info(DEBUG_TAG, $"PlannedWorkshift {deletedMessageContent.PlannedWorkShiftId.ToString()} " +
                                              $"has already past the planning state and cant be removed.");
                }

            }
            else
                Logger.Info(DEBUG_TAG, $"PlannedWorkshift {deletedMessageContent.PlannedWorkShiftId} " + "now found, already deleted?");

            // Returned in every branch, so the not-found and past-planning cases show up only in
            // the log.
            return new IncomingPushResponse();
        }
    }
}
