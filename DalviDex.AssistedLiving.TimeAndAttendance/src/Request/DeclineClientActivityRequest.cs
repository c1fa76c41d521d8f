/*
 * Declines one performed client activity: it loads the activity by id, marks each provided service
 * returned for it as declined and stores them, and, for a pre-planned activity, records the
 * planned duration as a specified time in the workspace's declined-services category. The
 * specified time is written through two nested requests that reuse this request's core and the
 * core token from settings: SetSpecifiedTimeRequest creates it and UpdateSpecifiedTimeRequest then
 * sets its length. Finally the activity is collapsed to zero length, marked declined and stored,
 * and an analytics event is sent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Analytics;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    /// <summary>
    /// Represents a request to execute the decline a client activity request to TimeAndAttendance.
    /// It will decline the given ClientActivity and also decline all active ProvidedServices related to it.
    /// This will also create a SpecifiedTime on the decline time if the given activity is pre planned, so that the time
    /// is not lost from the total time sum.
    /// </summary>
    public class DeclineClientActivityRequest : AbstractWorkshiftStartedRequest<DeclineActivityResponse, ITimeAndAttendanceSupportedCore>
    {
        /// <summary>
        /// The id of the client activity to decline.
        /// </summary>
        public string ClientActivityId {
            get;
            set;
        } = string.Empty;

        protected override async Task<DeclineActivityResponse> ProcessRequest()
        {
            PerformedClientActivity? clientActivity = await Core.TimeAndAttendance.Model.GetPerformedClientActivityById(ClientActivityId);

            // An id that finds no activity stops the request here, before anything has been
            // changed.
            if (clientActivity == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingClientActivity);
            }

            ProvidedServiceCollection providedServices = await clientActivity.GetProvidedServices(Core.TimeAndAttendance.Model, false);

            // Each service is stored on its own, so if a store fails partway, the earlier services
            // stay declined while the activity itself is not yet declined.
            foreach (ProvidedService providedService in providedServices)
            {
                providedService.Status = ServiceStatus.Declined;
                await Core.TimeAndAttendance.Model.StoreProvidedService(providedService);
            }

            // We also declare/create related SpecifiedTimes if the activity is pre planned:
            if (clientActivity.IsPrePlanned)
            {
                SpecifiedTimeCategory? declinedProviededServicesTimeCategory = Core.TimeAndAttendance.CurrentWorkspace.AllSpecifiedTimesCategories
                    .Find(time => time.SpecifiedTimeType == SpecifiedTimeType.TotalTimeForDeclinedProvidedServices);

                // Without this category the request fails after the services above have already
                // been stored as declined.
                if (declinedProviededServicesTimeCategory == null)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingSpecifiedTimeCategory);
                }

                // The nested request gets this request's core and the core token so it runs in the
                // same context, and its response supplies the id of the created specified time
                // used below.
                SetSpecifiedTimeRequest setSpecifiedTimeRequest = new SetSpecifiedTimeRequest();
                setSpecifiedTimeRequest.SetExecutingCore(Core);
                setSpecifiedTimeRequest.Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken);

                setSpecifiedTimeRequest.ClientActivityId = clientActivity.ObjectId;
                setSpecifiedTimeRequest.SpecifiedTimeCategoryId = declinedProviededServicesTimeCategory.ObjectId;

                var createSpecifiedTimeResponse = await setSpecifiedTimeRequest.Process();

                PlannedClientActivity? plannedClientActivity = await clientActivity.GetPlannedActivity(Core.TimeAndAttendance.Model, false);

                // This check runs after the specified time was created, so a missing planned
                // activity leaves that record in place with no duration set.
                if (plannedClientActivity == null)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingPlannedClientActivity);
                }

                // The result is nullable: if either planned time is missing it is null, and the
                // stored duration becomes 0. For 09:00 to 09:45 it gives 45 minutes or 2700
                // seconds, and the int cast drops fractions, so 45.5 minutes becomes 45.
                var duration = plannedClientActivity.EndTime - plannedClientActivity.StartTime;

                UpdateSpecifiedTimeRequest updateSpecifiedTimeRequest = new UpdateSpecifiedTimeRequest();
                updateSpecifiedTimeRequest.SetExecutingCore(Core);
                updateSpecifiedTimeRequest.Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken);

                updateSpecifiedTimeRequest.SpecifiedTimeId = createSpecifiedTimeResponse.CreatedSpecifiedTime.ObjectId;

                // For any precision other than minute or second, neither field is set, yet the
                // update is still processed.
                if (declinedProviededServicesTimeCategory.DurationPrecision == DurationPrecision.Minute)
                {
                    updateSpecifiedTimeRequest.Minutes = (int?)(duration?.TotalMinutes ?? 0);
                }
                else if (declinedProviededServicesTimeCategory.DurationPrecision == DurationPrecision.Second)
                {
                    updateSpecifiedTimeRequest.Seconds = (int?)(duration?.TotalSeconds ?? 0);
                }

                await updateSpecifiedTimeRequest.Process();
            }

            // Setting the end equal to the start gives the declined activity a length of zero.
            clientActivity.EndTime = clientActivity.StartTime;
            clientActivity.CurrentState = ActivityState.Declined;
            await Core.TimeAndAttendance.Model.StorePerformedClientActivity(clientActivity);

            TrackClientActivity(clientActivity.IsPrePlanned);

            return new DeclineActivityResponse();
        }

        /// <summary>
        /// Sends one event per decline. PlannedWorkshift is an empty string when there is no active
        /// workshift.
        /// </summary>
        private void TrackClientActivity(bool prePlanned)
        {
            Core.Analytics.TrackEvent("ClientActivity", new Dictionary<string, string>()
            {
                { "ActivityOperation", "Decline" },
                { "PlannedActivity", prePlanned.ToString() },
                { "PlannedWorkshift", Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.IsPrePlanned.ToString() ?? string.Empty},
            });
        }
    }
}
