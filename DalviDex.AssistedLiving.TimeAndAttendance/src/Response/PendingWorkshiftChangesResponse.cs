using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="PendingWorkshiftChangesRequest"/>
    /// </summary>
    public class PendingWorkshiftChangesResponse : AbstractResponse
    {
        /// <summary>
        /// Indicates if the workshift pending updated
        /// </summary>
        public bool WorkshiftsUpdated { get; set; } = false;
        /// <summary>
        /// Indicates if the workshift pending missing when request
        /// </summary>
        public bool WorkshiftsMissing { get; set; } = false;
        /// <summary>
        /// Indicates if the workshift pending failed to get on server
        /// </summary>
        public bool WorkshiftsFailed { get; set; } = false;
    }
}
