using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="StartWorkshiftRequest"/>
    /// </summary>
    public class StartWorkshiftResponse : AbstractResponse
    {
        /// <summary>
        /// The Workshift State after start workshift
        /// </summary>
        public WorkshiftState NewWorkshiftState { get; set; }
    }
}
