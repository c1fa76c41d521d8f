/*
 * Looks up a specified-time category by SpecifiedTimeCategoryId and builds a performed specified
 * time from it. The record gets a new object id and is linked to ClientActivityId, then it is
 * stored and returned in the response. An unknown category throws MissingSpecifiedTimeCategory
 * before anything is created or stored.
 */
using System;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using System.Threading.Tasks;


namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class SetSpecifiedTimeRequest : AbstractWorkshiftStartedRequest<SetSpecifiedTimeResponse, ITimeAndAttendanceSupportedCore>
    {
        #region Properties
        public string SpecifiedTimeCategoryId { get; set; } = string.Empty;
        public string ClientActivityId { get; set; } = string.Empty;
        #endregion

        protected override async Task<SetSpecifiedTimeResponse> ProcessRequest()
        {
            var specifiedTimeCategory = await Core.TimeAndAttendance.Model.GetSpecifiedTimeCategoryById(SpecifiedTimeCategoryId);
            if (specifiedTimeCategory == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingSpecifiedTimeCategory);
            }

            var specifiedTime = new PerformedSpecifiedTime(specifiedTimeCategory);
            // Format "N" gives 32 hex digits with no hyphens, so each call has a distinct id.
            specifiedTime.ObjectId = Guid.NewGuid().ToString("N");
            // The activity id is copied as given, since this method does not check that the
            // activity exists.
            specifiedTime.PerformedClientActivityId = ClientActivityId;
            await Core.TimeAndAttendance.Model.StorePerformedSpecifiedTime(specifiedTime);

            return new SetSpecifiedTimeResponse(specifiedTime);
        }
    }
}
