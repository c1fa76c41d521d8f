using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="UpdateProvidedServiceRequest"/>
    /// </summary>
    public class UpdateProvidedServiceResponse : AbstractResponse
    {
        /// <summary>
        /// Read-only. The provided service that has been updated
        /// </summary>
        public ProvidedService UpdatedProvidedService { get; }

        /// <summary>
        /// Constructor for UpdateProvidedServiceResponse
        /// </summary>
        /// <param name="updatedProvidedService">The provided service that has been updated</param>
        public UpdateProvidedServiceResponse(ProvidedService updatedProvidedService)
        {
            // The value is assigned once here; the property has no setter.
            UpdatedProvidedService = updatedProvidedService;
        }
    }
}
