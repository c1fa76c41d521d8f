/*
 * Maps each server operation to one REST call. Every method builds a route under the V1 base URL
 * from the inherited setup, chooses the HTTP verb, and passes the JSON body or query string to the
 * shared RestClient with freshly built headers. Responses are not parsed: callers get the raw
 * HttpResponseMessage task and must check status and content themselves. Setup on the base class
 * has to run first; otherwise routes start with an empty host and the headers carry empty
 * credentials.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.Server
{
    public class AssistedLivingApi : AbstractAssistedLivingApi, IAssistedLivingApi
    {

        public AssistedLivingApi() { }

        /// <summary>
        /// Tag used by the base class for its debug log lines.
        /// </summary>
        protected override string DEBUG_TAG => nameof(AssistedLivingApi);

        public Task<HttpResponseMessage> Register(string jsonRequest)
        {
            // PUT to ".../AssistedLiving/V1/App/Register" with the caller's JSON as body and no
            // query string.
            return restClient.DoRequest($"{GetBaseUrl()}/App/Register", HttpMethod.Put, jsonRequest, string.Empty, GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> GetUnregisteredSettings(string identifier)
        {
            // For GET calls, the body argument is empty and the query string, starting with "?",
            // goes in the fourth argument.
            return restClient.DoRequest($"{GetBaseUrl()}/App/UnregisteredSettings", HttpMethod.Get, string.Empty, $"?identifier={identifier}", GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> GetAppSettings(string deviceId)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/App/Settings", HttpMethod.Get, string.Empty, $"?deviceId={deviceId}", GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> putAppReportUpdated(string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/App/ReportUpdated", HttpMethod.Put, jsonReq, string.Empty, GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> RegisterForNotifications(string jsonRequest)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/App/NotificationHub/Register", HttpMethod.Put, jsonRequest, string.Empty, GetHeaders(), true, 60);
        }       
        
        public Task<HttpResponseMessage> GetOrganizations(string deviceId)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/Organizations", HttpMethod.Get, string.Empty, $"?deviceId={deviceId}", GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> GetClients(List<string> organizationsIds)
        {
            // The organization filter comes from GetOrganizationParameters with no prefix. Ids
            // ["7","9"] give "?organizationId=7&organizationId=9", while an empty list sends no
            // query at all. The Resources, Restricted Resources, Groups and ClientMessages calls
            // below use the same pattern.
            return restClient.DoRequest($"{GetBaseUrl()}/Clients", HttpMethod.Get, string.Empty, GetOrganizationParameters(organizationsIds), GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> GetResources(List<string> organizationsIds)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/Resources", HttpMethod.Get, string.Empty, GetOrganizationParameters(organizationsIds), GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> GetRestrictedResources(List<string> organizationsIds)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/Resources/Restricted", HttpMethod.Get, string.Empty, GetOrganizationParameters(organizationsIds), GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> GetGroups(List<string> organizationsIds)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/Groups", HttpMethod.Get, string.Empty, GetOrganizationParameters(organizationsIds), GetHeaders(), true, 60);
        }

        /// <summary>
        /// Permissions and RoleTypes take no arguments, so they send neither body nor query.
        /// </summary>
        public Task<HttpResponseMessage> GetPermissions()
        {
            return restClient.DoRequest($"{GetBaseUrl()}/Permissions", HttpMethod.Get, string.Empty, string.Empty, GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> GetRoleTypes()
        {
            return restClient.DoRequest($"{GetBaseUrl()}/RoleTypes", HttpMethod.Get, string.Empty, string.Empty, GetHeaders(), true, 60);
        }

        #region Messages

        public Task<HttpResponseMessage> GetClientMessages(List<string> organizationsIds)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/ClientMessages", HttpMethod.Get, string.Empty, GetOrganizationParameters(organizationsIds), GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> GetClientMessagesForClient(string clientId)
        {
            // Hits the same ClientMessages route as GetClientMessages but filters by a single
            // client id instead of by organizations.
            var parameters = $"?clientId={clientId}";

            return restClient.DoRequest($"{GetBaseUrl()}/ClientMessages", HttpMethod.Get, string.Empty, parameters, GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> CreateClientMessage(string messageId, string jsonRequest)
        {
            // The message id is part of the path. Creation uses POST, while marking as read below
            // uses PUT on ".../{messageId}/Read".
            var route = $"{GetBaseUrl()}/ClientMessages/{messageId}/Create";
            return restClient.DoRequest(route, HttpMethod.Post, jsonRequest, string.Empty, GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> MarkClientMessageRead(string messageId, string jsonRequest)
        {
            var route = $"{GetBaseUrl()}/ClientMessages/{messageId}/Read";
            return restClient.DoRequest(route, HttpMethod.Put, jsonRequest, string.Empty, GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> DeleteClientMessage(string messageId)
        {
            var parameters = $"/ClientMessages/{messageId}";
            // DELETE carries the id only in the path, with no body or query.
            return restClient.DoRequest($"{GetBaseUrl()}{parameters}", HttpMethod.Delete, string.Empty, string.Empty, GetHeaders(), true, 60);
        }

        #endregion

        public Task<HttpResponseMessage> ReportResourceLoggedInOffline(string jsonReq)
        {
            // Offline login and logout reports go to separate controllers,
            // "Login/ReportLoggedInOffline" and "Logout/ReportLoggedOutOffline", both as POST.
            return restClient.DoRequest($"{GetBaseUrl()}/Login/ReportLoggedInOffline", HttpMethod.Post, jsonReq, string.Empty, GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> ReportResourceLoggedOutOffline(string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/Logout/ReportLoggedOutOffline", HttpMethod.Post, jsonReq, string.Empty, GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> ReportMobilePhonesVersion(string phoneId, string jsonReq)
        {
            // The phone id is placed in the path and the version data in the JSON body.
            return restClient.DoRequest($"{GetBaseUrl()}/MobilePhones/{phoneId}/Version", HttpMethod.Put, jsonReq, string.Empty, GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> ReportClientInformationViewed(string jsonRequest)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/App/AccessLog/Report", HttpMethod.Post, jsonRequest, string.Empty, GetHeaders(), true, 60);
        }

        #region User Management
        /// <summary>
        /// The login calls pass false as the sixth argument to DoRequest, while every other call in
        /// this class, including PostLogout, passes true.
        /// </summary>
        public Task<HttpResponseMessage> PostLogin(string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/Login", HttpMethod.Post, jsonReq, string.Empty, GetHeaders(), false, 60);
        }

        public Task<HttpResponseMessage> PostSithsBeginSession(string jsonReq, bool isSoft)
        {
            // With isSoft true, the route is ".../Login/SoftSiths/BeginSession". With false, it is
            // ".../Login/Siths/BeginSession". PostSithsLogin builds its route the same way without
            // the last segment.
            return restClient.DoRequest($"{GetBaseUrl()}/Login/{(isSoft ? "Soft" : "")}Siths/BeginSession", HttpMethod.Post, jsonReq, string.Empty, GetHeaders(), false, 60);
        }

        public Task<HttpResponseMessage> PostSithsLogin(string jsonReq, bool isSoft)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/Login/{(isSoft ? "Soft" : "")}Siths", HttpMethod.Post, jsonReq, string.Empty, GetHeaders(), false, 60);
        }

        public Task<HttpResponseMessage> PostYubiKeyLogin(string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/Login/YubiKey", HttpMethod.Post, jsonReq, string.Empty, GetHeaders(), false, 60);
        }

        public Task<HttpResponseMessage> PostSamlLogin(string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl()}/Login/Saml", HttpMethod.Post, jsonReq, string.Empty, GetHeaders(), false, 60);
        }

        public Task<HttpResponseMessage> PostLogout()
        {
            return restClient.DoRequest($"{GetBaseUrl()}/Logout", HttpMethod.Post, string.Empty, string.Empty, GetHeaders(), true, 60);
        }

        public Task<HttpResponseMessage> PostChangeUserPassword(string resourceId, string jsonRequest)
        {
            // The resource id in the path picks whose password changes. The body holds the request
            // JSON.
            return restClient.DoRequest($"{GetBaseUrl()}/Resources/{resourceId}/ChangePassword", HttpMethod.Post, jsonRequest, String.Empty, GetHeaders(), true, 60);
        }

        #endregion
    }
}
