/*
 * Returns the notes stored for one activity as the response's Comments, handing the model's result
 * through unchanged. ActivityId defaults to empty and is not validated here, so an unset id goes
 * straight to the model lookup.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class GetActivityCommentsRequest : AbstractLoggedInRequest<GetActivityCommentsResponse, ITimeAndAttendanceSupportedCore>
    {
        public string ActivityId { get; set; } = string.Empty;

        protected override async Task<GetActivityCommentsResponse> ProcessRequest()
        {
            var comments = await Core.TimeAndAttendance.Model.GetActivityNotesByActivityId(ActivityId);

            return new GetActivityCommentsResponse
            {
                Comments = comments
            };
        }
    }
}
