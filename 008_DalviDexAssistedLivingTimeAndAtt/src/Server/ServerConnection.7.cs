namespace DalviDex.AssistedLiving.TimeAndAttendance.Server
{
    using Newtonsoft.Json;
    using SharedCore.Server;
    using SharedCore.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using DalviDex.AssistedLiving.Server;
    using DalviDex.AssistedLiving.Server.Response;
    using DalviDex.AssistedLiving.TimeAndAttendance.Model;
    using DalviDex.AssistedLiving.TimeAndAttendance.Server.Request;
    using DalviDex.AssistedLiving.TimeAndAttendance.Server.Response;

    public partial class ServerConnection : AbstractAssistedLivingServerConnector<ITimeAndAttendanceApi>
    {
        /// <summary>
        /// Signs a completed shift on the server and stores the outcome on the shift through
        /// UpdateWithServerEnd. Returns the shift's state afterwards, which stays unchanged when
        /// the status code matches none of the handled cases.
        /// </summary>
        public async Task<WorkshiftState> SignWorkshift(PerformedWorkshift workshift, ModelManager modelManager)
        {
            var serverWorkshift = new JsonSignWorkshiftRequest()
            {
                SignedById = workshift.ResourceId,
                SignedAt = workshift.EndTime == null ? DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime()) : DateTimeHandler.GetISO8601UTCString(workshift.EndTime.Value)
            };
            var response = await ServerApi.PutSignWorkshift(workshift.ObjectId, JsonConvert.SerializeObject(serverWorkshift));

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var jsonValidationFailureResponse = await response.Content.ReadAsStringAsync();
                // A body that deserializes to null falls back to an empty response, so a 400 with
                // an unreadable body still ends as ValidationFailure with an empty message.
                var validationErrors = SharedCore.Helpers.JsonHelper.DeserializeObject<JsonValidationFailuresResponse>(jsonValidationFailureResponse)
                                       ?? new JsonValidationFailuresResponse();

                string errorMessage = string.Empty;
                foreach (var error in validationErrors.ValidationFailures)
                {
                    // Repeated messages are dropped, so two failures with the same text add only
                    // one line. This is a substring check, so a message contained in an earlier
                    // one is dropped as well.
                    if (!errorMessage.Contains(error.Message))
                        errorMessage += error.Message + Environment.NewLine;
                }

                SharedCore.Logging.Logger.Debug(DEBUG_TAG, $"Server denied workshift signing due to: {errorMessage}");
                await workshift.UpdateWithServerEnd(modelManager, Model.WorkshiftState.ValidationFailure, errorMessage);
            }
            else if (response.StatusCode == HttpStatusCode.Conflict || response.StatusCode == HttpStatusCode.NotFound)
            {
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, "Workshift signing is conflicting with server, signing unsuccessfull");
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Conflict, string.Empty);

            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Workshift was signed successfull");
                await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.ApprovedReported, string.Empty);

            }
            else
            {
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, "Workshift was signed unsuccessfull");

            }

            return workshift.State;
        }

        /// <summary>
        /// Never returns null. A failed status or an empty or unreadable body yields an empty
        /// response object.
        /// </summary>
        public async Task<JsonPlannedWorkshiftsResponse> FetchPlannedWorkshifts(String resourceId, String organizationId)
        {
            var jsonPlannedWorkshiftsResponse = new JsonPlannedWorkshiftsResponse();

            // Only a single organization is sent, although the API accepts a list.
            var response = await ServerApi.GetPlannedWorkshifts(resourceId, new List<String>() { organizationId });
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var json = await response.Content.ReadAsStringAsync();
                var jsonWorkshift = SharedCore.Helpers.JsonHelper.DeserializeObject<JsonPlannedWorkshiftsResponse>(json);
                if (jsonWorkshift == null)
                {
                    jsonWorkshift = new JsonPlannedWorkshiftsResponse();
                }


                jsonPlannedWorkshiftsResponse = jsonWorkshift;
            }

            return jsonPlannedWorkshiftsResponse;
        }

        /// <summary>
        /// Unlike FetchPlannedWorkshifts, this returns null when the status check fails, so callers
        /// must check for null. The same holds for the other Fetch methods below.
        /// </summary>
        public async Task<JsonServicesResponse> FetchServices()
        {
            JsonServicesResponse jsonServicesResponse = null;

            var responseServices = await ServerApi.GetServices();
            if (VerifyHTTPStatusCode(responseServices.StatusCode))
            {
                var contentString = await responseServices.Content.ReadAsStringAsync();
                // Deserializes with JsonConvert directly instead of JsonHelper, so a literal
                // "null" body also gives a null result.
                jsonServicesResponse = JsonConvert.DeserializeObject<JsonServicesResponse>(contentString);
            }

            return jsonServicesResponse;
        }

        public async Task<JsonSpecifiedTimeCategoriesResponse> FetchSpecifiedTimeCategories()
        {
            JsonSpecifiedTimeCategoriesResponse jsonSpecifiedTimeCategoriesResponse = null;

            var responseSpecifiedTimeCategories = await ServerApi.GetSpecifiedTimeCategories();

            if (VerifyHTTPStatusCode(responseSpecifiedTimeCategories.StatusCode))
            {
                var contentString = await responseSpecifiedTimeCategories.Content.ReadAsStringAsync();
                jsonSpecifiedTimeCategoriesResponse = JsonConvert.DeserializeObject<JsonSpecifiedTimeCategoriesResponse>(contentString);
            }

            return jsonSpecifiedTimeCategoriesResponse;
        }

        public async Task<JsonServiceCategoriesResponse> FetchServiceCategories()
        {
            JsonServiceCategoriesResponse JsonServiceCategoriesResponse = null;

            var responseServiceCategories = await ServerApi.GetServiceCategories();

            if (VerifyHTTPStatusCode(responseServiceCategories.StatusCode))
            {
                var contentString = await responseServiceCategories.Content.ReadAsStringAsync();
                JsonServiceCategoriesResponse = JsonConvert.DeserializeObject<JsonServiceCategoriesResponse>(contentString);
            }

            return JsonServiceCategoriesResponse;
        }

        public async Task<JsonResourceTaskCategoryResponse> FetchResourceTaskCategories()
        {
            JsonResourceTaskCategoryResponse jsonResourceTaskCategoriesResponse = null;

            var responseResourceTaskCategories = await ServerApi.GetResourceTaskCategories();

            if (VerifyHTTPStatusCode(responseResourceTaskCategories.StatusCode))
            {
                var contentString = await responseResourceTaskCategories.Content.ReadAsStringAsync();
                jsonResourceTaskCategoriesResponse = JsonConvert.DeserializeObject<JsonResourceTaskCategoryResponse>(contentString);
            }

            return jsonResourceTaskCategoriesResponse;
        }

        public async Task<JsonResourceTaskResponse> FetchResourceTasks()
        {
            JsonResourceTaskResponse jsonResourceResponse = null;

            var responseResourceTaskCategories = await ServerApi.GetResourceTasks();

            if (VerifyHTTPStatusCode(responseResourceTaskCategories.StatusCode))
            {
                var contentString = await responseResourceTaskCategories.Content.ReadAsStringAsync();
                jsonResourceResponse = JsonConvert.DeserializeObject<JsonResourceTaskResponse>(contentString);
            }

            return jsonResourceResponse;
        }
    }
}
