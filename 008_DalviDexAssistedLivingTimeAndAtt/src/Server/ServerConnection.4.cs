using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server
{
    /// <summary>
    /// The ServerConnection for the Time and Attendance module.
    /// </summary>
    public partial class ServerConnection : AbstractAssistedLivingServerConnector<ITimeAndAttendanceApi>
    {
        /// <summary>
        /// Edit the specified client activity on the server.
        /// </summary>
        /// <param name="clientActivity">The client activity which should be edited on the server.</param>
        /// <param name="modelManager">The model manager of the app.</param>
        /// <returns>The current state of the client activity.</returns>
        public async Task<ActivityState> EditClientActivity(PerformedClientActivity clientActivity, ModelManager modelManager)
        {
            // The three lists are created up front so the request serializes empty arrays rather
            // than nulls when the activity has no notes, services or specified times.
            JsonEditClientActivityRequest requestObject = new JsonEditClientActivityRequest
            {
                ProvidedServices = new List<Model.JsonProvidedService>(),
                SpecifiedTimes = new List<Model.JsonSpecifiedTime>(),
                Notes = new List<Model.JsonNote>()
            };

            // Prefer the user's edited start, then the recorded start; if both are missing,
            // DateTime.MinValue in UTC is sent so the field is never null in the JSON.
            if (clientActivity.EditedStartTime.HasValue)
                requestObject.StartTime = DateTimeHandler.GetISO8601UTCString(clientActivity.EditedStartTime.Value);
            else if (clientActivity.StartTime.HasValue)
                requestObject.StartTime = DateTimeHandler.GetISO8601UTCString(clientActivity.StartTime.Value);
            else
                requestObject.StartTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());

            if (clientActivity.EditedEndTime.HasValue)
                requestObject.EndTime = DateTimeHandler.GetISO8601UTCString(clientActivity.EditedEndTime.Value);
            else if (clientActivity.EndTime.HasValue)
                requestObject.EndTime = DateTimeHandler.GetISO8601UTCString(clientActivity.EndTime.Value);
            else
                requestObject.EndTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());

            // EditedAt falls back to DateTime.MinValue in the same way when no edit time was
            // recorded.
            if (clientActivity.EditTime.HasValue)
                requestObject.EditedAt = DateTimeHandler.GetISO8601UTCString(clientActivity.EditTime.Value);
            else
                requestObject.EditedAt = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());

            requestObject.DoubleManned = clientActivity.IsDoubleManned;

            // The false passed to each getter is kept the same for notes, provided services and
            // specified times; every child is mapped with a null second argument.
            foreach (ActivityNote clientActivityNote in await clientActivity.GetNotes(modelManager, false))
                requestObject.Notes.Add(Mapper.MapFromModel<Model.JsonNote>(clientActivityNote, null));

            foreach (ProvidedService providedService in await clientActivity.GetProvidedServices(modelManager, false))
                requestObject.ProvidedServices.Add(Mapper.MapFromModel<Model.JsonProvidedService>(providedService, null));

            foreach (PerformedSpecifiedTime performedSpecifiedTime in await clientActivity.GetSpecifiedTimes(modelManager, false))
                requestObject.SpecifiedTimes.Add(Mapper.MapFromModel<Model.JsonSpecifiedTime>(performedSpecifiedTime, null));

            string requestString = JsonConvert.SerializeObject(requestObject);
            // The activity is addressed by its workshift id and its own object id; the body is the
            // JSON built above.
            HttpResponseMessage responseMessage = await ServerApi.PutEditClientActivity(clientActivity.WorkshiftId, clientActivity.ObjectId, requestString);
            // The order of checks matters: 400, 404 and 409 are tested before
            // VerifyHTTPStatusCode, so a helper that accepts a wider range of codes still cannot
            // turn a rejection into EndedReported.
            if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
            {
                // The reason read from the 400 body is stored on the activity, so it can be shown
                // later and not only logged.
                string validationFailureMessage = await GetValidationFailureMessage(responseMessage);
                Logger.Debug(DEBUG_TAG, $"Server denied client activity edit due to: {validationFailureMessage}");

                await clientActivity.UpdateWithServerEnd(modelManager, ActivityState.ValidationFailure, validationFailureMessage);
            }
            else if (responseMessage.StatusCode == HttpStatusCode.Conflict || responseMessage.StatusCode == HttpStatusCode.NotFound)
            {
                Logger.Warn(DEBUG_TAG, "Client activity edit is conflicting with server, edit unsuccessfull");

                // Conflict carries an empty message; only a validation failure stores a reason.
                await clientActivity.UpdateWithServerEnd(modelManager, ActivityState.Conflict, string.Empty);
            }
            else if (VerifyHTTPStatusCode(responseMessage.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, $"Client activity was edited successfull");

                // A success marks the activity EndedReported, which is the state returned to the
                // caller.
                await clientActivity.UpdateWithServerEnd(modelManager, ActivityState.EndedReported, string.Empty);
            }
            else
                Logger.Warn(DEBUG_TAG, "Client activity was edited unsuccessfull");

            // May still hold the state from before the call: when the status is none of 400, 404,
            // 409 or a success accepted by VerifyHTTPStatusCode, nothing is written locally, so
            // the caller can tell a transient failure from a verdict.
            return clientActivity.CurrentState;
        }

        /// <summary>
        /// Edit the specified resource activity on the server.
        /// </summary>
        /// <param name="resourceActivity">The resource activity which should be edited on the server.</param>
        /// <param name="modelManager">The model manager of the app.</param>
        /// <returns>The current state of the resource activity.</returns>
        public async Task<ActivityState> EditResourceActivity(PerformedResourceActivity resourceActivity, ModelManager modelManager)
        {
            // Unlike the client request, no lists are set here; the only nested object is the
            // optional performed task.
            JsonEditResourceActivityRequest requestObject = new JsonEditResourceActivityRequest();

            // Same start, end and edited-at fallback rules as for client activities.
            if (resourceActivity.EditedStartTime.HasValue)
                requestObject.StartTime = DateTimeHandler.GetISO8601UTCString(resourceActivity.EditedStartTime.Value);
            else if (resourceActivity.StartTime.HasValue)
                requestObject.StartTime = DateTimeHandler.GetISO8601UTCString(resourceActivity.StartTime.Value);
            else
                requestObject.StartTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());

            if (resourceActivity.EditedEndTime.HasValue)
                requestObject.EndTime = DateTimeHandler.GetISO8601UTCString(resourceActivity.EditedEndTime.Value);
            else if (resourceActivity.EndTime.HasValue)
                requestObject.EndTime = DateTimeHandler.GetISO8601UTCString(resourceActivity.EndTime.Value);
            else
                requestObject.EndTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());

            if (resourceActivity.EditTime.HasValue)
                requestObject.EditedAt = DateTimeHandler.GetISO8601UTCString(resourceActivity.EditTime.Value);
            else
                requestObject.EditedAt = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());

            // When the activity has no resource task, PerformedTask stays unset and is serialized
            // at its default.
            ResourceTask resourceTask = await resourceActivity.GetResourceTask(modelManager, false);
            if (resourceTask != null)
                requestObject.PerformedTask = Mapper.MapFromModel<Model.JsonPerformedResourceTask>(resourceTask, null);

            string requestString = JsonConvert.SerializeObject(requestObject);
            HttpResponseMessage responseMessage = await ServerApi.PutEditResourceActivity(resourceActivity.WorkshiftId, resourceActivity.ObjectId, requestString);
            // Status handling mirrors EditClientActivity: 400 stores the validation reason, 404 or
            // 409 gives Conflict, success gives EndedReported, and anything else only logs.
            if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
            {
                string validationFailureMessage = await GetValidationFailureMessage(responseMessage);
                Logger.Debug(DEBUG_TAG, $"Server denied resource activity edit due to: {validationFailureMessage}");

                await resourceActivity.UpdateWithServerEnd(modelManager, ActivityState.ValidationFailure, validationFailureMessage);
            }
            else if (responseMessage.StatusCode == HttpStatusCode.Conflict || responseMessage.StatusCode == HttpStatusCode.NotFound)
            {
                Logger.Warn(DEBUG_TAG, "Resource activity edit is conflicting with server, edit unsuccessfull");

                await resourceActivity.UpdateWithServerEnd(modelManager, ActivityState.Conflict, string.Empty);
            }
            else if (VerifyHTTPStatusCode(responseMessage.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, $"Resource activity was edited successfull");

                await resourceActivity.UpdateWithServerEnd(modelManager, ActivityState.EndedReported, string.Empty);
            }
            else
                Logger.Warn(DEBUG_TAG, "Resource activity was edited unsuccessfull");

            // May still hold the state from before the call when the response fell into the
            // logged-only branch.
            return resourceActivity.CurrentState;
        }
    }
}
