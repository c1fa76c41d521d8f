/*
 * Loads the activity note types from the model and returns them in the response's CommentTypes
 * property. The request takes no input, so its result depends only on what the model holds.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class GetActivityNoteTypesRequest : AbstractLoggedInRequest<GetActivityNoteTypesResponse, ITimeAndAttendanceSupportedCore>
    {
        protected override async Task<GetActivityNoteTypesResponse> ProcessRequest()
        {
            var noteTypes = await Core.TimeAndAttendance.Model.GetActivityNoteTypes();

            return new GetActivityNoteTypesResponse
            {
                CommentTypes = noteTypes
            };
        }
    }
}
