/*
 * Wraps the time-and-attendance HTTP API for the app. Read methods fetch reference and planning
 * data and turn JSON bodies into response objects. Write methods serialize a request built from a
 * local workshift or client activity, send it, and map the HTTP status back onto that local object
 * through the ModelManager. Every call goes through ServerApi and checks the status with
 * VerifyHTTPStatusCode from the base connector. Read methods signal failure either with null or
 * with an empty response object, depending on the method. Write methods test BadRequest, Conflict
 * and NotFound before the general status check, so those codes get their own handling.
 */
using SharedCore.Server;
using SharedCore.Settings;
using DalviDex.AssistedLiving.Server;
using System;
using System.Net;
using System.Collections.Generic;
using System.Net.Http;
using DalviDex.AssistedLiving.Authorization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;
using DalviDex.AssistedLiving.Server.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server
{
    public partial class ServerConnection : AbstractAssistedLivingServerConnector<ITimeAndAttendanceApi>
    {
        /// <summary>
        /// Log tag, which evaluates to the class name "ServerConnection" and is passed as the first
        /// argument of every Logger call below.
        /// </summary>
        private readonly string DEBUG_TAG = nameof(ServerConnection);

        /// <summary>
        /// The API implementation is resolved once from the Xamarin.Forms DependencyService, at
        /// construction. It is handed to the base connector together with the authorization and the
        /// settings, and the settings reach StartWorkshift as settingsManager. The constructor is
        /// internal, so only code in this assembly can create a connection.
        /// </summary>
        internal ServerConnection(Authorization.ITimeAndAttendanceAuthorization assistedLivingAuthorization, ISettingsManager settings) :
            base(assistedLivingAuthorization, settings, DependencyService.Get<ITimeAndAttendanceApi>())
        {
        }

        /// <summary>
        /// Fetches the NFC tags for the given organizations. A status rejected by
        /// VerifyHTTPStatusCode yields null rather than an empty response, so callers must
        /// null-check. A body that deserializes to null is also passed through as null.
        /// </summary>
        internal async Task<JsonNfcTagsResponse> GetNFCTags(List<string> organizations)
        {
            HttpResponseMessage response = await ServerApi.GetNFCTags(organizations);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var result = await response.Content.ReadAsStringAsync();
                var tags = JsonConvert.DeserializeObject<JsonNfcTagsResponse>(result);
                return tags;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the deserialized service categories, or null when the status check fails. The
        /// response variable starts as null, so the single return covers both outcomes. The getters
        /// down to GetActivityNoteTypes follow the same pattern.
        /// </summary>
        internal async Task<JsonServiceCategoriesResponse> GetServiceCategories()
        {
            JsonServiceCategoriesResponse response = null;
            HttpResponseMessage result = await ServerApi.GetServiceCategories();
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var json = await result.Content.ReadAsStringAsync();
                response = JsonConvert.DeserializeObject<JsonServiceCategoriesResponse>(json);
            }
            return response;
        }

        internal async Task<JsonSpecifiedTimeCategoriesResponse> GetSpecifiedTimeCategories()
        {
            JsonSpecifiedTimeCategoriesResponse response = null;
            HttpResponseMessage result = await ServerApi.GetSpecifiedTimeCategories();
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var json = await result.Content.ReadAsStringAsync();
                response = JsonConvert.DeserializeObject<JsonSpecifiedTimeCategoriesResponse>(json);
            }
            return response;
        }

        internal async Task<JsonServicesResponse> GetServices()
        {
            JsonServicesResponse response = null;
            HttpResponseMessage result = await ServerApi.GetServices();
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var json = await result.Content.ReadAsStringAsync();
                response = JsonConvert.DeserializeObject<JsonServicesResponse>(json);
            }
            return response;
        }

        internal async Task<JsonResourceTaskResponse> GetResourceTasks()
        {
            JsonResourceTaskResponse response = null;
            HttpResponseMessage result = await ServerApi.GetResourceTasks();
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var json = await result.Content.ReadAsStringAsync();
                response = JsonConvert.DeserializeObject<JsonResourceTaskResponse>(json);
            }
            return response;
        }

        internal async Task<JsonResourceTaskCategoryResponse> GetResourceTaskCategories()
        {
            JsonResourceTaskCategoryResponse response = null;
            HttpResponseMessage result = await ServerApi.GetResourceTaskCategories();
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var json = await result.Content.ReadAsStringAsync();
                response = JsonConvert.DeserializeObject<JsonResourceTaskCategoryResponse>(json);
            }
            return response;
        }

        internal async Task<JsonNoteTypesResponse> GetActivityNoteTypes()
        {
            JsonNoteTypesResponse response = null;
            // The endpoint used is GetNoteTypes, and its JSON is read as a note-types response
            // under the activity-oriented method name.
            HttpResponseMessage result = await ServerApi.GetNoteTypes();
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var json = await result.Content.ReadAsStringAsync();
                response = JsonConvert.DeserializeObject<JsonNoteTypesResponse>(json);
            }
            return response;
        }

        /// <summary>
        /// Unlike the category getters, this never returns null. It starts from an empty response
        /// and, on success, falls back to a new empty one when JsonHelper yields null. The single
        /// organization is wrapped in a one-element list because the API takes a list, so "org1"
        /// becomes ["org1"].
        /// </summary>
        internal async Task<JsonPlannedWorkshiftsResponse> GetPlannedWorkshifts(string resourceId, string organizationId)
        {
            JsonPlannedWorkshiftsResponse response = new JsonPlannedWorkshiftsResponse();
            HttpResponseMessage result = await ServerApi.GetPlannedWorkshifts(resourceId, new List<string> { organizationId });
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var json = await result.Content.ReadAsStringAsync();
                // JsonHelper is used here rather than JsonConvert. The ?? guard covers a null
                // result from it, so callers can read the response without a null check.
                response = JsonHelper.DeserializeObject<JsonPlannedWorkshiftsResponse>(json) ?? new JsonPlannedWorkshiftsResponse();
            }
            return response;
        }

        /// <summary>
        /// Unwraps the single workshift from its envelope. The null-conditional access yields null
        /// both when the status check fails and when the body deserializes to null.
        /// </summary>
        internal async Task<Server.Model.JsonPlannedWorkshift> GetPlannedWorkshift(string plannedWorkshiftId)
        {
            JsonPlannedWorkshiftResponse response = null;
            HttpResponseMessage result = await ServerApi.GetPlannedWorkshift(plannedWorkshiftId);
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var json = await result.Content.ReadAsStringAsync();
                response = JsonConvert.DeserializeObject<JsonPlannedWorkshiftResponse>(json);
            }
            return response?.PlannedWorkShift;
        }

        /// <summary>
        /// Returns the ClientActivities list directly. Because response is always non-null here, a
        /// failed call gives the ClientActivities value of a freshly constructed response instead
        /// of throwing.
        /// </summary>
        internal async Task<List<JsonPlannedClientActivities>> GetPlannedClientActivitiesForClient(string clientId, List<string> organizations)
        {
            JsonPlannedClientActivitiesForClientResponse response = new JsonPlannedClientActivitiesForClientResponse();
            HttpResponseMessage result = await ServerApi.GetPlannedClientActivitiesForClient(clientId, organizations);
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var json = await result.Content.ReadAsStringAsync();
                response = JsonHelper.DeserializeObject<JsonPlannedClientActivitiesForClientResponse>(json) ?? new JsonPlannedClientActivitiesForClientResponse();
            }
            return response.ClientActivities;
        }

        /// <summary>
        /// Same shape as GetPlannedWorkshifts: the one organization is wrapped into a list. On
        /// failure, the Services value of a new empty response is returned.
        /// </summary>
        internal async Task<List<JsonOrderedService>> GetClientsOngoingOrderedServices(string clientId, string organizationId)
        {
            JsonOrderedServicesResponse response = new JsonOrderedServicesResponse();
            HttpResponseMessage result = await ServerApi.GetClientsOngoingOrderedServices(clientId, new List<string> { organizationId });
            if (VerifyHTTPStatusCode(result.StatusCode))
            {
                var json = await result.Content.ReadAsStringAsync();
                response = JsonHelper.DeserializeObject<JsonOrderedServicesResponse>(json) ?? new JsonOrderedServicesResponse();
            }
            return response.Services;
        }

        /// <summary>
        /// Reports a locally started workshift to the server and records the outcome on the
        /// workshift through UpdateWithServerStart. The device id comes from the shared core
        /// settings. The start time is sent as an ISO 8601 UTC string, and the workshift's ObjectId
        /// is the key used for the PUT.
        /// </summary>
        internal async Task<WorkshiftState> StartWorkshift(PerformedWorkshift workshift, ModelManager modelManager)
        {
            JsonStartWorkshiftRequest request = new JsonStartWorkshiftRequest();
            request.DeviceId = settingsManager.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.DeviceId);
            request.OrganizationId = workshift.OrganizationId;
            request.PlannedWorkShiftId = workshift.PlannedId;
            request.ResourceId = workshift.ResourceId;
            request.StartTime = DateTimeHandler.GetISO8601UTCString(workshift.StartTime);

            string json = JsonConvert.SerializeObject(request);
            HttpResponseMessage response = await ServerApi.PutStartWorkshift(workshift.ObjectId, json);
            // BadRequest is checked first because its body carries the validation failures that
            // become the stored message. If the general status check came first, it would decide
            // the outcome for this code.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var result = await response.Content.ReadAsStringAsync();
                var failures = JsonHelper.DeserializeObject<JsonValidationFailuresResponse>(result) ?? new JsonValidationFailuresResponse();

                string message = string.Empty;
                // Builds one message with each distinct failure text on its own line. The Contains
                // check compares against the text accumulated so far, so failures "A", "A", "B"
                // give "A", newline, "B", newline, using the platform newline. A text that already
                // appears inside an earlier one is also left out.
                foreach (var failure in failures.ValidationFailures)
                {
                    if (!message.Contains(failure.Message))
                    {
                        message += failure.Message + System.Environment.NewLine;
                    }
                }

                Logger.Debug(DEBUG_TAG, $"Server denied workshift start due to: { message }", nameof(StartWorkshift));
                await workshift.UpdateWithServerStart(modelManager, WorkshiftState.ValidationFailure, message);
            }
            else if (response.StatusCode == HttpStatusCode.Conflict)
            {
                Logger.Warn(DEBUG_TAG, "Workshift start is conflicting with server, start unsuccessfull", null, nameof(StartWorkshift));
                // A Conflict stores the Conflict state with an empty message.
                await workshift.UpdateWithServerStart(modelManager, WorkshiftState.Conflict, string.Empty);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Workshift was started successfull", nameof(StartWorkshift));

                // Only an Ongoing workshift moves to OngoingReported. For any other state,
                // UpdateWithServerStart is still called, but with the workshift's current state.
                if (workshift.State == WorkshiftState.Ongoing)
                {
                    await workshift.UpdateWithServerStart(modelManager, WorkshiftState.OngoingReported, string.Empty);
                }
                else
                {
                    await workshift.UpdateWithServerStart(modelManager, workshift.State, string.Empty);
                }
            }
            else
            {
                // On any other status no update is made, so the workshift keeps its previous
                // state.
                Logger.Warn(DEBUG_TAG, "Workshift was started unsuccessfull", null, nameof(StartWorkshift));
            }

            // The returned value is the state after the chosen branch ran. Callers can react to
            // ValidationFailure or Conflict without re-reading the workshift.
            return workshift.State;
        }

        /// <summary>
        /// Reports the end of a workshift and maps the server's answer onto it through
        /// UpdateWithServerEnd. Unlike StartWorkshift, NotFound is handled here like Conflict, and
        /// success always sets EndedReported.
        /// </summary>
        internal async Task<WorkshiftState> EndWorkshift(PerformedWorkshift workshift, ModelManager modelManager)
        {
            JsonEndWorkshiftRequest request = new JsonEndWorkshiftRequest();
            // EndTime is nullable. When it has no value, DateTime.MinValue converted to UTC is
            // sent in its place, so the request always carries an end time string.
            if (workshift.EndTime != null)
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(workshift.EndTime.Value);
            }
            else
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }
            string json = JsonConvert.SerializeObject(request);
            HttpResponseMessage response = await ServerApi.PutEndWorkshift(workshift.ObjectId, json);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var result = await response.Content.ReadAsStringAsync();
                var failures = JsonHelper.DeserializeObject<JsonValidationFailuresResponse>(result) ?? new JsonValidationFailuresResponse();

                string message = string.Empty;
                foreach (var failure in failures.ValidationFailures)
                {
                    if (!message.Contains(failure.Message))
                    {
                        message += failure.Message + System.Environment.NewLine;
                    }
                }

                Logger.Debug(DEBUG_TAG, $"Server denied workshift end due to: { message }", nameof(EndWorkshift));
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.ValidationFailure, message);
            }
            else if (response.StatusCode == HttpStatusCode.Conflict || response.StatusCode == HttpStatusCode.NotFound)
            {
                // Both Conflict and NotFound leave the workshift in the Conflict state with no
                // message.
                Logger.Warn(DEBUG_TAG, "Workshift end is conflicting with server, end unsuccessfull", null, nameof(EndWorkshift));
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Conflict, string.Empty);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Workshift was ended successfull", nameof(EndWorkshift));
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.EndedReported, string.Empty);
            }
            else
            {
                // Other statuses leave the workshift untouched, and its current state is returned.
                Logger.Warn(DEBUG_TAG, "Workshift was ended unsuccessfull", null, nameof(EndWorkshift));
            }
            return workshift.State;
        }

        /// <summary>
        /// Signs the workshift in the name of its own resource, using the end time as the signing
        /// time. The status handling mirrors EndWorkshift, except that success sets
        /// ApprovedReported. Every update here goes through UpdateWithServerEnd.
        /// </summary>
        internal async Task<WorkshiftState> SignWorkshift(PerformedWorkshift workshift, ModelManager modelManager)
        {
            JsonSignWorkshiftRequest request = new JsonSignWorkshiftRequest();
            request.SignedById = workshift.ResourceId;

            // Same fallback as in EndWorkshift: with no EndTime, DateTime.MinValue in UTC is sent
            // as SignedAt.
            if (workshift.EndTime != null)
            {
                request.SignedAt = DateTimeHandler.GetISO8601UTCString(workshift.EndTime.Value);
            }
            else
            {
                request.SignedAt = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }
            string json = JsonConvert.SerializeObject(request);
            HttpResponseMessage response = await ServerApi.PutSignWorkshift(workshift.ObjectId, json);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var result = await response.Content.ReadAsStringAsync();
                var failures = JsonHelper.DeserializeObject<JsonValidationFailuresResponse>(result) ?? new JsonValidationFailuresResponse();

                string message = string.Empty;
                foreach (var failure in failures.ValidationFailures)
                {
                    if (!message.Contains(failure.Message))
                    {
                        message += failure.Message + System.Environment.NewLine;
                    }
                }

                Logger.Debug(DEBUG_TAG, $"Server denied workshift signing due to: { message }", nameof(SignWorkshift));
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.ValidationFailure, message);
            }
            else if (response.StatusCode == HttpStatusCode.Conflict || response.StatusCode == HttpStatusCode.NotFound)
            {
                Logger.Warn(DEBUG_TAG, "Workshift signing is conflicting with server, signing unsuccessfull", null, nameof(SignWorkshift));
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Conflict, string.Empty);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Workshift was signed successfull", nameof(SignWorkshift));
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.ApprovedReported, string.Empty);
            }
            else
            {
                Logger.Warn(DEBUG_TAG, "Workshift was signed unsuccessfull", null, nameof(SignWorkshift));
            }
            return workshift.State;
        }

        /// <summary>
        /// Asks the server to delete the workshift, with its id both in the path and in the request
        /// body. Every handled outcome, including BadRequest, Conflict and NotFound, marks the
        /// workshift Deleted locally, so a workshift the server refuses or no longer knows is still
        /// treated as gone. Only a status that none of the branches accepts leaves the workshift
        /// untouched, and nothing is logged in that case.
        /// </summary>
        internal async Task DeleteWorkshift(PerformedWorkshift workshift, ModelManager modelManager)
        {
            JsonDeleteWorkshiftRequest request = new JsonDeleteWorkshiftRequest();
            request.WorkshiftId = workshift.ObjectId;

            string json = JsonConvert.SerializeObject(request);
            HttpResponseMessage response = await ServerApi.DeleteWorkshift(workshift.ObjectId, json);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // The validation message is built by GetValidationFailureMessage from the response
                // body and stored together with the Deleted state.
                var message = await GetValidationFailureMessage(response);

                Logger.Debug(DEBUG_TAG, $"Server denied delete workshift {workshift.ObjectId} due to: { message }", nameof(DeleteWorkshift));
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Deleted, message);
            }
            else if (response.StatusCode == HttpStatusCode.Conflict)
            {
                Logger.Debug(DEBUG_TAG, $"Server denied delete workshift {workshift.ObjectId} due to Conflict", nameof(DeleteWorkshift));
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Deleted, string.Empty);
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                Logger.Debug(DEBUG_TAG, $"Server couldnt find workshift {workshift.ObjectId} to be deleted", nameof(DeleteWorkshift));
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Deleted, string.Empty);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, $"Server delete workshift {workshift.ObjectId} Successfully", nameof(DeleteWorkshift));
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Deleted, string.Empty);
            }
        }

        /// <summary>
        /// Reports the start of a client activity within its workshift, with both the workshift id
        /// and the activity id in the PUT path. Returns the activity's CurrentState after the
        /// response has been handled.
        /// </summary>
        internal async Task<ActivityState> StartClientActivity(PerformedClientActivity clientActivity, ModelManager modelManager)
        {
            JsonStartClientActivityRequest request = new JsonStartClientActivityRequest();
            request.ClientId = clientActivity.ClientId;
            request.OrganizationId = clientActivity.OrganizationId;
            request.PlannedActivityId = clientActivity.PlannedId;
            // The receipt device id goes into exactly one of four request fields, chosen by the
            // receipt type: Lock, NFC, QRCode or BluetoothTag. Any other type leaves all four
            // fields unset.
            if (clientActivity.StartActivityReceiptType == DigitalKey.Model.RenritoObjectType.Lock)
            {
                request.LockId = clientActivity.StartActivityReceiptDeviceId;
            }
            else if (clientActivity.StartActivityReceiptType == DigitalKey.Model.RenritoObjectType.NFC)
            {
                request.NFCTag = clientActivity.StartActivityReceiptDeviceId;
            }
            else if (clientActivity.StartActivityReceiptType == DigitalKey.Model.RenritoObjectType.QRCode)
            {
                request.QRCode = clientActivity.StartActivityReceiptDeviceId;
            }
            else if (clientActivity.StartActivityReceiptType == DigitalKey.Model.RenritoObjectType.BluetoothTag)
            {
                request.BluetoothTag = clientActivity.StartActivityReceiptDeviceId;
            }
            // StartTime and StartedAt always carry the same value. With no StartTime,
            // DateTime.MinValue in UTC is sent for both.
            if (clientActivity.StartTime != null)
            {
                request.StartTime = DateTimeHandler.GetISO8601UTCString(clientActivity.StartTime.Value);
                request.StartedAt = DateTimeHandler.GetISO8601UTCString(clientActivity.StartTime.Value);
            }
            else
            {
                request.StartTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
                request.StartedAt = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }
            string json = JsonConvert.SerializeObject(request);
            HttpResponseMessage response = await ServerApi.PutStartClientActivity(clientActivity.WorkshiftId, clientActivity.ObjectId, json);
            // On NotFound, StartReported is cleared on the parent workshift and the workshift is
            // stored. The activity itself is not updated, so its state stays as it was.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                Logger.Warn(DEBUG_TAG, "Client activity start, server is reporting NotFound most likely the workshift hasnt been started correct, remarking workshift as NOT reported", null, nameof(StartClientActivity));
                var workshift = await modelManager.GetWorkshiftById(clientActivity.WorkshiftId);
                // GetWorkshiftById can return null here. In that case only a warning is logged and
                // nothing is stored.
                if (workshift != null)
                {
                    workshift.StartReported = false;
                    await modelManager.StoreWorkshift(workshift);
                }
                else
                {
                    Logger.Warn(DEBUG_TAG, $"Workshift {clientActivity.WorkshiftId} for ClientActivity {clientActivity.ObjectId} was not found, this is serious", null, nameof(StartClientActivity));
                }
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Conflict)
            {
                // BadRequest and Conflict are handled like success: the activity is updated as
                // started with an empty message. The log text gives the reason, which is that the
                // user must still be able to end the activity.
                Logger.Warn(DEBUG_TAG, $"Client activity was NOT started successfull, status is: {response.StatusCode} treating this as success to allow user to end", null, nameof(StartClientActivity));
                await clientActivity.UpdateWithServerStart(modelManager, string.Empty);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Client activity was started successfull", nameof(StartClientActivity));
                await clientActivity.UpdateWithServerStart(modelManager, string.Empty);
            }
            else
            {
                // Any other status leaves the activity unchanged and only logs a warning.
                Logger.Warn(DEBUG_TAG, "Client activity was started unsuccessfull", null, nameof(StartClientActivity));
            }

            return clientActivity.CurrentState;
        }
    }
}
