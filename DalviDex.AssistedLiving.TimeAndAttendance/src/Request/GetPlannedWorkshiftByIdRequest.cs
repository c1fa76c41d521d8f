using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    /// <summary>
    /// Returns the single planned workshift with PlannedWorkshiftId, but only when it belongs to the
    /// signed-in worker; otherwise the response holds an empty collection.
    /// </summary>
    public class GetPlannedWorkshiftByIdRequest : AbstractPlannedWorkshiftsRequest
    {
        public string PlannedWorkshiftId { get; set; } = string.Empty;

        protected override async Task<GetPlannedWorkshiftsResponse> ProcessRequest()
        {
            var plannedWorkshift = await Core.TimeAndAttendance.Model.GetPlannedWorkshiftsById(PlannedWorkshiftId);
            if (plannedWorkshift is not null && plannedWorkshift.ResourceId == Core.TimeAndAttendance.Authorization.CurrentUserId)
                return new GetPlannedWorkshiftsResponse()
                {
                    PlannedWorkshifts = new PlannedWorkshiftCollection { plannedWorkshift },
                };
            else return new GetPlannedWorkshiftsResponse()
            {
                PlannedWorkshifts = new PlannedWorkshiftCollection { }
            };
        }
    }
}
