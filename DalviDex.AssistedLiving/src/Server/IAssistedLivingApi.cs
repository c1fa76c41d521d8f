/*
 * Server API contract for this module. It covers registration and settings; organization, client,
 * resource, group, permission and role lookups; client messages; offline login reports; push
 * registration; phone version reports; and the several login flows. Every call returns the raw
 * HttpResponseMessage, so callers check the status and parse the body themselves. Request bodies
 * arrive as JSON strings that are already serialized. ApiVersion names two versions with the
 * explicit values 1 and 2.
 */
using SharedCore.Server.Interfaces;

using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.Server
{
    public enum ApiVersion
    {
        V1 = 1,
        V2 = 2
    }

    public interface IAssistedLivingApi : ICommonAssistedLivingApi
    {
        Task<HttpResponseMessage> Register(string jsonRequest);

        Task<HttpResponseMessage> GetUnregisteredSettings(string identifier);

        Task<HttpResponseMessage> GetAppSettings(string deviceId);

        Task<HttpResponseMessage> putAppReportUpdated(string jsonReq);

        //Organization

        Task<HttpResponseMessage> GetOrganizations(string deviceId);

        //Clients

        Task<HttpResponseMessage> GetClients(List<string> organizationsIds);

        //Resources

        Task<HttpResponseMessage> GetResources(List<string> organizationsIds);

        /// <summary>
        /// Takes a list of organization ids, like GetResources.
        /// </summary>
        Task<HttpResponseMessage> GetRestrictedResources(List<string> organisationsIds);

        //Groups

        Task<HttpResponseMessage> GetGroups(List<string> organizationsIds);

        //Permissions

        Task<HttpResponseMessage> GetPermissions();

        //Role Types
        Task<HttpResponseMessage> GetRoleTypes();

        //Client Messages

        Task<HttpResponseMessage> GetClientMessages(List<string> organizationsIds);

        /// <summary>
        /// Scoped to one client id, unlike GetClientMessages, which takes a list of organization
        /// ids.
        /// </summary>
        Task<HttpResponseMessage> GetClientMessagesForClient(string clientId);

        /// <summary>
        /// The caller supplies the message id along with the JSON body, as with
        /// MarkClientMessageRead, while DeleteClientMessage needs only the id.
        /// </summary>
        Task<HttpResponseMessage> CreateClientMessage(string messageId, string jsonRequest);

        Task<HttpResponseMessage> MarkClientMessageRead(string messageId, string jsonRequest);

        Task<HttpResponseMessage> DeleteClientMessage(string messageId);

        //Login
        Task<HttpResponseMessage> ReportResourceLoggedInOffline(string jsonReq);

        /// <summary>
        /// Pairs with ReportResourceLoggedInOffline; both take a prepared JSON body.
        /// </summary>
        Task<HttpResponseMessage> ReportResourceLoggedOutOffline(string jsonReq);

        // Client 

        Task<HttpResponseMessage> ReportClientInformationViewed(string jsonRequest);

        //Push notifications
        Task<HttpResponseMessage> RegisterForNotifications(string jsonRequest);

        //Phone Stuff
        
        Task<HttpResponseMessage> ReportMobilePhonesVersion(string phoneId, string jsonReq);

        

        //Login

        Task<HttpResponseMessage> PostLogin(string jsonReq);

        /// <summary>
        /// PostSithsBeginSession and PostSithsLogin both take isSoft, so a caller must pass the
        /// flag to each call.
        /// </summary>
        Task<HttpResponseMessage> PostSithsBeginSession(string jsonReq, bool isSoft);

        Task<HttpResponseMessage> PostSithsLogin(string jsonReq, bool isSoft);

        Task<HttpResponseMessage> PostYubiKeyLogin(string jsonReq);

        Task<HttpResponseMessage> PostSamlLogin(string jsonReq);

        /// <summary>
        /// Takes no body, unlike the other login calls.
        /// </summary>
        Task<HttpResponseMessage> PostLogout();

        /// <summary>
        /// Keyed by resource id, with the request details in the JSON body.
        /// </summary>
        Task<HttpResponseMessage> PostChangeUserPassword(string resourceId, string jsonRequest);
    }
}
