using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="SetProvidedServiceRequest"/>
    /// </summary>
    public class SetProvidedServiceResponse : AbstractResponse
    {
        /// <summary>
        /// Read-only. The provided service that has been created.
        /// </summary>
        public ProvidedService CreatedProvidedService { get; }

        /// <summary>
        /// Constructor for SetProvidedServiceResponse
        /// </summary>
        /// <param name="createdProvidedService">The provided service that has been created</param>
        public SetProvidedServiceResponse(ProvidedService createdProvidedService)
        {
            // The value is assigned once here; the property has no setter.
            CreatedProvidedService = createdProvidedService;
        }
    }
}
