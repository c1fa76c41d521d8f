/*
 * Builds a list of planned client activities straight from the server reply for one client,
 * limited to the organization now selected in authorization. Each JSON activity is mapped to a
 * model object. Its listed service ids are resolved against the services stored on the device, and
 * its comments are mapped and tied back to the activity's id before the activity is added to the
 * response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    /// <summary>
    /// Fetches the client's planned activities from the server in the current organization. The
    /// activities are not stored; their planned services and comments come with the answer and
    /// are set on each activity.
    /// </summary>
    public class GetPlannedClientActivitiesForClientRequest : AbstractPlannedActivityRequest
    {
        private const string DEBUG_TAG = nameof(GetPlannedClientActivitiesForClientRequest);

        public string ClientId { get; set; } = string.Empty;

        protected override async Task<GetPlannedActivityResponse> ProcessRequest()
        {
            var response = new GetPlannedActivityResponse();
            var server = Core.TimeAndAttendance.Server;

            // Only the current organization id is sent, so activities from the user's other
            // organizations are not asked for.
            var jsonActivities = await server.GetPlannedClientActivitiesForClient(ClientId, new List<string> { Core.TimeAndAttendance.Authorization.CurrentOrganizationId });
            // A null reply ends early with the empty response created above rather than with an
            // error.
            if (jsonActivities == null)
            {
                return response;
            }

            Logger.Info(DEBUG_TAG, $"Got {jsonActivities.Count} planned client activities for client {ClientId}");
            foreach (var jsonActivity in jsonActivities)
            {
                var activity = server.Mapper.MapToModel<JsonPlannedClientActivities, PlannedClientActivity>(jsonActivity, null);

                var services = new ServiceCollection();
                foreach (var jsonService in jsonActivity.PlannedServices)
                {
                    // Each service id is looked up one at a time in local storage, and ids with no
                    // stored service are dropped. An activity listing three services, one of them
                    // unknown, ends up with two.
                    var service = await Core.TimeAndAttendance.Model.GetServiceById(jsonService.ServiceId);
                    if (service != null)
                    {
                        services.Add(service);
                    }
                }
                activity.SetPlannedServices(services);

                var comments = new PlannedClientActivityCommentCollection();
                foreach (var jsonComment in jsonActivity.PlannedActivityComments)
                {
                    var comment = server.Mapper.MapToModel<JsonPlannedActivityComment, PlannedClientActivityComment>(jsonComment, null);
                    // The comment's link is read from the mapped activity's ObjectId, so this step
                    // must come after the activity mapping above.
                    comment.PlannedClientActivityId = activity.ObjectId;
                    comments.Add(comment);
                }
                activity.SetPlannedClientActivityComments(comments);

                response.PlannedActivities.Add(activity);
            }

            return response;
        }
    }
}
