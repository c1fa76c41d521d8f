using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="GetActivityNoteTypesRequest"/>
    /// </summary>
    public class GetActivityNoteTypesResponse : AbstractResponse
    {
        /// <summary>
        /// Collection of towCommentTypes
        /// </summary>
        public ActivityNoteTypeCollection CommentTypes { get; set; } = new ActivityNoteTypeCollection();
    }
}
