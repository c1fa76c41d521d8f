using SharedCore.Logging;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Essential.Network;

using DalviDex.AssistedLiving.Model.User;
using DalviDex.AssistedLiving.Model.Enums;
using DalviDex.AssistedLiving.ServerData;

using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Server.Attribute;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;


namespace DalviDex.AssistedLiving.TimeAndAttendance.Server
{
	public partial class ServerConnection : AbstractAssistedLivingServerConnector<ITimeAndAttendanceApi>
	{
		/// <summary>
		/// Tries to DELETE an activity on the server
		/// </summary>
		/// <param name="clientActivity">Client activity.</param>
		/// <param name="modelManager">Model manager</param>
		public async Task DeleteClientActivity(PerformedClientActivity clientActivity, ModelManager modelManager)
        {
			// Every handled outcome below ends in Deleted; any status not matched and not accepted
			// by VerifyHTTPStatusCode leaves the activity unchanged locally, so the delete can be
			// attempted again.
			var response = await ServerApi.DeleteClientActivity(clientActivity.WorkshiftId, clientActivity.ObjectId);
			// The status checks run before VerifyHTTPStatusCode, so BadRequest, Conflict and
			// NotFound are handled here whatever that method would say about them.
			if (response.StatusCode == HttpStatusCode.BadRequest)
			{
				// A BadRequest still ends in Deleted, but the server's validation message is kept
				// with it instead of an empty string, so the rejection reason is not lost.
				var failureMessage = await GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied delete ClientActivity {clientActivity.ObjectId} due to: {failureMessage}", nameof(DeleteClientActivity));
				await clientActivity.UpdateWithServerEnd(modelManager, ActivityState.Deleted, failureMessage);
            }
			else if (response.StatusCode == HttpStatusCode.Conflict)
			{
				Logger.Debug(DEBUG_TAG, $"Server denied delete ClientActivity {clientActivity.ObjectId} due to Conflict", nameof(DeleteClientActivity));
				// A conflict is treated as final for this activity: it is marked deleted locally
				// with no failure message, the same as a success.
				await clientActivity.UpdateWithServerEnd(modelManager, ActivityState.Deleted, string.Empty);
			}
            else if (response.StatusCode == HttpStatusCode.NotFound)
			{
				// mark this delete as successfull anyway
				Logger.Debug(DEBUG_TAG, $"Server couldnt find ClientActivity {clientActivity.ObjectId} to be deleted", nameof(DeleteClientActivity));
				// A missing activity on the server means the desired end state already holds, so
				// it is marked deleted rather than retried.
				await clientActivity.UpdateWithServerEnd(modelManager, ActivityState.Deleted, string.Empty);
			}
			else if (VerifyHTTPStatusCode(response.StatusCode))
			{
				// update as ok
				Logger.Debug(DEBUG_TAG, $"Server delete ClientActivity {clientActivity.ObjectId} Successfully", nameof(DeleteClientActivity));
				await clientActivity.UpdateWithServerEnd(modelManager, ActivityState.Deleted, string.Empty);
			}
        }

		/// <summary>
		/// Tries to DELETE a resource activity on the server
		/// </summary>
		/// <param name="resourceActivity">Resource activity.</param>
        /// <param name="modelManager">Model manager</param>
        public async Task DeleteResourceActivity(PerformedResourceActivity resourceActivity, ModelManager modelManager)
		{
			// Same outcome mapping as DeleteClientActivity: only unmatched, unaccepted statuses
			// leave the resource activity untouched for a later attempt.
			var response = await ServerApi.DeleteResourceActivity(resourceActivity.WorkshiftId, resourceActivity.ObjectId);
			if (response.StatusCode == HttpStatusCode.BadRequest)
			{
				// The validation message is stored with the Deleted state so the server's reason
				// for rejecting remains visible.
				var failureMessage = await GetValidationFailureMessage(response);
				Logger.Debug(DEBUG_TAG, $"Server denied delete ResourceActivity {resourceActivity.ObjectId} due to: {failureMessage}", nameof(DeleteResourceActivity));
				await resourceActivity.UpdateWithServerEnd(modelManager, ActivityState.Deleted, failureMessage);
			}
			else if (response.StatusCode == HttpStatusCode.Conflict)
			{
				// update as deleted instead anyway
                Logger.Debug(DEBUG_TAG, $"Server denied delete ResourceActivity {resourceActivity.ObjectId} due to Conflict, marking it deleted anyway", nameof(DeleteResourceActivity));
                await resourceActivity.UpdateWithServerEnd(modelManager, ActivityState.Deleted, string.Empty);
			}
			else if (response.StatusCode == HttpStatusCode.NotFound)
			{
				// mark this delete as successfull anyway
				Logger.Debug(DEBUG_TAG, $"Server couldnt find ResourceActivity {resourceActivity.ObjectId} to be deleted, lets mark for deletion in app", nameof(DeleteResourceActivity));
				await resourceActivity.UpdateWithServerEnd(modelManager, ActivityState.Deleted, string.Empty);
            }
			else if (VerifyHTTPStatusCode(response.StatusCode))
			{
				// update as ok
				Logger.Debug(DEBUG_TAG, $"Server delete ResourceActivity {resourceActivity.ObjectId} Successfully", nameof(DeleteResourceActivity));
				await resourceActivity.UpdateWithServerEnd(modelManager, ActivityState.Deleted, string.Empty);
			}
		}

