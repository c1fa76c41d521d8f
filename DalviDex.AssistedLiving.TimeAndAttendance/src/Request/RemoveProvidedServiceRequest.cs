/*
 * Deletes one provided service, identified by ProvidedServiceId together with ClientActivityId, by
 * handing both IDs to the model and returning an empty response once the removal has completed.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Request;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class RemoveProvidedServiceRequest : AbstractWorkshiftStartedRequest<RemoveProvidedServiceResponse, ITimeAndAttendanceSupportedCore>
    {
        public string ProvidedServiceId { get; set; } = string.Empty;
        public string ClientActivityId { get; set; } = string.Empty;


        protected override async Task<RemoveProvidedServiceResponse> ProcessRequest()
        {
            // Both IDs default to empty strings and are passed on unchanged; this request does no
            // checking of its own.
            await Core.TimeAndAttendance.Model.RemoveProvidedServiceByObjectId(ProvidedServiceId, ClientActivityId);
            return new RemoveProvidedServiceResponse();
        }
    }
}
