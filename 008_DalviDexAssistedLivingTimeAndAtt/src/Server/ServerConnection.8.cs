using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Manager;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Server.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Manager;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Session;
using DalviDex.AssistedLiving.TimeAndAttendance.Settings;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Manager;
using SharedCore.Server;
using SharedCore.Server.Session;
using SharedCore.Settings.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Settings.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server
{
    public partial class ServerConnection : AbstractAssistedLivingServerConnector<ITimeAndAttendanceApi>
    {
        #region Client Activity
        public async Task<ActivityState> StartClientActivity(PerformedClientActivity clientActivity, ModelManager modelManager)
        {
            JsonStartClientActivityRequest requestJsonObject = new JsonStartClientActivityRequest();
            requestJsonObject.ClientId = clientActivity.ClientId;
            requestJsonObject.OrganizationId = clientActivity.OrganizationId;
            requestJsonObject.PlannedActivityId = clientActivity.PlannedId;
            // At most one of LockId, NFCTag, QRCode or BluetoothTag is filled, chosen by how the
            // start was confirmed; for any other receipt type none of them is sent.
            if(clientActivity.StartActivityReceiptType == RenritoObjectType.DoorKey)
            {
                requestJsonObject.LockId = clientActivity.StartActivityReceiptDeviceId;
            }
            else if (clientActivity.StartActivityReceiptType == RenritoObjectType.NFCTag)
            {
                requestJsonObject.NFCTag = clientActivity.StartActivityReceiptDeviceId;
            }
            else if (clientActivity.StartActivityReceiptType == RenritoObjectType.QRCode)
            {
                requestJsonObject.QRCode = clientActivity.StartActivityReceiptDeviceId;
            }
            else if (clientActivity.StartActivityReceiptType == RenritoObjectType.BluetoothTag)
            {
                requestJsonObject.BluetoothTag = clientActivity.StartActivityReceiptDeviceId;
            }
            // StartTime and StartedAt always carry the same value. When no start time was
            // recorded, DateTime.MinValue in UTC is sent as a placeholder so both fields are never
            // missing.
            if (clientActivity.StartTime != null)
            {
                requestJsonObject.StartTime = clientActivity.StartTime.Value.GetISO8601UTCString();
                requestJsonObject.StartedAt = clientActivity.StartTime.Value.GetISO8601UTCString();
            }
            else
            {
                requestJsonObject.StartTime = DateTime.MinValue.ToUniversalTime().GetISO8601UTCString();
                requestJsonObject.StartedAt = DateTime.MinValue.ToUniversalTime().GetISO8601UTCString();
            }
            String json = JsonConvert.SerializeObject(requestJsonObject);
            HttpResponseMessage response = await ServerApi.PutStartClientActivity(clientActivity.WorkshiftId, clientActivity.ObjectId, json);
            //#345 Edge Case no internet till activity end, need to set reported to false as well otherwise activity end wont be send and synced to server
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                Logger.Warn(DEBUG_TAG,"Client activity start, server is reporting NotFound most likely the workshift hasnt been started correct, remarking workshift as NOT reported");
                // NotFound is read as the server not knowing the workshift yet, so the fix is made
                // on the local workshift record rather than on the activity.
                PerformedWorkshift workshift = await modelManager.GetWorkshiftById(clientActivity.WorkshiftId);
                if(workshift != null)
                {
                    // Marking the workshift start as not reported lets it be sent again; the
                    // activity itself is not updated, so its start is also retried later instead
                    // of being lost.
                    workshift.StartReported = false;
                    await modelManager.StoreWorkshift(workshift);
                }
                else
                {
                    Logger.Warn(DEBUG_TAG, $"Workshift {clientActivity.WorkshiftId} for ClientActivity {clientActivity.ObjectId} was not found, this is serious");
                }
            }
            //#128 for dataconflicts backend will still return 400 as its not easy to retrieve real conflict status
            else if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Conflict)
            {
                // BadRequest and Conflict on a client activity start are handled like a success,
                // so the activity moves past its start state and its end can still be reported
                // even though the server refused the start.
                Logger.Warn(DEBUG_TAG, $"Client activity was NOT started successfull, status is: {response.StatusCode} treating this as success to allow user to end");
                await clientActivity.UpdateWithServerStart(modelManager);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Client activity was started successfull");
                //activity should now be active meaning only end can be reported
                await clientActivity.UpdateWithServerStart(modelManager);
            }
            else
            {
                Logger.Warn(DEBUG_TAG, "Client activity was started unsuccessfull");
            }
            // Returns the state held in memory after any update above; when no branch updated it,
            // this is the state passed in, so a failed call leaves the activity as it was and the
            // caller can send it again.
            return clientActivity.CurrentState;
        }
        #endregion

        #region Resource Activity

        public async Task<ActivityState> StartResourceActivity(PerformedResourceActivity resourceActivity, ModelManager modelManager)
        {
            JsonStartResourceActivityRequest requestJsonObject = new JsonStartResourceActivityRequest();
            requestJsonObject.OrganizationId = resourceActivity.OrganizationId;
            requestJsonObject.PlannedActivityId = resourceActivity.PlannedId;
            // Same rule as for client activities: both time fields get the same value, and
            // DateTime.MinValue in UTC is used when no start time exists.
            if (resourceActivity.StartTime != null)
            {
                requestJsonObject.StartTime = resourceActivity.StartTime.Value.GetISO8601UTCString();
                requestJsonObject.StartedAt = resourceActivity.StartTime.Value.GetISO8601UTCString();
            }
            else
            {
                requestJsonObject.StartTime = DateTime.MinValue.ToUniversalTime().GetISO8601UTCString();
                requestJsonObject.StartedAt = DateTime.MinValue.ToUniversalTime().GetISO8601UTCString();
            }
            String json = JsonConvert.SerializeObject(requestJsonObject);
            HttpResponseMessage response = await ServerApi.PutStartResourceActivity(resourceActivity.WorkshiftId, resourceActivity.ObjectId, json);
            //#345 Edge Case no internet till activity end, need to set reported to false as well otherwise activity end wont be send and synced to server
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                Logger.Warn(DEBUG_TAG, "Resource activity start, server is reporting NotFound most likely the workshift hasnt been started correct, remarking workshift as NOT reported");
                PerformedWorkshift workshift = await modelManager.GetWorkshiftById(resourceActivity.WorkshiftId);
                if (workshift != null)
                {
                    workshift.StartReported = false;
                    await modelManager.StoreWorkshift(workshift);
                }
                else
                {
                    // The workshift is missing from the local store as well, so nothing can be
                    // marked for resend; only the warning is left.
                    Logger.Warn(DEBUG_TAG, $"Workshift {resourceActivity.WorkshiftId} for ClientActivity {resourceActivity.ObjectId} was not found, this is serious");
                }
            }
            //#128 for dataconflicts backend will still return 400 as its not easy to retrieve real conflict status
            else if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Conflict || VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Resource activity was started successfull");
                //activity should now be active meaning only end can be reported
                await resourceActivity.UpdateWithServerStart(modelManager);
            }
            else
            {
                Logger.Warn(DEBUG_TAG, "Resource activity was started unsuccessfull");
            }
            return resourceActivity.CurrentState;
        }
        #endregion

        #region Start Workshift        

        public async Task<WorkshiftState> StartWorkshift(PerformedWorkshift workshift, ModelManager modelManager)
        {
            JsonStartWorkshiftRequest requestJsonObject = new JsonStartWorkshiftRequest();
            // The device id comes from the shared core settings, not from the workshift, so every
            // start sent from this device carries the same id.
            requestJsonObject.DeviceId = settingsManager.GetCoreSetting<string>(SharedSettingTypes.DeviceId);
            requestJsonObject.OrganizationId = workshift.OrganizationId;
            //#137 we need to update start time here
            requestJsonObject.StartTime = workshift.StartTime.GetISO8601UTCString();
            requestJsonObject.PlannedWorkShiftId = workshift.PlannedId;
            requestJsonObject.ResourceId = workshift.ResourceId;
            String json = JsonConvert.SerializeObject(requestJsonObject);

            HttpResponseMessage response = await ServerApi.PutStartWorkshift(workshift.ObjectId, json);
            //#128 for dataconflicts backend will still return 400 as its not easy to retrieve real conflict status
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var contentJson = await response.Content.ReadAsStringAsync();
                // A body that cannot be read as validation failures gives an empty response
                // object, so the loop below gives an empty failure text rather than throwing.
                JsonValidationFailuresResponse jsonFailures = JsonHelper.DeserializeObject<JsonValidationFailuresResponse>(contentJson) ?? new JsonValidationFailuresResponse();
                String failures = String.Empty;
                // Messages are gathered one per line and a message is skipped when its text
                // already appears in the string, so repeated failures show once. With "A", "A",
                // "B" the result is "A\nB\n".
                foreach (var failure in jsonFailures.ValidationFailures)
                {
                    if (!failures.Contains(failure.Message))
                        failures +=  failure.Message + Environment.NewLine;
                }
                Logger.Debug(DEBUG_TAG, $"Server denied workshift start due to: {failures}");
                await workshift.UpdateWithServerStart(modelManager, WorkshiftState.ValidationFailure, failures);
            }
            else if (response.StatusCode == HttpStatusCode.Conflict)
            {
                Logger.Warn(DEBUG_TAG, "Workshift start is conflicting with server, start unsuccessfull");
                await workshift.UpdateWithServerStart(modelManager, WorkshiftState.Conflict);
            }
            else if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Workshift was started successfull");
                //Workshift was already marked ongoing, mark that as reported for retry otherwise the next send wont be permited
                if (workshift.State == WorkshiftState.Ongoing)
                {
                    await workshift.UpdateWithServerStart(modelManager, WorkshiftState.OngoingReported);
                }
                else
                {
                    await workshift.UpdateWithServerStart(modelManager, workshift.State);
                }
            }
            else
            {
                Logger.Warn(DEBUG_TAG, "Workshift was started unsuccessfull");
            }
            return workshift.State;
        }
        #endregion
    }
}
