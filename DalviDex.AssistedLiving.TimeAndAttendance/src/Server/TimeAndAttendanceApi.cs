/*
 * Builds the REST calls of the time and attendance service. Each method composes a URL under the
 * version 2 base address, picks the HTTP method, and hands body, query string and headers to the
 * shared rest client, returning its task unawaited. GET methods read reference and planning data.
 * PUT methods move work shifts and client or resource activities through start, end, sign and edit
 * steps, DELETE methods remove them, and POST methods report tag arrivals and departures. No
 * method inspects the response; callers such as SubmitReport judge the status code.
 */
using System;  
using System.Net.Http;  
using System.Text;  
using System.Threading.Tasks;

using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server  
{  
  public class TimeAndAttendanceApi : AbstractAssistedLivingApi, ITimeAndAttendanceApi  
  {  
    protected override string DEBUG_TAG => "TimeAndAttendanceApi";  
    /// <summary>
    /// The organization list becomes the query string through GetOrganizationParameters, which is
    /// shared with the other organization-filtered calls.
    /// </summary>
    public Task<HttpResponseMessage> GetNFCTags(System.Collections.Generic.List<string> organizationsIds)  
    {  
      // The same trailing arguments, true and 60, are passed by every method in this class.
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + "/NFCTags", HttpMethod.Get, string.Empty, GetOrganizationParameters(organizationsIds), GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> GetPlannedWorkshifts(string resourceId, System.Collections.Generic.List<string> organizationIds)  
    {  
      // The query is built by hand rather than with GetOrganizationParameters. For resourceId r1
      // and organizations a and b, it yields ?resourceId=r1&organizationId=a&organizationId=b. An
      // empty list leaves only the resource filter, and a null list throws NullReferenceException
      // in the loop.
      StringBuilder parameters = new StringBuilder($"?resourceId={resourceId}");  
      foreach (var id in organizationIds)  
      {  
        parameters.Append($"&organizationId={id}");  
      }  
      // The hand-built string is passed as the query argument, with an empty body.
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/PlannedWorkshifts", HttpMethod.Get, string.Empty, parameters.ToString(), GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> GetPlannedWorkshift(string workshiftId)  
    {  
      // Fetches one shift by id; the id is placed in the path without parsing, unlike the
      // WorkShifts PUT calls.
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/PlannedWorkShifts/{workshiftId}", HttpMethod.Get, string.Empty, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> GetPlannedClientActivitiesForClient(string clientId, System.Collections.Generic.List<string> organizationIds)  
    {  
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/Clients/{clientId}/PlannedActivities", HttpMethod.Get, string.Empty, GetOrganizationParameters(organizationIds), GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> GetSpecifiedTimeCategories()  
    {  
      // This and the following GETs up to GetNoteTypes take no filters and send an empty body and
      // an empty query string.
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/SpecifiedTimeCategories", HttpMethod.Get, string.Empty, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> GetServices()  
    {  
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/Services", HttpMethod.Get, string.Empty, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> GetServiceCategories()  
    {  
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/ServiceCategories", HttpMethod.Get, string.Empty, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> GetResourceTasks()  
    {  
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/Tasks", HttpMethod.Get, string.Empty, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> GetResourceTaskCategories()  
    {  
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/TaskCategories", HttpMethod.Get, string.Empty, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> GetNoteTypes()  
    {  
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/NoteTypes", HttpMethod.Get, string.Empty, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> PutStartWorkshift(string workshiftId, string request)  
    {  
      // Guid.Parse throws before any request is made if the id is null or not a GUID. ToString
      // writes the id back in lowercase hyphenated form, so ids in other accepted layouts, such as
      // braces or uppercase, reach the server normalized.
      Guid workshift = Guid.Parse(workshiftId);  
      var absUrl = $"/WorkShifts/{workshift.ToString()}/Start";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Put, request, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> PutEndWorkshift(string workshiftId, string request)  
    {  
      Guid workshift = Guid.Parse(workshiftId);  
      var absUrl = $"/WorkShifts/{workshift.ToString()}/End";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Put, request, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> PutSignWorkshift(string workshiftId, string request)  
    {  
      // Signing uses the same parse and URL pattern as start and end, differing only in the last
      // path segment.
      Guid workshift = Guid.Parse(workshiftId);  
      var absUrl = $"/WorkShifts/{workshift.ToString()}/Sign";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Put, request, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> DeleteWorkshift(string workshiftId, string request)  
    {  
      // Unlike the PUT calls, the id is not parsed, so it is sent as given, and the request body
      // is carried on the DELETE.
      var absUrl = $"/WorkShifts/{workshiftId}";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Delete, request, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> PutStartClientActivity(string workshiftId, string clientActivityId, string request)  
    {  
      // Both ids are parsed, so either one being malformed throws before the request; the
      // workshift id is checked first.
      Guid workshift = Guid.Parse(workshiftId);  
      Guid clientActivity = Guid.Parse(clientActivityId);  
      var absUrl = $"/WorkShifts/{workshift.ToString()}/ClientActivities/{clientActivity.ToString()}/Start";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Put, request, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> PutEndClientActivity(string workshiftId, string clientActivityId, string request)  
    {  
      Guid workshift = Guid.Parse(workshiftId);  
      Guid clientActivity = Guid.Parse(clientActivityId);  
      var absUrl = $"/WorkShifts/{workshift.ToString()}/ClientActivities/{clientActivity.ToString()}/End";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Put, request, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> PutEditClientActivity(string workshiftId, string clientActivityId, string request)  
    {  
      Guid workshift = Guid.Parse(workshiftId);  
      Guid clientActivity = Guid.Parse(clientActivityId);  
      var absUrl = $"/WorkShifts/{workshift.ToString()}/ClientActivities/{clientActivity.ToString()}/Edit";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Put, request, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> DeleteClientActivity(string workshiftId, string clientActivityId)  
    {  
      // Takes no body and, like DeleteWorkshift, uses the ids unparsed.
      var absUrl = $"/WorkShifts/{workshiftId}/ClientActivities/{clientActivityId}";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Delete, string.Empty, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> PutStartResourceActivity(string workshiftId, string resourceActivityId, string request)  
    {  
      // Resource activities follow the client activity scheme under a ResourceActivities segment,
      // with the same parsing of both ids.
      Guid workshift = Guid.Parse(workshiftId);  
      Guid resourceActivity = Guid.Parse(resourceActivityId);  
      var absUrl = $"/WorkShifts/{workshift.ToString()}/ResourceActivities/{resourceActivity.ToString()}/Start";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Put, request, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> PutEndResourceActivity(string workshiftId, string resourceActivityId, string request)  
    {  
      Guid workshift = Guid.Parse(workshiftId);  
      Guid resourceActivity = Guid.Parse(resourceActivityId);  
      var absUrl = $"/WorkShifts/{workshift.ToString()}/ResourceActivities/{resourceActivity.ToString()}/End";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Put, request, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> PutEditResourceActivity(string workshiftId, string resourceActivityId, string request)  
    {  
      Guid workshift = Guid.Parse(workshiftId);  
      Guid resourceActivity = Guid.Parse(resourceActivityId);  
      var absUrl = $"/WorkShifts/{workshift.ToString()}/ResourceActivities/{resourceActivity.ToString()}/Edit";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Put, request, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> DeleteResourceActivity(string workshiftId, string resourceActivityId)  
    {  
      // Same unparsed path and empty body as DeleteClientActivity.
      var absUrl = $"/WorkShifts/{workshiftId}/ResourceActivities/{resourceActivityId}";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Delete, string.Empty, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> GetClientsOngoingOrderedServices(string clientId, System.Collections.Generic.List<string> organizationIds)  
    {  
      // Ongoing ordered services of a client are read from its Associations/Services path,
      // filtered by the organization query.
      var absUrl = $"/Clients/{clientId}/Associations/Services";  
      return restClient.DoRequest(GetBaseUrl(ApiVersion.V2) + absUrl, HttpMethod.Get, string.Empty, GetOrganizationParameters(organizationIds), GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> ReportNFCArrived(string nfcId, string jsonReq)  
    {  
      // The JSON report body is posted to the tag's path; nfcId is inserted unparsed. SubmitReport
      // is the caller that serializes the body.
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/NFCTags/{nfcId}/ReportArrived", HttpMethod.Post, jsonReq, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> ReportNFCWent(string nfcId, string jsonReq)  
    {  
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/NFCTags/{nfcId}/ReportWent", HttpMethod.Post, jsonReq, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> ReportBluetoothTagArrived(string bluetoothTagId, string jsonReq)  
    {  
      // Bluetooth tag reports mirror the NFC ones under a BluetoothTags segment.
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/BluetoothTags/{bluetoothTagId}/ReportArrived", HttpMethod.Post, jsonReq, string.Empty, GetHeaders(), true, 60);  
    }  
    public Task<HttpResponseMessage> ReportBluetoothTagWent(string bluetoothTagId, string jsonReq)  
    {  
      // Departure counterpart of ReportBluetoothTagArrived, posting to ReportWent.
      return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/BluetoothTags/{bluetoothTagId}/ReportWent", HttpMethod.Post, jsonReq, string.Empty, GetHeaders(), true, 60);  
    }  
  }  
}  
