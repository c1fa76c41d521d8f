using Essential.LocalNotification;
using Essential.Localization;
using Newtonsoft.Json;
using SharedCore.Extensions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Messages;
using SharedCore.Queueing;
using SharedCore.Server;
using SharedResources;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Server.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Response;
using JsonHelper = SharedCore.Helpers.JsonHelper;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server
{
    /// <summary>
    /// Class ServerConnection - this class handles all the server interaction such as DB updates in the backend
    /// </summary>
    public partial class ServerConnection : AbstractAssistedLivingServerConnector<ITimeAndAttendanceApi>
    {
        /// <summary>
        /// Get the current ongoing ordered services
        /// </summary>
        /// <returns>List&lt;JsonOrderedService&gt;.</returns>
        public async Task<List<JsonOrderedService>> OngoingOrderedServices(string clientId, string organizationId)
        {
            // Starts as an empty response so a failed status or an unreadable body falls back to
            // the list the empty response holds rather than a null response.
            var serverResponse = new JsonOrderedServicesResponse();
            // The single organization is sent wrapped in a one-element list.
            var response = await ServerApi.GetClientsOngoingOrderedServices(clientId, new List<string> { organizationId });
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var json = await response.Content.ReadAsStringAsync();
                serverResponse = JsonHelper.DeserializeObject<JsonOrderedServicesResponse>(json) ?? new JsonOrderedServicesResponse();
            }
            return serverResponse.Services;
        }

        /// <summary>
        /// Get all the client&lt;-&gt;user activities in an organization on a specific client
        /// </summary>
        /// <returns>List&lt;JsonPlannedClientActivities&gt;.</returns>
        /// <param name="clientId">The client id.</param>
        /// <param name="organizations">List of organization ids to filter by</param>
        public async Task<List<JsonPlannedClientActivities>> GetPlannedClientActivitiesForClient(string clientId, List<string> organizations)
        {
            // Same fallback as above: a failed status or a body that deserializes to null yields
            // the client activities of an empty response.
            var result = new JsonPlannedClientActivitiesForClientResponse();
            var response = await ServerApi.GetPlannedClientActivitiesForClient(clientId, organizations);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var json = await response.Content.ReadAsStringAsync();
                result = JsonHelper.DeserializeObject<JsonPlannedClientActivitiesForClientResponse>(json) ?? new JsonPlannedClientActivitiesForClientResponse();
            }
            return result.ClientActivities;
        }

        /// <summary>
        /// Gets the planned workshift.
        /// </summary>
        /// <returns>The planned workshift.</returns>
        /// <param name="plannedWorkshiftId">Planned workshift identifier.</param>
        public async Task<JsonPlannedWorkshift> GetPlannedWorkshift(string plannedWorkshiftId)
        {
            // Stays null on a failed status, so callers get null rather than an empty shift.
            JsonPlannedWorkshiftResponse response = null;
            var result = await ServerApi.GetPlannedWorkshift(plannedWorkshiftId);
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var plannedWorkshiftResponse = await result.Content.ReadAsStringAsync();
                response = JsonConvert.DeserializeObject<JsonPlannedWorkshiftResponse>(plannedWorkshiftResponse);
            }
            return response?.PlannedWorkShift;
        }

        /// <summary>
        /// Gets the workshifts.
        /// </summary>
        /// <returns>The workshifts.</returns>
        /// <param name="resourceId">Resource identifier.</param>
        /// <param name="organizationId">Organization identifier.</param>
        public async Task<JsonPlannedWorkshiftsResponse> GetWorkshifts(string resourceId, string organizationId)
        {
            // Returns null when the status check fails; callers must handle a missing response.
            JsonPlannedWorkshiftsResponse response = null;
            var result = await ServerApi.GetPlannedWorkshifts(resourceId, organizationId);
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var plannedWorkshiftsResponse = await result.Content.ReadAsStringAsync();
                response = JsonHelper.DeserializeObject<JsonPlannedWorkshiftsResponse>(plannedWorkshiftsResponse);
            }
            return response;
        }

        /// <summary>
        /// Get the note types from the server
        /// </summary>
        /// <returns>The note types.</returns>
        public async Task<JsonNoteTypesResponse> GetNoteTypes()
        {
            // Null on a failed status or when the body deserializes to null.
            JsonNoteTypesResponse result = null;
            var response = await ServerApi.GetNoteTypes();

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var json = await response.Content.ReadAsStringAsync();
                result = JsonConvert.DeserializeObject<JsonNoteTypesResponse>(json);
            }

            return result;
        }

        /// <summary>
        /// Get NFC tags from server
        /// </summary>
        public async Task<JsonNfcTagsResponse> GetNfcTags(List<string> organizations)
        {
            // Only the status is checked before reading; any status that fails the check returns
            // null.
            var response = await ServerApi.GetNFCTags(organizations);

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<JsonNfcTagsResponse>(json);
            }
            return null;
        }

        /// <summary>
        /// Ends the workshift.
        /// </summary>
        /// <returns>The workshift state.</returns>
        /// <param name="workshift">Workshift.</param>
        /// <param name="modelManager">The model manager</param>
        public async Task<WorkshiftState> EndWorkshift(PerformedWorkshift workshift, ModelManager modelManager)
        {
            var json = new JsonEndWorkshiftRequest();
            // A shift with no end time is still reported, using DateTime.MinValue converted to UTC
            // as the end value.
            if (workshift.EndTime != null)
                json.EndTime = DateTimeHandler.GetISO8601UTCString(workshift.EndTime.Value);
            else
                json.EndTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());

            var stutsJson = JsonConvert.SerializeObject(json);
            // The body is sent as a pre-serialized JSON string.
            var response = await ServerApi.PutEndWorkshift(workshift.ObjectId, stutsJson);
            // 400 is handled before the generic status check so validation messages reach the
            // stored shift instead of a plain failure log.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // get the validation errors as ValidationMessages which user can handle
                var json2 = await response.Content.ReadAsStringAsync();
                // A body that fails to deserialize falls back to an empty response, which leaves
                // the message empty but still marks the shift as a validation failure.
                var failures = JsonHelper.DeserializeObject<JsonValidationFailuresResponse>(json2) ??
                               new JsonValidationFailuresResponse();
                var message = string.Empty;
                // Identical messages from several failures are kept once; each kept message ends
                // with a newline, so a non-empty result always has a trailing line break.
                foreach (var v in failures.ValidationFailures)
                    if (!message.Contains(v.Message))
                        message += v.Message + Environment.NewLine;

                Logger.Debug(DEBUG_TAG, $"Server denied workshift end due to: {message}");
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.ValidationFailure, message);
            }
            else if (response.StatusCode == HttpStatusCode.Conflict || response.StatusCode == HttpStatusCode.NotFound)
            {
                Logger.Warn(DEBUG_TAG, "Workshift end is conflicting with server, end unsuccessfull");
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Conflict, string.Empty);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Workshift was ended successfull");
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.EndedReported, string.Empty);
            }
            else
                Logger.Warn(DEBUG_TAG, "Workshift was ended unsuccessfull");

            // The returned state is whatever the shift holds after the update; when the status
            // matches none of the branches, nothing is updated and the previous state comes back
            // unchanged.
            return workshift.State;
        }
    }
}
