using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="UpdateSpecifiedTimeRequest"/>
    /// </summary>
    public class UpdateSpecifiedTimeResponse : AbstractResponse
    {
        /// <summary>
        /// Read-only. The specified time that has been updated
        /// </summary>
        public PerformedSpecifiedTime UpdatedSpecifiedTime { get; }

        /// <summary>
        /// Constructor for UpdateSpecifiedTimeResponse
        /// </summary>
        /// <param name="updatedSpecifiedTime">The specified time that has been updated</param>
        public UpdateSpecifiedTimeResponse(PerformedSpecifiedTime updatedSpecifiedTime)
        {
            // The value is assigned once here; the property has no setter.
            UpdatedSpecifiedTime = updatedSpecifiedTime;
        }
    }
}
