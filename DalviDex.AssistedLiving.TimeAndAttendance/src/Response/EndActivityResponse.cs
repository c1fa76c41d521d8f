using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="EndActivityRequest"/>
    /// </summary>
    public class EndActivityResponse : AbstractResponse
    {
        /// <summary>
        /// Result from the LockControlRequest carried out when EndActivityRequest was requested
        /// </summary>
        public LockControlResponse LockControlResponse { get; internal set; }
    }
}
