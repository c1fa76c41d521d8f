/*
 * Fetches one workshift by its id and returns it in a single-item collection only if its resource
 * id equals the current user's id; otherwise the collection is empty.
 */
using SharedCore.Logging;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class GetWorkshiftRequest : AbstractWorkshiftsRequest
    {
        public string WorkshiftId { get; set; } = string.Empty;

        protected override async Task<GetWorkshiftsResponse> ProcessRequest()
        {
            var workshift = await Core.TimeAndAttendance.Model.GetWorkshiftById(WorkshiftId);
            // A workshift that is not found and one that belongs to someone else both yield the
            // same empty collection.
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
