/*
 * Looks up a performed client activity by ClientActivityId, sets its IsDoubleManned flag to the
 * request's value, and stores it again, returning an empty response. An unknown id throws
 * MissingClientActivity before anything is changed or stored.
 */
using System;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using System.Threading.Tasks;


namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class SetDoubleMannedRequest : AbstractWorkshiftStartedRequest<SetDoubleMannedResponse, ITimeAndAttendanceSupportedCore>
    {
        #region Properties
        public string ClientActivityId { get; set; } = string.Empty;

        public bool IsDoubleManned { get; set; }
        #endregion

        protected override async Task<SetDoubleMannedResponse> ProcessRequest()
        {
            var clientActivity = await Core.TimeAndAttendance.Model.GetPerformedClientActivityById(ClientActivityId);
            if (clientActivity == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingClientActivity);
            }
            // The flag is changed on the fetched object and written back by the store call below.
            clientActivity.IsDoubleManned = IsDoubleManned;

            await Core.TimeAndAttendance.Model.StorePerformedClientActivity(clientActivity);

            return new SetDoubleMannedResponse();
        }

    }
}
