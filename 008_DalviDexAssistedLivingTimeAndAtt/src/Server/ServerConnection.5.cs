using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedCore.Helpers;
using SharedCore.Models;
using SharedCore.Server;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server
{
    public partial class ServerConnection : AbstractAssistedLivingServerConnector<ITimeAndAttendanceApi>
    {
        /// <summary>
        /// Builds the end-of-visit request from the local client activity, sends it to the server
        /// and stores the outcome; returns the activity's state after any update.
        /// </summary>
        public async Task<ActivityState> EndClientActivity(PerformedClientActivity clientActivity, ModelManager modelManager)
        {
            var request = new JsonEndClientActivityRequest()
            {
                ProvidedServices = new List<TimeAndAttendance.Server.Model.JsonProvidedService>(),
                SpecifiedTimes = new List<TimeAndAttendance.Server.Model.JsonSpecifiedTime>(),
                Notes = new List<TimeAndAttendance.Server.Model.JsonNote>()
            };

            // Only one receipt field is filled, chosen by the receipt type; any other type sends
            // the request without a receipt id.
            if (clientActivity.EndActivityReceiptType == AssistedLiving.DigitalKey.Model.RenritoObjectType.DigitalLock)
            {
                request.LockId = clientActivity.EndActivityReceiptDeviceId;
            }
            else if (clientActivity.EndActivityReceiptType == AssistedLiving.DigitalKey.Model.RenritoObjectType.NFCTag)
            {
                request.NFCTag = clientActivity.EndActivityReceiptDeviceId;
            }
            else if (clientActivity.EndActivityReceiptType == AssistedLiving.DigitalKey.Model.RenritoObjectType.QRCode)
            {
                request.QRCode = clientActivity.EndActivityReceiptDeviceId;
            }
            else if (clientActivity.EndActivityReceiptType == AssistedLiving.DigitalKey.Model.RenritoObjectType.BluetoothTag)
            {
                request.BluetoothTag = clientActivity.EndActivityReceiptDeviceId;
            }

            if (clientActivity.EndTime != null)
            {
                // EndTime and EndedAt always carry the same value.
                request.EndTime = SharedCore.Helpers.DateTimeHandler.GetISO8601UTCString(clientActivity.EndTime.Value);
                request.EndedAt = SharedCore.Helpers.DateTimeHandler.GetISO8601UTCString(clientActivity.EndTime.Value);
            }
            else
            {
                // Without a local end time, DateTime.MinValue is sent in both end fields rather
                // than leaving them out.
                request.EndTime = SharedCore.Helpers.DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
                request.EndedAt = SharedCore.Helpers.DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }

            request.DoubleManned = clientActivity.IsDoubleManned;

            // Notes, provided services and specified times are added in this order; empty
            // collections still go out as empty lists because they are created up front.
            var notes = await clientActivity.GetNotes(modelManager, false);
            foreach (ActivityNote note in notes)
            {
                request.Notes.Add(this.Mapper.MapFromModel<TimeAndAttendance.Server.Model.JsonNote>(note));
            }

            var services = await clientActivity.GetProvidedServices(modelManager, false);
            foreach (ProvidedService service in services)
            {
                request.ProvidedServices.Add(this.Mapper.MapFromModel<TimeAndAttendance.Server.Model.JsonProvidedService>(service));
            }

            var specifiedTimes = await clientActivity.GetSpecifiedTimes(modelManager, false);
            foreach (PerformedSpecifiedTime specTime in specifiedTimes)
            {
                request.SpecifiedTimes.Add(this.Mapper.MapFromModel<TimeAndAttendance.Server.Model.JsonSpecifiedTime>(specTime));
            }

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            var response = await ((ITimeAndAttendanceApi)this.ServerApi).PutEndClientActivity(clientActivity.WorkshiftId, clientActivity.ObjectId, json);
            // BadRequest, Conflict and NotFound are checked before the general success check, so
            // each gets its own stored state.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // The server's validation message is stored with the activity so the rejection
                // reason is kept locally.
                string errorMessage = await this.GetValidationFailureMessage(response);
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, string.Format("Server denied client activity end due to: {0}", errorMessage), "EndClientActivity", 456);
                await clientActivity.UpdateWithServerEnd(modelManager, ActivityState.ValidationFailure, errorMessage);
            }
            else if (response.StatusCode == HttpStatusCode.Conflict)
            {
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, "Client activity end is conflicting with server, end unsuccessfull", null, "EndClientActivity", 461);
                await clientActivity.UpdateWithServerEnd(modelManager, ActivityState.Conflict, String.Empty);
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, String.Format("Server reporting NotFound Ending ClientActivity {0} or Workshift {1} is proberly not found on server, end unsuccessfull", clientActivity.ObjectId, clientActivity.WorkshiftId), null, "EndClientActivity", 466);
                // NotFound is stored as Conflict, so the local record is marked as conflicting
                // when the server has no matching activity or workshift.
                await clientActivity.UpdateWithServerEnd(modelManager, ActivityState.Conflict, String.Empty);
            }
            else if (this.VerifyHTTPStatusCode(response.StatusCode) == true)
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Client activity was ended successfull", "EndClientActivity", 471);
                await clientActivity.UpdateWithServerEnd(modelManager, ActivityState.EndedReported, String.Empty);
            }
            else
            {
                // Any other non-success status leaves the activity state untouched, so it keeps
                // its current state and is returned as is.
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, "Client activity was ended unsuccessfull", null, "EndClientActivity", 476);
            }

            return clientActivity.CurrentState;
        }

        /// <summary>
        /// Sends the end of a resource activity, with the performed task when one exists, and
        /// stores the server's outcome.
        /// </summary>
        public async Task<ActivityState> EndResourceActivity(PerformedResourceActivity resourceActivity, ModelManager modelManager)
        {
            var request = new JsonEndResourceActivityRequest();

            if (resourceActivity.EndTime != null)
            {
                request.EndTime = SharedCore.Helpers.DateTimeHandler.GetISO8601UTCString(resourceActivity.EndTime.Value);
                request.EndedAt = SharedCore.Helpers.DateTimeHandler.GetISO8601UTCString(resourceActivity.EndTime.Value);
            }
            else
            {
                // Without a local end time, DateTime.MinValue is sent in both end fields rather
                // than leaving them out.
                request.EndTime = SharedCore.Helpers.DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
                request.EndedAt = SharedCore.Helpers.DateTimeHandler.GetISO8601UTCString(DateTime.MinValue.ToUniversalTime());
            }

            var resourceTask = await resourceActivity.GetResourceTask(modelManager, false);
            // With no resource task, PerformedTask is left unset in the request.
            if (resourceTask != null)
            {
                request.PerformedTask = this.Mapper.MapFromModel<TimeAndAttendance.Server.Model.JsonPerformedResourceTask>(resourceTask);
            }

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            var response = await ((ITimeAndAttendanceApi)this.ServerApi).PutEndResourceActivity(resourceActivity.WorkshiftId, resourceActivity.ObjectId, json);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                string errorMessage = await this.GetValidationFailureMessage(response);
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, string.Format("Server denied resource activity end due to: {0}", errorMessage), "EndResourceActivity", 662);
                await resourceActivity.UpdateWithServerEnd(modelManager, ActivityState.ValidationFailure, errorMessage);
            }
            else if (response.StatusCode == HttpStatusCode.Conflict)
            {
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, "Resource activity end is conflicting with server, end unsuccessfull", null, "EndResourceActivity", 667);
                await resourceActivity.UpdateWithServerEnd(modelManager, ActivityState.Conflict, String.Empty);
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // Unlike the client activity path, NotFound here only logs and leaves the resource
                // activity state unchanged, so the returned state is whatever it was before the
                // call.
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, String.Format("Server reporting NotFound Ending ClientActivity {0} or Workshift {1} is proberly not found on server, end unsuccessfull", resourceActivity.ObjectId, resourceActivity.WorkshiftId), null, "EndResourceActivity", 671);
            }
            else if (this.VerifyHTTPStatusCode(response.StatusCode) == true)
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Resource activity was ended successfull", "EndResourceActivity", 674);
                await resourceActivity.UpdateWithServerEnd(modelManager, ActivityState.EndedReported, String.Empty);
            }
            else
            {
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, "Resource activity was ended unsuccessfull", null, "EndResourceActivity", 679);
            }

            return resourceActivity.CurrentState;
        }

        /// <summary>
        /// Reports a workshift start to the server and records the outcome on the workshift;
        /// returns the workshift's state afterwards.
        /// </summary>
        private async Task<WorkshiftState> StartWorkshift(PerformedWorkshift workshift, ModelManager modelManager)
        {
            TimeAndAttendance.Server.Request.JsonStartWorkShiftRequest request = new TimeAndAttendance.Server.Request.JsonStartWorkShiftRequest();

            // The start uses the non-UTC ISO 8601 formatter, while the activity end times use the
            // UTC one.
            request.StartTime = SharedCore.Helpers.DateTimeHandler.GetISO8601String(workshift.StartTime);
            request.StartedAt = SharedCore.Helpers.DateTimeHandler.GetISO8601String(workshift.StartTime);

            //Location for storage
            string startLocation = workshift.StartLocation;
            request.Location = startLocation;

            //Actual receipt
            if (workshift.ReceiptType == AssistedLiving.DigitalKey.Model.RenritoObjectType.DigitalLock)
            {
                request.LockId = workshift.ReceiptDeviceId;
            }
            else if (workshift.ReceiptType == AssistedLiving.DigitalKey.Model.RenritoObjectType.NFCTag)
            {
                request.NFCTag = workshift.ReceiptDeviceId;
            }
            else if (workshift.ReceiptType == AssistedLiving.DigitalKey.Model.RenritoObjectType.QRCode)
            {
                request.QRCode = workshift.ReceiptDeviceId;
            }
            else if (workshift.ReceiptType == AssistedLiving.DigitalKey.Model.RenritoObjectType.BluetoothTag)
            {
                request.BluetoothTag = workshift.ReceiptDeviceId;
            }

            var startJson = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            var response = await ((ITimeAndAttendanceApi)this.ServerApi).PostStartWorkshift(startJson);

            // A BadRequest stores the server's validation message on the workshift.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                string errorMessage = await this.GetValidationFailureMessage(response);
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, string.Format("Server denied workshift start due to: {0}", errorMessage), "StartWorkshift", 714);
                await workshift.UpdateWithServerStart(modelManager, WorkshiftState.ValidationFailure, errorMessage);
            }
            else if (response.StatusCode == HttpStatusCode.Conflict)
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Workshift start is conflicting with server", "StartWorkshift", 719);
                await workshift.UpdateWithServerStart(modelManager, WorkshiftState.Conflict, String.Empty);
            }
            else if (this.VerifyHTTPStatusCode(response.StatusCode) == true)
            {
                SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Workshift was started successfull", "StartWorkshift", 724);
                try
                {
                    // Any failure while reading or parsing the response still marks the start as
                    // reported, because the server already accepted it with a success code; only
                    // the state update depends on this block.
                    request = this.DeserializeResult<TimeAndAttendance.Server.Request.JsonStartWorkShiftRequest>(startJson);
                    string responseString = await response.Content.ReadAsStringAsync();
                    var jsonResponse = this.DeserializeResult<Response.JsonStartWorkShiftResponse>(responseString);

                    // The double-manned flag from the response is read but not stored on the
                    // workshift here.
                    Boolean isDoubleManned = jsonResponse.IsDoubleManned;
                    // The reported state is set here only when the workshift is still waiting for
                    // sync, so a state changed meanwhile is left as it is.
                    if (workshift.CurrentState == WorkshiftState.WaitingForSync)
                    {
                        await workshift.UpdateWithServerStart(modelManager, WorkshiftState.StartedReported, String.Empty);
                    }
                }
                catch (System.ArgumentNullException ex)
                {
                    // Parsed json string was null, can't recover anything
                    await workshift.UpdateWithServerStart(modelManager, WorkshiftState.StartedReported, String.Empty);
                    SharedCore.Logging.Logger.Warn(DEBUG_TAG, "The Json string we got from server was null", ex, "StartWorkshift", 745);
                }
                catch (Newtonsoft.Json.JsonSerializationException ex)
                {
                    // Json string we got is invalid, can't recover anything
                    await workshift.UpdateWithServerStart(modelManager, WorkshiftState.StartedReported, String.Empty);
                    SharedCore.Logging.Logger.Warn(DEBUG_TAG, "The Json string we got from server could not be parsed", ex, "StartWorkshift", 749);
                }
                catch (System.ObjectDisposedException ex)
                {
                    // encapsulated Stream was closed before we could get all data
                    await workshift.UpdateWithServerStart(modelManager, WorkshiftState.StartedReported, String.Empty);
                    SharedCore.Logging.Logger.Warn(DEBUG_TAG, "The Json string was already closed when readcontentasstring was called, we can't read it", ex, "StartWorkshift", 753);
                }
            }
            else
            {
                // Other failure statuses leave the workshift state unchanged.
                SharedCore.Logging.Logger.Warn(DEBUG_TAG, "Workshift was started unsuccessfull", null, "StartWorkshift", 758);
            }

            return workshift.CurrentState;
        }
    }
}
