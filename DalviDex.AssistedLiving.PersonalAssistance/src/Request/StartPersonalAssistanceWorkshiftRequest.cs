/*
 * Starts a workshift for a client and ties it to that client's personal assistance service. It
 * first fetches the client's ordered services and fails if none has assistance usage. It then
 * starts the shift through the base request, starts a client activity and waits up to five seconds
 * for the workspace to report the activity. Finally it records the assistance service as provided
 * on that activity. The wait uses an AutoResetEvent that the workspace's started event sets.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
namespace DalviDex.AssistedLiving.PersonalAssistance.Request
{
    public class StartPersonalAssistanceWorkshiftRequest : StartWorkshiftRequest
    {
        /// <summary>
        /// Set by the workspace event handler; it starts unset, so WaitOne blocks until the
        /// activity starts or the timeout passes.
        /// </summary>
        private readonly AutoResetEvent waitForClientActivityToStart = new AutoResetEvent(false);

        #region Request parameters

        public string ClientId { get; set; } = string.Empty;

        #endregion

        #region Execution

        protected override async Task<StartWorkshiftResponse> ProcessRequest()
        {
            var getOrderedServicesRequest = new GetOrderedServicesByClientIdRequest()
            {
                Token = Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.CoreToken),
                ClientId = ClientId
            };

            getOrderedServicesRequest.SetExecutingCore(Core);
            var getServicesResponse = await getOrderedServicesRequest.Process();

            // Find returns null when the client has no service with PersonalAssistance usage; the
            // request then fails before any shift or activity is started.
            Service personalCareService = getServicesResponse.Services.Find(s => s.Usage == ServiceUsage.AssistanceService);
            if (personalCareService == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingService);
            }

            // Subscribing before the shift and the activity start means a start event raised
            // during either is not missed.
            Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivityStarted += CurrentWorkspace_ActiveClientActivityStarted;

            var startedWorkshift = await base.ProcessRequest();
            
            var startClientActivityRequest = new StartClientActivityRequest
            {
                ClientId = ClientId,
                RecieptType = RenritoObjectType.None,
                Token = Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.CoreToken)
            };

            startClientActivityRequest.SetExecutingCore(Core);
            await startClientActivityRequest.Process();

            // Blocks the thread rather than awaiting; the result is ignored and the null check
            // below decides. An event that fired earlier leaves the signal set, so the wait
            // returns at once.
            waitForClientActivityToStart.WaitOne(TimeSpan.FromSeconds(5));
            Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivityStarted -= CurrentWorkspace_ActiveClientActivityStarted;

            // The activity may still be null here if the event never came within the wait, and the
            // provided service below needs its id.
            if (Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.NoClientActivityStarted);
            }

            var setProvidedServiceRequest = new SetProvidedServiceRequest
            {
                Token = Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.CoreToken),
                ServiceId = personalCareService.ObjectId,
                ClientActivityId = Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.ObjectId 
            };

            setProvidedServiceRequest.SetExecutingCore(Core);
            await setProvidedServiceRequest.Process();

            // Only the new workshift state from the base response is passed back.
            return new StartWorkshiftResponse()
            {
                NewWorkshiftState = startedWorkshift.NewWorkshiftState
            };
        }

        private void CurrentWorkspace_ActiveClientActivityStarted(object? sender, PerformedClientActivity e)
        {
            waitForClientActivityToStart.Set();
        }

        #endregion

    }
}
