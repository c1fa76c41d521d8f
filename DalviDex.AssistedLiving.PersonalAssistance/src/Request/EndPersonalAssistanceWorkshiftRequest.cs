/*
 * Ends a personal-assistance workshift by splitting the client's active activity around the
 * recorded breaks before the shift is closed. ProcessRequest checks that a workshift and a client
 * activity are active, fetches the client's ordered services, validates the breaks with
 * VerifyBreakTimes, and records analytics events on whether comments and breaks exist. The active
 * activity then ends at the first break's start. Each break's end opens a new performed activity
 * that runs to the next break's start or, for the last break, to the workshift end. Only then does
 * it end the active activity and hand control to the base class to end the shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;

using SharedCore.Model;
using SharedCore;
using SharedCore.Request;
using SharedCore.Settings;
using SharedCore.Time;

using SharedResources.Resources;

using DalviDex.AssistedLiving.Model;

using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Exceptions;

using DalviDex.AssistedLiving.TimeAndAttendance;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

using DalviDex.AssistedLiving.PersonalAssistance;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Request
{
    public class EndPersonalAssistanceWorkshiftRequest : AbstractEndWorkshiftRequest<IPersonalAssistanceSupportedCore>
    {
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// When the client has a night-watch service, this makes that service the one attached to
        /// the activities created between breaks, instead of the general assistance service.
        /// </summary>
        public bool IsNightwatch { get; set; }
        /// <summary>
        /// Enumerated in stored order: each break's start closes one segment and its end opens the
        /// next, so the segments follow this order.
        /// </summary>
        public BreakCollection Breaks { get; set; } = new BreakCollection();
        /// <summary>
        /// Converted to UTC when used; it ends the last segment, or the active activity when there
        /// are no breaks.
        /// </summary>
        public DateTime WorkShiftEndTime { get; set; }

        protected override async Task<EndWorkshiftResponse> ProcessRequest()
        {
            // Both checks run before any remote call, so a missing workshift or activity fails
            // without side effects.
            if (Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftNotStarted);
            }
            if (Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.NoClientActivityStarted);
            }
            // The night-watch and assistance services are looked up once and reused for every
            // segment; Find returns null when one is absent, and then no service is assigned from
            // it.
            var servicesRequest = new GetOrderedServicesByClientIdRequest
            {
                ClientId = ClientId
            };
            servicesRequest.SetExecutingCore(Core);
            servicesRequest.Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken);
            GetServicesResponse services = await servicesRequest.Process();

            var nightwatchService = services.Services.Find(s => s.Usage == ServiceUsage.AssistanceNightWatch);
            var assistanceService = services.Services.Find(s => s.Usage == ServiceUsage.AssistanceService);

            // Runs before any activity is stored or break removed, so an invalid break aborts the
            // request with nothing changed.
            VerifyBreakTimes();

            GetActivityCommentsRequest getActivityComments = new GetActivityCommentsRequest
            {
                ActivityId = Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.ObjectId
            };
            // Uses this request's own Token, while the other calls read the core token setting.
            getActivityComments.Token = Token;
            getActivityComments.SetExecutingCore(Core);
            GetActivityCommentsResponse activityCommentResponse = await getActivityComments.Process();
            Core.Analytics.TrackEvent("PersonalAssistance contains activity comments", new Dictionary<string, string>
            {
                { "Has comments", activityCommentResponse.Comments.Any().ToString() }
            });
            Core.Analytics.TrackEvent("PersonalAssistance contains breaks", new Dictionary<string, string>
            {
                { "Has breaks", Breaks.Any().ToString() }
            });

            // Ends the currently active activity; its EndTime depends on whether breaks exist.
            EndClientActivityRequest endFinalRequest = new EndClientActivityRequest();
            endFinalRequest.SetExecutingCore(Core);
            endFinalRequest.Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken);
            endFinalRequest.ClientActivityId = Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.ObjectId;
            endFinalRequest.RecieptType = RenritoObjectType.None;
            if (Breaks.Any())
            {
                // Holds the segment opened by the previous break and is null on the first pass, so
                // nothing is ended yet. Example: breaks 10:00–10:30 and 12:00–12:15 with shift end
                // 16:00 end the active activity at 10:00 and give segments 10:30–12:00 and
                // 12:15–16:00.
                PerformedClientActivity activity = null;
                foreach (var workbreak in Breaks)
                {
                    if (activity != null)
                    {
                        activity.EndTime = workbreak.StartTime;
                        activity.EndActivityReceiptType = RenritoObjectType.None;
                        activity.CurrentState = ActivityState.Ended;
                        await Core.TimeAndAttendance.Model.StorePerformedClientActivity(activity);
                    }

                    activity = new PerformedClientActivity();
                    // A fresh id lets a service be attached to the segment before the segment
                    // itself is stored.
                    activity.ObjectId = Guid.NewGuid().ToString("N");
                    activity.StartTime = workbreak.EndTime;
                    activity.Status = ActivityStatus.Normal;
                    activity.ClientId = ClientId;
                    activity.StartActivityReceiptType = RenritoObjectType.None;
                    activity.IsPrePlanned = false;
                    activity.ResourceId = Core.PersonalAssistanceManager.Authorization.CurrentUserId;
                    activity.WorkshiftId = Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.ObjectId;
                    activity.OrganizationId = Core.PersonalAssistanceManager.Authorization.CurrentOrganizationId;
                    // If IsNightwatch is set but the client has no night-watch service, this falls
                    // through to the assistance service.
                    if (IsNightwatch && nightwatchService != null)
                    {
                        SetProvidedServiceRequest nightwatchServiceRequest = new SetProvidedServiceRequest();
                        nightwatchServiceRequest.SetExecutingCore(Core);
                        nightwatchServiceRequest.Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken);
                        nightwatchServiceRequest.ServiceId = nightwatchService.ObjectId;
                        nightwatchServiceRequest.ClientActivityId = activity.ObjectId;
                        await nightwatchServiceRequest.Process();
                    }
                    else if (assistanceService != null)
                    {
                        SetProvidedServiceRequest assistanceServiceRequest = new SetProvidedServiceRequest();
                        assistanceServiceRequest.SetExecutingCore(Core);
                        assistanceServiceRequest.Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken);
                        assistanceServiceRequest.ServiceId = assistanceService.ObjectId;
                        assistanceServiceRequest.ClientActivityId = activity.ObjectId;
                        await assistanceServiceRequest.Process();
                    }
                    // Each break is removed from the model once the segment after it has been
                    // opened.
                    await Core.PersonalAssistanceManager.Model.RemoveBreakById(workbreak.ObjectId);
                }
                // Breaks is non-empty here, so the loop ran at least once and activity is set.
                activity.EndTime = WorkShiftEndTime.ToUniversalTime();
                activity.EndActivityReceiptType = RenritoObjectType.None;
                activity.CurrentState = ActivityState.Ended;
                await Core.TimeAndAttendance.Model.StorePerformedClientActivity(activity);
                // The original activity ends at the start of the first enumerated break, and this
                // time is used without UTC conversion.
                endFinalRequest.EndTime = Breaks.First().StartTime;
            }
            else
            {
                endFinalRequest.EndTime = WorkShiftEndTime.ToUniversalTime();
            }

            // The active activity must be ended before the base class ends the workshift.
            await endFinalRequest.Process();
            return await base.ProcessRequest();
        }

        /// <summary>
        /// Throws on the first break that is empty or reversed (start at or after end), or that has
        /// either time later than the current local time. For example, at 13:00 the break
        /// 12:00–12:30 passes and 12:30–13:15 fails.
        /// </summary>
        void VerifyBreakTimes()
        {
            foreach (PersonalAssistance.Model.Break workbreak in Breaks)
            {
                if (workbreak.StartTime >= workbreak.EndTime)
                {
                    throw new AssistedLivingException(AssistedLivingErrorCode.EditBreakFailed, SharedResource.TextRuleBreakEndBeforeBreakStart);
                }
                else if (workbreak.StartTime > TimeManager.GetTimeLocal() || workbreak.EndTime > TimeManager.GetTimeLocal())
                {
                    throw new AssistedLivingException(AssistedLivingErrorCode.EditBreakFailed, SharedResource.TextRuleBreakOccureAfterNow);
                }
            }
        }
    }
}
