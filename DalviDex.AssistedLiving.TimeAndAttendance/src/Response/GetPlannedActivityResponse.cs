using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="GetActivityRequest"/>
    /// </summary>
    public class GetPlannedActivityResponse : AbstractResponse
    {
        /// <summary>
        /// The collection of planned activity for the request planned workshift
        /// </summary>
        public PlannedClientActivityCollection PlannedActivities { get; set; } = new PlannedClientActivityCollection();
    }
}
