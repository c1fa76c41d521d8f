using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="StartActivityRequest"/>
    /// </summary>
    public class StartActivityResponse : AbstractResponse
    {
        /// <summary>
        /// The Activity State after start the activity
        /// </summary>
        public ActivityState NewActivityState { get; internal set; }

        /// <summary>
        /// Result from the LockControlRequest carried out when StartActivityRequest was requested
        /// </summary>
        public LockControlResponse LockControlResponse { get; internal set; }
    }
}
