/*
 * Fetches the workshift tied to a planned workshift id and returns it only when its resource id
 * equals the current user's id; otherwise the response holds an empty collection.
 */
using SharedCore.Logging;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class GetWorkshiftByPlannedWorkshiftIdRequest : AbstractWorkshiftsRequest
    {
        public string PlannedWorkshiftId { get; set; } = string.Empty;

        protected override async Task<GetWorkshiftsResponse> ProcessRequest()
        {
            var workshift = await Core.TimeAndAttendance.Model.GetWorkshiftByPlannedWorkshiftId(PlannedWorkshiftId);
            // A missing workshift and one owned by another user give the same empty response, so
            // callers cannot tell the two apart.
            if (workshift is not null && workshift.ResourceId == Core.TimeAndAttendance.Authorization.CurrentUserId)
                return new()
                {
                    Workshifts = new WorkshiftCollection { workshift },
                };
            else return new()
            {
                Workshifts = new WorkshiftCollection { }
            };

        }
    }
}