		/// <summary>
		/// Tries to DELETE workshift on the server
		/// </summary>
		/// <param name="workshift">workshift.</param>
		/// <param name="modelManager">Model manager</param>
		public async Task DeleteWorkshift(PerformedWorkshift workshift, ModelManager modelManager)
		{
			// The workshift id travels twice, in the route argument and in the serialized body.
			var body = new Server.Request.JsonDeleteWorkshiftRequest()
			{
				WorkshiftId = workshift.ObjectId
			};
			var serializedText = JsonConvert.SerializeObject(body);

			// As with activities, BadRequest, Conflict, NotFound and accepted statuses all mark
			// the workshift Deleted; any other status leaves it as it was.
			var response = await ServerApi.DeleteWorkshift(workshift.ObjectId, serializedText);
			if (response.StatusCode == HttpStatusCode.BadRequest)
			{
				// Only the BadRequest branch records a failure message on the workshift; the other
				// Deleted branches pass an empty string.
				var failureMessage = await GetValidationFailureMessage(response);
				Logger.Debug(DEBUG_TAG, $"Server denied delete workshift {workshift.ObjectId} due to: {failureMessage}", nameof(DeleteWorkshift));
				await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Deleted, failureMessage);
			}
			else if (response.StatusCode == HttpStatusCode.Conflict)
			{
				// update as deleted instead anyway
				Logger.Debug(DEBUG_TAG, $"Server denied delete workshift {workshift.ObjectId} due to Conflict", nameof(DeleteWorkshift));
				await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Deleted, string.Empty);
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
			{
				// mark this delete as successfull anyway
				Logger.Debug(DEBUG_TAG, $"Server couldnt find workshift {workshift.ObjectId} to be deleted", nameof(DeleteWorkshift));
				await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Deleted, string.Empty);
			}
			else if (VerifyHTTPStatusCode(response.StatusCode))
			{
				// update as ok
				Logger.Debug(DEBUG_TAG, $"Server delete workshift {workshift.ObjectId} Successfully", nameof(DeleteWorkshift));
				await workshift.UpdateWithServerEnd(modelManager, WorkshiftState.Deleted, string.Empty);
			}
		}

		/// <summary>
		/// Submit the report
		/// </summary>
		/// <param name="report">Report</param>
		/// <returns>Task</returns>
		internal async Task<bool> SubmitReport(DalviDex.AssistedLiving.Model.Reports.Report report)
		{
            HttpResponseMessage response;
            System.Net.HttpStatusCode statusCode;
            // The order of these type tests matters only if one report type derives from another;
            // the first matching branch decides which endpoint receives the report.
            if (report is Model.Reports.ArrivedNfcReport arrivedNfcReport)
            {
                var nfcId = arrivedNfcReport.NFCId;
                // The mapper result is serialized by hand and sent with the tag id, which also
                // selects the server route.
                var body = Mapper.MapFromModel<Server.Request.JsonArrivedNfcReportRequest>(arrivedNfcReport, null);
                var json = JsonConvert.SerializeObject(body);
                response = await ServerApi.ReportNFCArrived(nfcId, json);
                statusCode = response.StatusCode;
            }
            else if (report is Model.Reports.WentNfcReport wentNfcReport)
			{
				var nfcId = wentNfcReport.NFCId;
				var body = Mapper.MapFromModel<Server.Request.JsonWentNfcReportRequest>(wentNfcReport, null);
				var json = JsonConvert.SerializeObject(body);
				response = await ServerApi.ReportNFCWent(nfcId, json);
				statusCode = response.StatusCode;
            }
            else if (report is Model.Reports.ArrivedBluetoothTagReport arrivedBluetoothTagReport)
            {
                var bluetoothTagId = arrivedBluetoothTagReport.BluetoothTagId;
                var body = Mapper.MapFromModel<Server.Request.JsonArrivedBluetoothTagReportRequest>(arrivedBluetoothTagReport, null);
                var json = JsonConvert.SerializeObject(body);
				response = await ServerApi.ReportBluetoothTagArrived(bluetoothTagId, json);
				statusCode = response.StatusCode;
            }
            else if (report is Model.Reports.WentBluetoothTagReport wentBluetoothTagReport)
            {
                var bluetoothTagId = wentBluetoothTagReport.BluetoothTagId;
                var body = Mapper.MapFromModel<Server.Request.JsonWentBluetoothTagReportRequest>(wentBluetoothTagReport, null);
                var json = JsonConvert.SerializeObject(body);
				response = await ServerApi.ReportBluetoothTagWent(bluetoothTagId, json);
				statusCode = response.StatusCode;
            }
            else
            {
                // Any report type without a branch here throws instead of returning false, so
                // callers must handle NotSupportedException separately from a failed submit.
                throw new NotSupportedException($"{report.GetType()} rapporttypen hanteras inte");
            }

            // Only the status code decides the result; the response body is not read, and a false
            // return gives the caller no reason for the failure.
            if (VerifyHTTPStatusCode(statusCode))
            {
                Logger.Debug(DEBUG_TAG, "SubmitReport was successfull", nameof(SubmitReport));
                return true;
            }

            Logger.Debug(DEBUG_TAG, "SubmitReport was unsuccessfull --------------", nameof(SubmitReport));
            return false;
        }
    }
}
