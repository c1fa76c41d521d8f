/*
 * Wraps the backend's V1 device, resource and resource-message endpoints as HTTP calls through the
 * inherited restClient. Each method builds its URL from GetBaseUrl(ApiVersion.V1) and adds the
 * shared headers from GetHeaders. Each returns the pending response without reading it, so
 * checking the status and parsing the body fall to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.Communication.Server
{
    class CommunicationApi : AbstractAssistedLivingApi, ICommunicationApi
    {
        public CommunicationApi()
        { }

        protected override string DEBUG_TAG => "CommunicationApi";
        

        /// <summary>
        /// Sends no body. GetOrganizationParameters turns the organisation ids into the query part,
        /// with an empty extra parameter.
        /// </summary>
        public Task<HttpResponseMessage> GetOnlineDevices(List<string> organisationsIds)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Devices", HttpMethod.Get,
                                        string.Empty, GetOrganizationParameters(organisationsIds, string.Empty), GetHeaders(), true, 60);
        }


        /// <summary>
        /// The id goes into the path unchanged, and no organisation parameters are sent when asking
        /// for a single device.
        /// </summary>
        public Task<HttpResponseMessage> GetOnlineDevice(string id)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Devices/{id}", HttpMethod.Get,
                                        string.Empty, string.Empty, GetHeaders(), true, 60);
        }

        
        public Task<HttpResponseMessage> GetOnlineResources(List<string> organisationsIds)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Resources/Online", HttpMethod.Get,
                                        string.Empty, GetOrganizationParameters(organisationsIds, string.Empty), GetHeaders(), true, 60);
        }


        /// <summary>
        /// The extra parameter is a pre-formatted "?since=" fragment built from lastRefresh, so
        /// GetOrganizationParameters receives both the ids and this fragment.
        /// </summary>
        public Task<HttpResponseMessage> GetAdministrationMessages(List<string> organisationsIds, DateTime lastRefresh)
        {
            var timeParameter = $"?since={DateTimeHandler.GetISO8601UTCString(lastRefresh)}";


            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/ResourceMessages", HttpMethod.Get,
                        string.Empty, GetOrganizationParameters(organisationsIds, timeParameter), GetHeaders(), true, 60);
        }


        /// <summary>
        /// This is the only write call here: jsonRequest becomes the PUT body and no query string
        /// is added.
        /// </summary>
        public Task<HttpResponseMessage> PutAdministrationMessageReadBy(string messageId, string jsonRequest)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/ResourceMessages/{messageId}/Read", HttpMethod.Put,
                                        jsonRequest, string.Empty, GetHeaders(), true, 60);
        }
    }
}
