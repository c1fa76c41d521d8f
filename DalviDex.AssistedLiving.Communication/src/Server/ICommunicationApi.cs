/*
 * Declares asynchronous server calls for online devices, online resources and administration
 * messages, on top of the shared assisted-living and server API contracts. Every call returns the
 * raw HttpResponseMessage, so status checks and body parsing stay with the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Server;
using SharedCore.Server.Interfaces;
using System.Net.Http;

namespace DalviDex.AssistedLiving.Communication.Server
{
    public interface ICommunicationApi : ICommonAssistedLivingApi, IServerApi
    {
        Task<HttpResponseMessage> GetOnlineDevice(string id);
        Task<HttpResponseMessage> GetOnlineDevices(List<string> organisationsIds);
        Task<HttpResponseMessage> GetOnlineResources(List<string> organisationsIds);
        Task<HttpResponseMessage> GetAdministrationMessages(List<string> organisationsIds, DateTime lastRefresh);
        Task<HttpResponseMessage> PutAdministrationMessageReadBy(string messageId, string jsonRequest);
    }
}
