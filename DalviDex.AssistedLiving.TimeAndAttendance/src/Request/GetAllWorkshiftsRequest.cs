/*
 * Fetches the workshifts the model holds for the signed-in user's id and returns them in a
 * response without further filtering.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class GetAllWorkshiftsRequest : AbstractWorkshiftsRequest
    {
        protected override async Task<GetWorkshiftsResponse> ProcessRequest()
        {
            // The null-forgiving operator assumes a user is signed in, and nothing here checks
            // that.
            var workshifts = await Core.TimeAndAttendance.Model.GetWorkshiftsByResourceId(Core.AssistedLivingManager.Authorization.CurrentUserId!);

            return new()
            {
                Workshifts = workshifts
            };
        }
    }
}
