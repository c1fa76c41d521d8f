/*
 * Reports the start, end, edit and deletion of performed client and resource activities to the
 * time-and-attendance server, then writes the server's answer back into the local model. The
 * sending methods build a JSON request from the activity. Times are written as ISO 8601 UTC
 * strings, with DateTime.MinValue used when a time is missing. Attached notes, provided services,
 * specified times or the resource task are loaded through the ModelManager, and the request is
 * serialized with Json.NET. ServerApi is then called with the workshift id and activity id. The
 * HTTP status code decides which state goes to UpdateWithServerEnd or UpdateWithServerStart. The
 * methods that return a state read CurrentState only after that update.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Server
{
    using Newtonsoft.Json;
    using SharedCore.Helpers;
    using SharedCore.Logging;
    using System;
    using System.Threading.Tasks;
    using TimeAndAttendanceModel = DalviDex.AssistedLiving.TimeAndAttendance.Model;
    using TimeAndAttendanceRequest = DalviDex.AssistedLiving.TimeAndAttendance.Server.Request;
    using TimeAndAttendanceServerModel = DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

    public partial class ServerConnection : DalviDex.AssistedLiving.Server.AbstractAssistedLivingServerConnector<Server.ITimeAndAttendanceApi>
    {
        #region ClientActivity

        /// <summary>
        /// Ends the client activity.
        /// </summary>
        /// <returns>ActivityState</returns>
        /// <param name="clientActivity">Client activity to end act.</param>
        /// <param name="modelManager">Model manager</param>
        internal async Task<TimeAndAttendanceModel.ActivityState> EndClientActivity(TimeAndAttendanceModel.PerformedClientActivity clientActivity, TimeAndAttendanceModel.ModelManager modelManager)
        {
            // The three lists are created here because the loops further down add to them and need
            // them to exist first. An activity with nothing attached therefore sends empty lists
            // instead of unset properties.
            TimeAndAttendanceRequest.JsonEndClientActivityRequest request = new TimeAndAttendanceRequest.JsonEndClientActivityRequest
            {
                ProvidedServices = new System.Collections.Generic.List<TimeAndAttendanceServerModel.JsonProvidedService>(), 
                SpecifiedTimes = new System.Collections.Generic.List<TimeAndAttendanceServerModel.JsonSpecifiedTime>(), 
                Notes = new System.Collections.Generic.List<TimeAndAttendanceServerModel.JsonNote>(),
            };
            // At most one receipt field is filled, and the object type that confirmed the end
            // picks which one. The same EndActivityReceiptDeviceId value goes into LockId, NFCTag,
            // QRCode or BluetoothTag. For any other type, all four fields stay unset.
            if (clientActivity.EndActivityReceiptType == DigitalKey.Model.RenritoObjectType.Lock)
            {
                request.LockId = clientActivity.EndActivityReceiptDeviceId;
            }
            else if (clientActivity.EndActivityReceiptType == DigitalKey.Model.RenritoObjectType.NFC)
            {
                request.NFCTag = clientActivity.EndActivityReceiptDeviceId;
            }
            else if (clientActivity.EndActivityReceiptType == DigitalKey.Model.RenritoObjectType.QRCode)
            {
                request.QRCode = clientActivity.EndActivityReceiptDeviceId;
            }
            else if (clientActivity.EndActivityReceiptType == DigitalKey.Model.RenritoObjectType.BluetoothTag)
            {
                request.BluetoothTag = clientActivity.EndActivityReceiptDeviceId;
            }

            // EndTime and EndedAt always carry the same value. When the activity has no end time,
            // both get DateTime.MinValue converted to UTC instead of being left out of the
            // request.
            if (clientActivity.EndTime.HasValue)
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(clientActivity.EndTime.Value);
                request.EndedAt = DateTimeHandler.GetISO8601UTCString(clientActivity.EndTime.Value);
            }
            else
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
                request.EndedAt = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }

            // Copied as is; the double-manned flag does not change any other field in this
            // request.
            request.DoubleManned = clientActivity.IsDoubleManned;

            
            // Each note is mapped to its JSON form and added in the order GetNotes returns it.
            // Provided services and specified times follow the same pattern in the next two loops.
            foreach(var note in await clientActivity.GetNotes(modelManager, false))
            {
                request.Notes.Add(Mapper.MapFromModel<TimeAndAttendanceServerModel.JsonNote>(note));
            }

            foreach(var providedService in await clientActivity.GetProvidedServices(modelManager, false))
            {
                request.ProvidedServices.Add(Mapper.MapFromModel<TimeAndAttendanceServerModel.JsonProvidedService>(providedService));
            }

            foreach (var specifiedTime in await clientActivity.GetSpecifiedTimes(modelManager, false))
            {
                request.SpecifiedTimes.Add(Mapper.MapFromModel<TimeAndAttendanceServerModel.JsonSpecifiedTime>(specifiedTime));
            }

            // The request is turned into a JSON string here, so ServerApi receives the body as
            // text rather than as the request object.
            var serializedBody = JsonConvert.SerializeObject(request);

            // The server address combines the workshift id with the activity's own ObjectId. Both
            // must match what the server holds for this call to succeed.
            var response = await ServerApi.PutEndClientActivity(clientActivity.WorkshiftId, clientActivity.ObjectId, serializedBody);

            // BadRequest, Conflict and NotFound are tested before VerifyHTTPStatusCode, so each
            // gets its own state. Only the remaining codes reach the general check.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                // The validation message is read from the response and passed along with
                // ValidationFailure. This makes it the only branch that stores a non-empty
                // message.
                var message = await this.GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied client activity end due to: {message}");
                await clientActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.ValidationFailure, message);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                Logger.Warn(DEBUG_TAG, "Client activity end is conflicting with server, end unsuccessfull");
                // A 409 from the server stores the Conflict state with an empty message.
                await clientActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Conflict, string.Empty);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                Logger.Warn(DEBUG_TAG, $"Server reporting NotFound Ending ClientActivity {clientActivity.ObjectId} or Workshift {clientActivity.WorkshiftId} is proberly not found on server, end unsuccessfull");
                // NotFound is stored the same way as a 409: Conflict state with an empty message.
                await clientActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Conflict, string.Empty);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Client activity was ended successfull");
                // Only a status accepted by VerifyHTTPStatusCode stores EndedReported.
                await clientActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.EndedReported, string.Empty);
            }
            else
            {
                // No update is made here, so the activity keeps its previous state and that
                // unchanged state is returned.
                Logger.Warn(DEBUG_TAG, "Client activity was ended unsuccessfull");
            }

            // The state is read after any update above, so the caller sees the result of the
            // branch that ran.
            return clientActivity.CurrentState;
        }

        /// <summary>
        /// Sends an edit of a client activity. It builds the same request as EndClientActivity but
        /// without receipt device fields, and it takes edited times when they exist. A successful
        /// edit stores EndedReported, the same state as a successful end.
        /// </summary>
        internal async Task<TimeAndAttendanceModel.ActivityState> EditClientActivity(TimeAndAttendanceModel.PerformedClientActivity clientActivity, TimeAndAttendanceModel.ModelManager modelManager)
        {
            TimeAndAttendanceRequest.JsonEditClientActivityRequest request = new TimeAndAttendanceRequest.JsonEditClientActivityRequest
            {
                ProvidedServices = new System.Collections.Generic.List<TimeAndAttendanceServerModel.JsonProvidedService>(),
                SpecifiedTimes = new System.Collections.Generic.List<TimeAndAttendanceServerModel.JsonSpecifiedTime>(),
                Notes = new System.Collections.Generic.List<TimeAndAttendanceServerModel.JsonNote>()
            };

            // Start time falls back in order: EditedStartTime, then StartTime, then
            // DateTime.MinValue in UTC. Example: with EditedStartTime null and StartTime 08:00,
            // the 08:00 value is sent.
            if (clientActivity.EditedStartTime.HasValue)
            {
                request.StartTime = DateTimeHandler.GetISO8601UTCString(clientActivity.EditedStartTime.Value);
            }
            else if (clientActivity.StartTime.HasValue)
            {
                request.StartTime = DateTimeHandler.GetISO8601UTCString(clientActivity.StartTime.Value);
            }
            else
            {
                request.StartTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }

            // End time uses the same fallback as the start time: EditedEndTime, then EndTime, then
            // DateTime.MinValue in UTC.
            if (clientActivity.EditedEndTime.HasValue)
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(clientActivity.EditedEndTime.Value);
            }
            else if (clientActivity.EndTime.HasValue)
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(clientActivity.EndTime.Value);
            }
            else
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }

            // EditedAt comes from EditTime. When the activity has no edit time, it becomes
            // DateTime.MinValue in UTC.
            if (clientActivity.EditTime.HasValue)
            {
                request.EditedAt = DateTimeHandler.GetISO8601UTCString(clientActivity.EditTime.Value);
            }
            else
            {
                request.EditedAt = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }

            request.DoubleManned = clientActivity.IsDoubleManned;

            // Notes, provided services and specified times are all resent in full with the edit,
            // mapped the same way as when ending.
            foreach (var note in await clientActivity.GetNotes(modelManager, false))
            {
                request.Notes.Add(Mapper.MapFromModel<TimeAndAttendanceServerModel.JsonNote>(note));
            }

            foreach (var providedService in await clientActivity.GetProvidedServices(modelManager, false))
            {
                request.ProvidedServices.Add(Mapper.MapFromModel<TimeAndAttendanceServerModel.JsonProvidedService>(providedService));
            }

            foreach (var specifiedTime in await clientActivity.GetSpecifiedTimes(modelManager, false))
            {
                request.SpecifiedTimes.Add(Mapper.MapFromModel<TimeAndAttendanceServerModel.JsonSpecifiedTime>(specifiedTime));
            }

            var serializedBody = JsonConvert.SerializeObject(request);

            // The edit goes to a separate endpoint but is addressed by the same workshift id and
            // activity id pair.
            var response = await ServerApi.PutEditClientActivity(clientActivity.WorkshiftId, clientActivity.ObjectId, serializedBody);

            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                var message = await this.GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied client activity edit due to: {message}");
                await clientActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.ValidationFailure, message);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Conflict || response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                Logger.Warn(DEBUG_TAG, "Client activity edit is conflicting with server, edit unsuccessfull");
                await clientActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Conflict, string.Empty);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Client activity was edited successfull");
                // A successful edit also stores EndedReported, so after this call an edited
                // activity cannot be told apart from a freshly ended one by its state.
                await clientActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.EndedReported, string.Empty);
            }
            else
            {
                // Statuses not handled above leave the activity's state untouched.
                Logger.Warn(DEBUG_TAG, "Client activity was edited unsuccessfull");
            }

            return clientActivity.CurrentState;
        }

        /// <summary>
        /// Deletes a client activity on the server; no request body is sent. BadRequest, Conflict,
        /// NotFound and any accepted status all store Deleted locally. Any other status changes
        /// nothing, and the method returns no state.
        /// </summary>
        internal async Task DeleteClientActivity(TimeAndAttendanceModel.PerformedClientActivity clientActivity, TimeAndAttendanceModel.ModelManager modelManager)
        {
            var response = await ServerApi.DeleteClientActivity(clientActivity.WorkshiftId, clientActivity.ObjectId);

            // A refused delete (400) still marks the activity Deleted, and the server's validation
            // message is kept with it.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                var message = await this.GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied delete ClientActivity {clientActivity.ObjectId} due to: {message}");
                await clientActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Deleted, message);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                Logger.Debug(DEBUG_TAG, $"Server denied delete ClientActivity {clientActivity.ObjectId} due to Conflict");
                // A 409 is also stored as Deleted, with an empty message.
                await clientActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Deleted, string.Empty);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                Logger.Debug(DEBUG_TAG, $"Server couldnt find ClientActivity {clientActivity.ObjectId} to be deleted");
                // If the server has no such activity, it is marked Deleted locally as well.
                await clientActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Deleted, string.Empty);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, $"Server delete ClientActivity {clientActivity.ObjectId} Successfully");
                await clientActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Deleted, string.Empty);
            }
        }

        #endregion ClientActivity

        #region ResourceActivity

        /// <summary>
        /// Reports the start of a resource activity. The request carries the organization id, the
        /// planned activity id and two start-time fields holding the same value.
        /// </summary>
        internal async Task<TimeAndAttendanceModel.ActivityState> StartResourceActivity(TimeAndAttendanceModel.PerformedResourceActivity resourceActivity, TimeAndAttendanceModel.ModelManager modelManager)
        {
            TimeAndAttendanceRequest.JsonStartResourceActivityRequest request = new TimeAndAttendanceRequest.JsonStartResourceActivityRequest { OrganizationId = resourceActivity.OrganizationId, PlannedActivityId = resourceActivity.PlannedId };

            // With no StartTime, both StartTime and StartedAt fall back to DateTime.MinValue in
            // UTC.
            if (resourceActivity.StartTime.HasValue)
            {
                request.StartTime = DateTimeHandler.GetISO8601UTCString(resourceActivity.StartTime.Value);
                request.StartedAt = DateTimeHandler.GetISO8601UTCString(resourceActivity.StartTime.Value);
            }
            else
            {
                request.StartTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
                request.StartedAt = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }

            var serializedBody = JsonConvert.SerializeObject(request);

            var response = await ServerApi.PutStartResourceActivity(resourceActivity.WorkshiftId, resourceActivity.ObjectId, serializedBody);

            // NotFound is read as the workshift not existing on the server. Instead of updating
            // the activity, the stored workshift has StartReported set back to false. The activity
            // keeps its current state.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                Logger.Warn(DEBUG_TAG, "Resource activity start, server is reporting NotFound most likely the workshift hasnt been started correct, remarking workshift as NOT reported");

                // The workshift is looked up locally by the activity's WorkshiftId; a null result
                // means it is missing from the model.
                var workshift = await modelManager.GetWorkshiftById(resourceActivity.WorkshiftId);

                if (workshift != null)
                {
                    workshift.StartReported = false;
                    // The changed flag is only persisted through StoreWorkshift. Setting the
                    // property without this call would not save the change.
                    await modelManager.StoreWorkshift(workshift);
                }
                else
                {
                    // With no local workshift, nothing is changed and the case is only logged.
                    Logger.Warn(DEBUG_TAG, $"Workshift {resourceActivity.WorkshiftId} for ClientActivity {resourceActivity.ObjectId} was not found, this is serious");
                }
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest ||
                     response.StatusCode == System.Net.HttpStatusCode.Conflict ||
                     VerifyHTTPStatusCode(response.StatusCode))
            {
                // This branch is reached by 400, by 409, and by any status VerifyHTTPStatusCode
                // accepts. Each of them leads to the same UpdateWithServerStart call with an empty
                // message.
                Logger.Debug(DEBUG_TAG, "Resource activity was started successfull");
                await resourceActivity.UpdateWithServerStart(modelManager, string.Empty);
            }
            else
            {
                Logger.Warn(DEBUG_TAG, "Resource activity was started unsuccessfull");
                // Returns the unchanged state. This yields the same value as the return at the end
                // of the method.
                return resourceActivity.CurrentState;
            }

            return resourceActivity.CurrentState;
        }

        /// <summary>
        /// Ends the resource activity.
        /// </summary>
        /// <returns>ActivityState</returns>
        /// <param name="resourceActivity">Resource activity.</param>
        /// <param name="modelManager">Model manager.</param>
        internal async Task<TimeAndAttendanceModel.ActivityState> EndResourceActivity(TimeAndAttendanceModel.PerformedResourceActivity resourceActivity, TimeAndAttendanceModel.ModelManager modelManager)
        {
            // The request starts with no fields set. PerformedTask is filled only when the
            // activity has a resource task.
            TimeAndAttendanceRequest.JsonEndResourceActivityRequest request = new TimeAndAttendanceRequest.JsonEndResourceActivityRequest();

            // EndTime and EndedAt share one value. DateTime.MinValue in UTC is used when the
            // activity has no end time.
            if (resourceActivity.EndTime.HasValue)
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(resourceActivity.EndTime.Value);
                request.EndedAt = DateTimeHandler.GetISO8601UTCString(resourceActivity.EndTime.Value);
            }
            else
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
                request.EndedAt = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }

            // GetResourceTask can return null, in which case PerformedTask is left unset in the
            // request.
            var resourceTask = await resourceActivity.GetResourceTask(modelManager, false);
            if (resourceTask != null)
            {
                request.PerformedTask = Mapper.MapFromModel<TimeAndAttendanceServerModel.JsonPerformedResourceTask>(resourceTask);
            }

            var serializedBody = JsonConvert.SerializeObject(request);

            var response = await ServerApi.PutEndResourceActivity(resourceActivity.WorkshiftId, resourceActivity.ObjectId, serializedBody);

            // The status handling follows EndClientActivity, with one difference in the NotFound
            // branch below.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                var message = await this.GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied resource activity end due to: {message}");
                await resourceActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.ValidationFailure, message);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                Logger.Warn(DEBUG_TAG, "Resource activity end is conflicting with server, end unsuccessfull");
                await resourceActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Conflict, string.Empty);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // NotFound is only logged here. No state is stored, so the activity keeps its
                // current state, whereas EndClientActivity stores Conflict in this case.
                Logger.Warn(DEBUG_TAG, $"Server reporting NotFound Ending ClientActivity {resourceActivity.ObjectId} or Workshift {resourceActivity.WorkshiftId} is proberly not found on server, end unsuccessfull");
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Resource activity was ended successfull");
                // A status accepted by VerifyHTTPStatusCode stores EndedReported.
                await resourceActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.EndedReported, string.Empty);
            }
            else
            {
                Logger.Warn(DEBUG_TAG, "Resource activity was ended unsuccessfull");
            }

            return resourceActivity.CurrentState;
        }

        /// <summary>
        /// Edits the resource activity.
        /// </summary>
        /// <returns>ActivityState</returns>
        /// <param name="resourceActivity">Resource activity.</param>
        /// <param name="modelManager">Model manager.</param>
        internal async Task<TimeAndAttendanceModel.ActivityState> EditResourceActivity(TimeAndAttendanceModel.PerformedResourceActivity resourceActivity, TimeAndAttendanceModel.ModelManager modelManager)
        {
            // Edits a resource activity. Start time, end time and EditedAt use the same fallbacks
            // as EditClientActivity, and PerformedTask is added when a resource task exists.
            TimeAndAttendanceRequest.JsonEditResourceActivityRequest request = new TimeAndAttendanceRequest.JsonEditResourceActivityRequest();

            // Fallback order for the start time: EditedStartTime, then StartTime, then
            // DateTime.MinValue in UTC.
            if (resourceActivity.EditedStartTime.HasValue)
            {
                request.StartTime = DateTimeHandler.GetISO8601UTCString(resourceActivity.EditedStartTime.Value);
            }
            else if (resourceActivity.StartTime.HasValue)
            {
                request.StartTime = DateTimeHandler.GetISO8601UTCString(resourceActivity.StartTime.Value);
            }
            else
            {
                request.StartTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }

            // Fallback order for the end time: EditedEndTime, then EndTime, then DateTime.MinValue
            // in UTC.
            if (resourceActivity.EditedEndTime.HasValue)
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(resourceActivity.EditedEndTime.Value);
            }
            else if (resourceActivity.EndTime.HasValue)
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(resourceActivity.EndTime.Value);
            }
            else
            {
                request.EndTime = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }

            // EditedAt takes EditTime, or DateTime.MinValue in UTC when the activity has no edit
            // time.
            if (resourceActivity.EditTime.HasValue)
            {
                request.EditedAt = DateTimeHandler.GetISO8601UTCString(resourceActivity.EditTime.Value);
            }
            else
            {
                request.EditedAt = DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }

            // The current resource task, if any, is sent with the edit; when there is none,
            // PerformedTask stays unset.
            var resourceTask = await resourceActivity.GetResourceTask(modelManager, false);
            if (resourceTask != null)
            {
                request.PerformedTask = Mapper.MapFromModel<TimeAndAttendanceServerModel.JsonPerformedResourceTask>(resourceTask);
            }

            var serializedBody = JsonConvert.SerializeObject(request);

            var response = await ServerApi.PutEditResourceActivity(resourceActivity.WorkshiftId, resourceActivity.ObjectId, serializedBody);

            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                // The server's validation message is kept together with ValidationFailure.
                var message = await this.GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied resource activity edit due to: {message}");
                await resourceActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.ValidationFailure, message);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Conflict || response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // Conflict and NotFound are both stored as Conflict with an empty message.
                Logger.Warn(DEBUG_TAG, "Resource activity edit is conflicting with server, edit unsuccessfull");
                await resourceActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Conflict, string.Empty);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Resource activity was edited successfull");
                // A successful edit stores EndedReported, the same state a successful end stores.
                await resourceActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.EndedReported, string.Empty);
            }
            else
            {
                // Unhandled statuses leave the state unchanged.
                Logger.Warn(DEBUG_TAG, "Resource activity was edited unsuccessfull");
            }

            return resourceActivity.CurrentState;
        }

        /// <summary>
        /// Deletes a resource activity the same way client activities are deleted. BadRequest,
        /// Conflict, NotFound and accepted statuses all store Deleted. Any other status leaves the
        /// activity as it was.
        /// </summary>
        internal async Task DeleteResourceActivity(TimeAndAttendanceModel.PerformedResourceActivity resourceActivity, TimeAndAttendanceModel.ModelManager modelManager)
        {
            var response = await ServerApi.DeleteResourceActivity(resourceActivity.WorkshiftId, resourceActivity.ObjectId);

            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                var message = await this.GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied delete ResourceActivity {resourceActivity.ObjectId} due to: {message}");
                // Even when the server refuses the delete, the local activity becomes Deleted, and
                // the refusal message is stored with it.
                await resourceActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Deleted, message);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                Logger.Debug(DEBUG_TAG, $"Server denied delete ResourceActivity {resourceActivity.ObjectId} due to Conflict, marking it deleted anyway");
                await resourceActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Deleted, string.Empty);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                Logger.Debug(DEBUG_TAG, $"Server couldnt find ResourceActivity {resourceActivity.ObjectId} to be deleted, lets mark for deletion in app");
                // A missing activity on the server is marked Deleted locally, just like a
                // successful delete.
                await resourceActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Deleted, string.Empty);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, $"Server delete ResourceActivity {resourceActivity.ObjectId} Successfully");
                await resourceActivity.UpdateWithServerEnd(modelManager, TimeAndAttendanceModel.ActivityState.Deleted, string.Empty);
            }
        }

        #endregion ResourceActivity
    }
}
