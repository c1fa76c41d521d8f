using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="GetWorkshiftsRequest"/>
    /// </summary>
    public class GetWorkshiftsResponse : AbstractResponse
    {
        /// <summary>
        /// The collection of workshifts
        /// </summary>
        public WorkshiftCollection Workshifts { get; set; } = new WorkshiftCollection();
    }
}
