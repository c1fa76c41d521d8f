using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="GetServicesRequest"/>
    /// </summary>
    public class GetServicesResponse : AbstractResponse
    {
        /// <summary>
        /// The collection of services
        /// </summary>
        public ServiceCollection Services { get; internal set; } = new ServiceCollection();
    }
}
