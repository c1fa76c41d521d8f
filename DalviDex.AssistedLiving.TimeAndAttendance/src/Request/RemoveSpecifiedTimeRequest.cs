/*
 * Deletes one performed specified time by its ID through the model and returns an empty response
 * after the removal completes.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Request;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class RemoveSpecifiedTimeRequest : AbstractWorkshiftStartedRequest<RemoveSpecifiedTimeResponse, ITimeAndAttendanceSupportedCore>
    {
        public string SpecifiedTimeId { get; set; } = string.Empty;

        protected override async Task<RemoveSpecifiedTimeResponse> ProcessRequest()
        {
            // SpecifiedTimeId defaults to an empty string and is passed on unchecked by this
            // request.
            await Core.TimeAndAttendance.Model.RemovePerformedSpecifiedTimeById(SpecifiedTimeId);
            return new RemoveSpecifiedTimeResponse();
        }
    }
}
