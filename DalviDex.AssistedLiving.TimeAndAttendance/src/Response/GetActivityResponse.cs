using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="AbstractActivityRequest"/> and its subclasses
    /// </summary>
    public class GetActivityResponse : AbstractResponse
    {
        /// <summary>
        /// The collection of activity for the request workshift
        /// </summary>
        public PerformedClientActivityCollection Activities { get; set; } = new PerformedClientActivityCollection();
    }
}
