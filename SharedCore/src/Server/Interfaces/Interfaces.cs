using System.Net.Http;
using System.Threading.Tasks;

namespace SharedCore.Server.Interfaces
{
    /// <summary>
    /// The API of one server; every server answers a heartbeat.
    /// </summary>
    public interface IServerApi
    {
        Task<HttpResponseMessage> GetHeartbeat();
    }

    /// <summary>
    /// Adds authentication (for example a signature header) to each request before it is sent.
    /// </summary>
    public interface IRestClientAuthenticator
    {
        Task Apply(HttpMethod method, HttpRequestMessage request);
    }
}
