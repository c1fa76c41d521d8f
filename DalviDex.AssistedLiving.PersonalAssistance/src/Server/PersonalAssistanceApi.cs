/*
 * Wraps the V2 AssistanceTimesheets HTTP endpoints, turning method arguments into a URL, an
 * optional query string and a JSON body for the inherited restClient. Each method builds its URL
 * from GetBaseUrl(ApiVersion.V2) and sends GetHeaders(). It returns the request Task without
 * awaiting it, so the caller awaits the call and reads the HttpResponseMessage. No state is kept
 * between calls.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server
{
    public class PersonalAssistanceApi : AbstractAssistedLivingApi, IPersonalAssistanceApi
    {
        public PersonalAssistanceApi() { }

        protected override String DEBUG_TAG => "PersonalAssistanceApi";

        public Task<HttpResponseMessage> GetTimesheetTodo(String resourceId)
        {
            String query = $"?resourceId={resourceId}";
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/AssistanceTimesheets/Todo", HttpMethod.Get, String.Empty, query, GetHeaders(), true);
        }
        public Task<HttpResponseMessage> GetTimesheetDone(String resourceId)
        {
            String query = $"?resourceId={resourceId}";
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/AssistanceTimesheets/Done", HttpMethod.Get, String.Empty, query, GetHeaders(), true);
        }

        public Task<HttpResponseMessage> GetAssistanceTimesheetsItems(String resourceId, String clientId, Int32 year, Int32 month)
        {
            // For resourceId "r1", clientId "c7", year 5 and month 3 the query becomes
            // ?resourceId=r1&clientId=c7&year=5&month=3. String arguments are inserted unchanged.
            String query = $"?resourceId={resourceId}&clientId={clientId}&year={year}&month={month}";
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}/AssistanceTimesheets/Items", HttpMethod.Get, String.Empty, query, GetHeaders(), true);
        }

        public Task<HttpResponseMessage> GetAssistanceTimesheet(String internalId)
        {
            // Guid.Parse throws before any request is sent if internalId is null or not a GUID.
            // ToString() then writes it in the default hyphenated lowercase form, so input in
            // braces or uppercase reaches the URL normalized.
            Guid id = Guid.Parse(internalId);
            String path = $"/AssistanceTimesheets/{id.ToString()}";
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}{path}", HttpMethod.Get, String.Empty, String.Empty, GetHeaders(), true);
        }
        public Task<HttpResponseMessage> EditAssistanceTimesheet(String internalId, String jsonRequest)
        {
            Guid id = Guid.Parse(internalId);
            String path = $"/AssistanceTimesheets/{id.ToString()}/Edit";
            // Edit sends the caller's JSON as a PUT body. Create below posts to a /Create path
            // under the same id.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}{path}", HttpMethod.Put, jsonRequest, String.Empty, GetHeaders(), true);
        }
        public Task<HttpResponseMessage> CreateAssistanceTimesheet(String internalId, String jsonRequest)
        {
            Guid id = Guid.Parse(internalId);
            String path = $"/AssistanceTimesheets/{id.ToString()}/Create";
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}{path}", HttpMethod.Post, jsonRequest, String.Empty, GetHeaders(), true);
        }
        public Task<HttpResponseMessage> DeleteAssistanceTimesheet(String internalId)
        {
            Guid id = Guid.Parse(internalId);
            // Delete uses the same path as GetAssistanceTimesheet and differs only in the HTTP
            // verb.
            String path = $"/AssistanceTimesheets/{id.ToString()}";
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}{path}", HttpMethod.Delete, String.Empty, String.Empty, GetHeaders(), true);
        }

        public Task<HttpResponseMessage> SignAssistanceTimesheetBasic(String internalId, String jsonRequest)
        {
            Guid id = Guid.Parse(internalId);
            String path = $"/AssistanceTimesheets/{id.ToString()}/Sign/Basic";
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}{path}", HttpMethod.Put, jsonRequest, String.Empty, GetHeaders(), true);
        }
        public Task<HttpResponseMessage> SignAssistanceTimesheetMobiltBankId(String internalId, String jsonRequest)
        {
            Guid id = Guid.Parse(internalId);
            // MobiltBankID signing uses two PUT calls under one path: BeginSession here, then
            // Status in the next method, each with the caller's JSON body.
            String path = $"/AssistanceTimesheets/{id.ToString()}/Sign/MobiltBankID/BeginSession";
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}{path}", HttpMethod.Put, jsonRequest, String.Empty, GetHeaders(), true);
        }
        public Task<HttpResponseMessage> SignAssistanceTimesheetStatus(String internalId, String jsonRequest)
        {
            Guid id = Guid.Parse(internalId);
            String path = $"/AssistanceTimesheets/{id.ToString()}/Sign/MobiltBankID/Status";
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V2)}{path}", HttpMethod.Put, jsonRequest, String.Empty, GetHeaders(), true);
        }
    }
}
