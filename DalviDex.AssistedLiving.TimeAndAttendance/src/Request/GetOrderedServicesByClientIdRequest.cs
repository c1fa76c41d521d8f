using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    /// <summary>
    /// Returns the services ordered for the client, as stored by the last planned workshift sync.
    /// </summary>
    public class GetOrderedServicesByClientIdRequest : AbstractGetServicesRequest
    {
        public string ClientId { get; set; } = string.Empty;

        protected override async Task<GetServicesResponse> ProcessRequest()
        {
            var services = await Core.TimeAndAttendance.Model.GetOrderedServicesForClient(ClientId);

            return new GetServicesResponse()
            {
                Services = services
            };
        }
    }
}
