/*
 * Fills a caller-supplied timesheet with its assistance times from the server, and requires a live
 * connection first. A timesheet without an object id is looked up by current user, client, year
 * and month. One with an id is fetched directly, and its times, status and resource id are copied
 * onto the same instance, which the response then carries.
 */
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Response.Timesheets;
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Request;
using SharedCore.Server;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.PersonalAssistance.Request
{
    public class LoadTimesheetAssistanceTimesRequest : AssistedLiving.Request.AbstractLoggedInRequest<LoadTimesheetAssistanceTimesResponse, IPersonalAssistanceSupportedCore>
    {
        private readonly Timesheet timesheetToLoad;

        public LoadTimesheetAssistanceTimesRequest(Timesheet timesheetToLoad)
        {
            this.timesheetToLoad = timesheetToLoad;
        }

        protected override async Task<LoadTimesheetAssistanceTimesResponse> ProcessRequest()
        {
            // The status check is called with true; any state other than Connected aborts with
            // NoInternetConnection.
            var cs = await Core.ConnectionStatus.GetConnectionStatus<Server.ServerConnection>(true);
            if(cs != ServerConnectionState.Connected)
                throw new SharedCoreException(SharedCoreErrorCode.NoInternetConnection);

            if (string.IsNullOrWhiteSpace(timesheetToLoad.ObjectId))
            {
                timesheetToLoad.AssistanceTimes = await 
                    Core.PersonalAssistanceManager.Server.GetAssistanceTimesheetsItems
                    (Core.AssistedLivingManager.Authorization.CurrentUserId, timesheetToLoad.ClientId, timesheetToLoad.Year, timesheetToLoad.Month);
            }
            else
            {
                var timesheet = await Core.PersonalAssistanceManager.Server.GetTimesheet(timesheetToLoad.ObjectId);

                // A timesheet the server does not return is reported as a connection error as
                // well, not as a not-found error.
                if (timesheet == null)
                    throw new SharedCoreException(SharedCoreErrorCode.NoInternetConnection);

                timesheetToLoad.AssistanceTimes = timesheet.AssistanceTimes;
                timesheetToLoad.Status = timesheet.Status;
                timesheetToLoad.ResourceId = timesheet.ResourceId;
            }

            return new LoadTimesheetAssistanceTimesResponse(timesheetToLoad);
        }
    }
}
