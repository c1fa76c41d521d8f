using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="EndWorkshiftRequest"/>
    /// </summary>
    public class EndWorkshiftResponse : AbstractResponse
    {
        /// <summary>
        /// The Workshift State after end workshift
        /// </summary>
        public WorkshiftState NewWorkshiftState { get; internal set; }

        /// <summary>
        /// If validation errors, it explains the errors
        /// </summary>
        public string Message { get; internal set; } = string.Empty;
    }
}
