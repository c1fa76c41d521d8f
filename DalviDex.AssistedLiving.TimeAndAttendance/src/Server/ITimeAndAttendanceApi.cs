/*
 * HTTP contract for the time-and-attendance server. It covers reads of planned workshifts, planned
 * activities, NFC tags and reference lists; start, end, sign, edit and delete calls for workshifts
 * and activities; and arrival and departure reports for NFC and Bluetooth tags. Every call returns
 * the raw HttpResponseMessage, so the caller checks the status and parses the body itself. Request
 * bodies go in as strings that are already serialized, and the activity write calls name both the
 * workshift and the activity.
 */
using DalviDex.AssistedLiving.Server;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server
{
    public interface ITimeAndAttendanceApi : ICommonAssistedLivingApi
    {
        Task<HttpResponseMessage> GetNFCTags(List<string> organizationsIds);
        Task<HttpResponseMessage> GetPlannedWorkshifts(string resourceId, List<string> organizationIds);
        Task<HttpResponseMessage> GetPlannedWorkshift(string workshiftId);
        Task<HttpResponseMessage> GetPlannedClientActivitiesForClient(string clientId, List<string> organizationIds);
        Task<HttpResponseMessage> GetSpecifiedTimeCategories();
        Task<HttpResponseMessage> GetServices();
        Task<HttpResponseMessage> GetServiceCategories();
        Task<HttpResponseMessage> GetResourceTasks();
        Task<HttpResponseMessage> GetResourceTaskCategories();
        Task<HttpResponseMessage> GetNoteTypes();
        Task<HttpResponseMessage> PutStartWorkshift(string workshiftId, string request);
        Task<HttpResponseMessage> PutEndWorkshift(string workshiftId, string request);
        Task<HttpResponseMessage> PutSignWorkshift(string workshiftId, string request);
        /// <summary>
        /// Client activities and resource activities have matching start, end, edit and delete
        /// calls, and both delete calls send no request body.
        /// </summary>
        Task<HttpResponseMessage> PutStartClientActivity(string workshiftId, string clientActivityId, string request);
        Task<HttpResponseMessage> PutEndClientActivity(string workshiftId, string clientActivityId, string request);
        Task<HttpResponseMessage> PutEditClientActivity(string workshiftId, string clientActivityId, string request);
        Task<HttpResponseMessage> DeleteClientActivity(string workshiftId, string clientActivityId);
        Task<HttpResponseMessage> PutStartResourceActivity(string workshiftId, string resourceActivityId, string request);
        Task<HttpResponseMessage> PutEndResourceActivity(string workshiftId, string resourceActivityId, string request);
        Task<HttpResponseMessage> PutEditResourceActivity(string workshiftId, string resourceActivityId, string request);
        Task<HttpResponseMessage> DeleteResourceActivity(string workshiftId, string resourceActivityId);

        Task<HttpResponseMessage> GetClientsOngoingOrderedServices(string clientId, List<string> organizationIds);

        /// <summary>
        /// Unlike the activity deletes, deleting a workshift sends a request body.
        /// </summary>
        Task<HttpResponseMessage> DeleteWorkshift(string workshiftId, string request);

        /// <summary>
        /// These reports are keyed by tag id alone, with no workshift or activity id, and take the
        /// body as a ready-made string.
        /// </summary>
        Task<HttpResponseMessage> ReportNFCArrived(string nfcId, string jsonReq);
        Task<HttpResponseMessage> ReportNFCWent(string nfcId, string jsonReq);
        Task<HttpResponseMessage> ReportBluetoothTagArrived(string bluetoothTagId, string jsonReq);
        Task<HttpResponseMessage> ReportBluetoothTagWent(string bluetoothTagId, string jsonReq);
    }
}
