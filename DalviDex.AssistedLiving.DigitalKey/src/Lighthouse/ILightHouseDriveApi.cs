/*
 * Server API for firmware. Setup takes the server URL, installation id and API key. The two
 * getters return raw HttpResponseMessage objects, leaving status checks to the caller.
 */
using SharedCore.Server.Interfaces;
using System.Net.Http;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.DigitalKey.Lighthouse
{
    public interface ILightHouseDriveApi : IServerApi
    {
        void Setup(string serverUrl, string installationId, string lighthouseDriveApiKey);

        Task<HttpResponseMessage> GetFirmwareFile(string firmwareFileId);

        Task<HttpResponseMessage> GetFirmwareList(string parameters);
    }
}
