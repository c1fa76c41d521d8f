using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="SetSpecifiedTimeRequest"/>
    /// </summary>
    public class SetSpecifiedTimeResponse : AbstractResponse
    {
        /// <summary>
        /// Read-only. The specified time that has been created.
        /// </summary>
        public PerformedSpecifiedTime CreatedSpecifiedTime { get; }

        /// <summary>
        /// Constructor for SetSpecifiedTimeResponse
        /// </summary>
        /// <param name="createdSpecifiedTime">The specified time that has been created</param>
        public SetSpecifiedTimeResponse(PerformedSpecifiedTime createdSpecifiedTime)
        {
            // The value is assigned once here; the property has no setter.
            CreatedSpecifiedTime = createdSpecifiedTime;
        }
    }
}
