/*
 * Creates a new provided-service record from the service found by ServiceId, links it to
 * ClientActivityId, stores it and returns it in the response. The status is Accepted, or Extra
 * when IsExtraService is true. Quantifiable services start with a quantity of 1, and
 * estimated-time services start with an estimated time of 0. An unknown service id throws
 * MissingService, and then nothing is stored.
 */
using System;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using System.Threading.Tasks;


namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class SetProvidedServiceRequest : AbstractWorkshiftStartedRequest<SetProvidedServiceResponse, ITimeAndAttendanceSupportedCore>
    {
        #region Properties
        public string ServiceId { get; set; } = string.Empty;
        public string ClientActivityId { get; set; } = string.Empty;
        public bool IsExtraService { get; set; }
        #endregion

        protected override async Task<SetProvidedServiceResponse> ProcessRequest()
        {
            var service = await Core.TimeAndAttendance.Model.GetServiceById(ServiceId);
            if (service == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingService);
            }

            var providedService = new ProvidedService(service);
            // Format "N" gives 32 hex digits with no hyphens, and each call gets a new value.
            providedService.ObjectId = Guid.NewGuid().ToString("N");
            // The activity id is copied as given, since this method does not look up the activity.
            providedService.ClientActivityId = ClientActivityId;
            providedService.Status = ServiceStatus.Accepted;
            if (IsExtraService)
            {
                providedService.Status = ServiceStatus.Extra;
            }

            // Other service types keep the values the constructor gave them.
            if (providedService.Type == ServiceType.Quantifiable)
            {
                providedService.Quantity = 1;
            }
            else if (providedService.Type == ServiceType.IncludeEstimatedTime)
            {
                providedService.EstimatedTime = 0;
            }
            await Core.TimeAndAttendance.Model.StoreProvidedService(providedService);

            return new SetProvidedServiceResponse(providedService);
        }
    }
}
