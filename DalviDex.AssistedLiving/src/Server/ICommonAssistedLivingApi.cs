/*
 * Base API contract for this module. Setup supplies the server URL, API key, app token, user agent
 * and session token, and the session token and request authenticator can be replaced later.
 */
using SharedCore.Server.Interfaces;

using System.Net.Http;

namespace DalviDex.AssistedLiving.Server
{
    public interface ICommonAssistedLivingApi : IServerApi
    {
        bool SetSessionToken(string token);

        string GetSessionToken();

        void SetRestClientAuthenticator(IRestClientAuthenticator authenticator);

        void Setup(string serverUrl, string apiKey, string appToken, string userAgent, string sessionToken);
    }
}
