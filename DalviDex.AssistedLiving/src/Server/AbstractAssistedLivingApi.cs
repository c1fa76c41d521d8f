/*
 * Holds the connection state for the AssistedLiving web service (host, API key, app token, user
 * agent and session token) and turns it into request URLs and headers for subclasses. Setup stores
 * the values and logs them, masking secrets. Subclasses then build each call from GetBaseUrl,
 * GetHeaders and optionally GetOrganizationParameters, and send it through the single shared
 * RestClient. GetHeaders rereads every field on each call, so a token changed through
 * SetSessionToken or a new user agent applies to the next request without any rebuild.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server;
using SharedCore.Server.Interfaces;
using SharedCore.Time;

namespace DalviDex.AssistedLiving.Server
{
    public abstract class AbstractAssistedLivingApi
    {
        /// <summary>
        /// Header names that GetHeaders attaches to every request built by this class and its
        /// subclasses.
        /// </summary>
        protected const string HEADER_API_KEY = "Api-Key";
        protected const string HEADER_APP_TOKEN = "App-Token";
        protected const string HEADER_USER_AGENT = "User-Agent";
        protected const string HEADER_SESSION_TOKEN = "Session-Token";
        protected const string API_NAME = "AssistedLiving";

        protected readonly RestClient restClient;

        protected abstract string DEBUG_TAG { get; }

        /// <summary>
        /// Set only by Setup, with trailing slashes removed so routes can be appended as "/segment"
        /// without doubling slashes.
        /// </summary>
        protected string schemeAndHostname = string.Empty;
        protected string apiKey = string.Empty;
        protected string appToken = string.Empty;
        protected string userAgent = string.Empty;
        protected string sessionToken = string.Empty;

        /// <summary>
        /// Maps an ApiVersion to its URL path segment for GetBaseUrl.
        /// </summary>
        Dictionary<ApiVersion, string> apiVersions = new Dictionary<ApiVersion, string>
        {
            { ApiVersion.V1, "V1" },
            { ApiVersion.V2, "V2" }
        };

        protected AbstractAssistedLivingApi()
        {
            // One client is created per API object, and every request from this class and its
            // subclasses goes through it, including any authenticator set later.
            restClient = new RestClient(false);
        }

        public string UserAgent
        {
            set 
            { 
                Logger.Debug(DEBUG_TAG, $"USER_AGENT Changed = {value}");
                userAgent = value; 
            }
            // The stamp is computed on every read, so each GetHeaders call sends the current time
            // rather than the time the user agent was set.
            get 
            { 
                string TokenStamper = $"; U={DateTimeHandler.GetISO8601UTCString(TimeManager.GetTimeLocal())}";
                return userAgent + TokenStamper;
            } 
        }

        public void Setup(string serverUrl, string apiKey, string appToken, string userAgent, string sessionToken)
        {
            serverUrl = serverUrl.EndsWith('/') ? serverUrl.TrimEnd('/') : serverUrl;
            schemeAndHostname = serverUrl;

            this.apiKey = apiKey;
            this.appToken = appToken;
            this.userAgent = userAgent;
            this.sessionToken = sessionToken;

            Logger.Debug(DEBUG_TAG, "Creating BackenAPI");
            // GetBaseUrl reads schemeAndHostname, so this log must come after the assignment
            // above.
            Logger.Debug(DEBUG_TAG, $"BaseUrl = {GetBaseUrl()}");
            Logger.Debug(DEBUG_TAG, $"API_KEY = {apiKey.MaskWithStars()}");
            Logger.Debug(DEBUG_TAG, $"USER_AGENT = {userAgent}");
            if (!String.IsNullOrWhiteSpace(sessionToken))
            {
                Logger.Debug(DEBUG_TAG, $"SESSION_TOKEN = {sessionToken.MaskWithStars()}");
            }
            else
            {
                Logger.Debug(DEBUG_TAG, "SESSION_TOKEN = string.Empty");
            }
        }

        public Task<HttpResponseMessage> GetHeartbeat()
        {
            // Heartbeat sits directly under the host, without the API name or version prefix. It
            // passes 15 as the last argument where the other calls in this document pass 60.
            return restClient.DoRequest($"{schemeAndHostname}/Heartbeat", HttpMethod.Get, string.Empty, string.Empty, GetHeaders(), true, 15);
        }

        /// <summary>
        /// Always returns true. The new token is sent with the next request because GetHeaders
        /// reads the field each time.
        /// </summary>
        public bool SetSessionToken(string token)
        {
            Logger.Debug(DEBUG_TAG, $"SESSION_TOKEN Changed = {sessionToken.MaskWithStars()}");
            sessionToken = token;
            return true;
        }

        public string GetSessionToken()
        {
            return sessionToken;
        }

        public void SetRestClientAuthenticator(IRestClientAuthenticator authenticator)
        {
            Logger.Debug(DEBUG_TAG, $"Setting RestClient authenticator to {authenticator}");
            restClient.Authenticator = authenticator;
        }

        protected string GetBaseUrl(ApiVersion version = ApiVersion.V1)
        {
            return $"{schemeAndHostname}/{API_NAME}/{apiVersions.GetValueOrDefault(version)}";
        }

        protected List<KeyValuePair<string, string>> GetHeaders()
        {
            // Uses the UserAgent property, so the value carries the time stamp. Fields still hold
            // empty strings if Setup has not run yet.
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>(HEADER_SESSION_TOKEN, sessionToken),
                new KeyValuePair<string, string>(HEADER_API_KEY, this.apiKey),
                new KeyValuePair<string, string>(HEADER_APP_TOKEN, this.appToken),
                new KeyValuePair<string, string>(HEADER_USER_AGENT, UserAgent)
            };

            return headers;
        }

        /// <summary>
        /// Builds repeated organizationId query parameters. With an empty prefix and ids ["7","9"],
        /// the result is "?organizationId=7&amp;organizationId=9". With prefix "?x=1", it becomes
        /// "?x=1&amp;organizationId=7&amp;organizationId=9". An empty list returns the prefix
        /// unchanged.
        /// </summary>
        protected string GetOrganizationParameters(List<string> organizationsIds, string par = "")
        {
            var paramsStringBuilder = new StringBuilder(par);
            foreach (var item in organizationsIds)
            {
                // A blank or whitespace-only builder is replaced rather than appended to, so the
                // first parameter always starts with "?".
                if (String.IsNullOrWhiteSpace(paramsStringBuilder.ToString()))
                {
                    paramsStringBuilder = new StringBuilder("?organizationId=");
                }
                else
                {
                    paramsStringBuilder.Append("&organizationId=");
                }
                paramsStringBuilder.Append(item);
            }

            return paramsStringBuilder.ToString();
        }
    }
}
