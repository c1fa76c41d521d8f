using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="GetActivityCommentsRequest"/>
    /// </summary>
    public class GetActivityCommentsResponse : AbstractResponse
    {
        /// <summary>
        /// The collection of activityComments for the request activity
        /// </summary>
        public ActivityNoteCollection Comments { get; set; } = new ActivityNoteCollection();
    }
}
