/*
 * Returns the planned workshifts for the currently authorized user. The authorization's
 * CurrentUserId is used as the resource id, and the model's list is passed into the response
 * unchanged, with no caller-supplied filter.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class GetAllPlannedWorkshiftsRequest : AbstractPlannedWorkshiftsRequest
    {
        protected override async Task<GetPlannedWorkshiftsResponse> ProcessRequest()
        {
            var plannedWorkshifts = await Core.TimeAndAttendance.Model.GetPlannedWorkshiftsByResourceId(Core.TimeAndAttendance.Authorization.CurrentUserId);

            return new GetPlannedWorkshiftsResponse()
            {
                PlannedWorkshifts = plannedWorkshifts
            };
        }
    }
}
