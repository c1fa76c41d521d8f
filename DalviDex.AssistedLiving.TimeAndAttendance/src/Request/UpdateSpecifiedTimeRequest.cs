/*
 * Request that loads a performed specified time by id and overwrites whichever of its hours,
 * minutes and seconds were supplied. It then stores the record and returns it in the response.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using SharedCore.Request;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class UpdateSpecifiedTimeRequest : AbstractWorkshiftStartedRequest<UpdateSpecifiedTimeResponse, ITimeAndAttendanceSupportedCore>
    {
        #region Properties

        public string SpecifiedTimeId { get; set; } = string.Empty;
        public int? Hours { get; set; }
        public int? Minutes { get; set; }
        public int? Seconds { get; set; }

        #endregion

        protected override async Task<UpdateSpecifiedTimeResponse> ProcessRequest()
        {
            var specifiedTime = await Core.TimeAndAttendance.Model.GetPerformedSpecifiedTimeById(SpecifiedTimeId);
            // An unknown id throws MissingSpecifiedTimeCategory before any duration field is
            // changed.
            if (specifiedTime == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingSpecifiedTimeCategory);
            }
            // A null component leaves the stored part unchanged, so Hours = 2 with Minutes and
            // Seconds null changes only DurationHours.
            if (Hours != null)
            {
                if (Hours.HasValue)
                {
                    specifiedTime.DurationHours = Hours.Value;
                }
            }
            if (Minutes != null)
            {
                if (Minutes.HasValue)
                {
                    specifiedTime.DurationMinutes = Minutes.Value;
                }
            }
            if (Seconds != null)
            {
                if (Seconds.HasValue)
                {
                    specifiedTime.DurationSeconds = Seconds.Value;
                }
            }
            // The record is stored even when no component was supplied.
            await Core.TimeAndAttendance.Model.StorePerformedSpecifiedTime(specifiedTime);

            return new UpdateSpecifiedTimeResponse(specifiedTime);
        }
    }
}
