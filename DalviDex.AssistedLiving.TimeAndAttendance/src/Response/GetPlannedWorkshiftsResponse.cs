using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="GetPlannedWorkshiftsRequest"/>
    /// </summary>
    public class GetPlannedWorkshiftsResponse : AbstractResponse
    {
        /// <summary>
        /// The collection of plannedWorkshifts
        /// </summary>
        public PlannedWorkshiftCollection PlannedWorkshifts { get; set; } = new PlannedWorkshiftCollection();
    }
}
