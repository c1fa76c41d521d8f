/*
 * Asks the licence server, over JSON HTTP, which care system a licence key belongs to and which
 * app versions are allowed. The request and response classes only fix the JSON property names.
 * LicenseServerConnector serializes a request and sends it through its own RestClient. It reads
 * the body whatever the status, turns a non-success status into a SharedCoreException and
 * otherwise deserializes the body. The server address is read once, at construction, and each call
 * checks it before sending.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.ApplicationConfiguration;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Model.Mapper;
using SharedCore.Server.License.Request;
using SharedCore.Server.License.Response;

namespace SharedCore.Server.License.Request
{
    /// <summary>
    /// What the device tells the licence server when it asks for its system.
    /// </summary>
    public class JsonSystemConfigurationRequest
    {
        /// <summary>
        /// The JsonProperty names are the wire names, so the C# properties can be renamed without
        /// changing the JSON. Every field starts as an empty string, so an unset field is sent as
        /// "" rather than null.
        /// </summary>
        [JsonProperty("LicenseKey")]
        public string LicenseKey { get; set; } = string.Empty;

        [JsonProperty("Name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("Phonenumber")]
        public string Phonenumber { get; set; } = string.Empty;

        [JsonProperty("AppVersion")]
        public string AppVersion { get; set; } = string.Empty;

        [JsonProperty("Identifier")]
        public string Identifier { get; set; } = string.Empty;

        [JsonProperty("BluetoothAddress")]
        public string BluetoothAddress { get; set; } = string.Empty;
    }
}

namespace SharedCore.Server.License.Response
{
    /// <summary>
    /// The care system a licence key belongs to.
    /// </summary>
    public class JsonSystemConfigurationResponse
    {
        /// <summary>
        /// A field missing from the answer keeps its empty-string default, because Newtonsoft.Json
        /// sets only the properties it finds. GetSystemConfiguration checks only WebServiceUrl.
        /// </summary>
        [JsonProperty("APIKey")]
        public string APIKey { get; set; } = string.Empty;

        [JsonProperty("WebServiceUrl")]
        public string WebServiceUrl { get; set; } = string.Empty;

        [JsonProperty("CustomerName")]
        public string CustomerName { get; set; } = string.Empty;
    }

    /// <summary>
    /// The app versions the licence server allows.
    /// </summary>
    public class JsonAllowedSoftwareVersionsResponse
    {
        /// <summary>
        /// Versions below this may no longer be used.
        /// </summary>
        [JsonProperty("MinimumVersion")]
        public string MinimumVersion { get; set; } = string.Empty;

        /// <summary>
        /// Versions below this still work but should be updated.
        /// </summary>
        [JsonProperty("RecommendedVersion")]
        public string RecommendedVersion { get; set; } = string.Empty;
    }
}

namespace SharedCore.Server.License
{
    /// <summary>
    /// Talks to the licence server, whose address is the app configuration's LicenseServer.Url:
    /// POST {Url}/License/SystemConfiguration (activates a licence key for this device and names
    /// its care system) and GET {Url}/License/AllowedSoftwareVersions. A refusal throws.
    /// </summary>
    public class LicenseServerConnector
    {
        private const string DEBUG_TAG = nameof(LicenseServerConnector);

        /// <summary>
        /// Built with false, so server certificates are checked. No Authenticator is set, so
        /// requests get no added authentication.
        /// </summary>
        private readonly RestClient restClient = new RestClient(false);
        private readonly string serverUrl;

        public LicenseServerConnector()
        {
            serverUrl = (BaseConfiguration.Current?.LicenseServer?.Url ?? string.Empty).TrimEnd('/');
        }

        public async Task<JsonSystemConfigurationResponse> GetSystemConfiguration(JsonSystemConfigurationRequest request)
        {
            EnsureServer();
            Logger.Info(DEBUG_TAG, $"Asking the licence server for the system of identifier {request.Identifier}");

            // logContent is false, so the request body, which holds the licence key, stays out of
            // the log. Timeouts and unreachable servers come back as RestClient's
            // SharedCoreExceptions.
            HttpResponseMessage response = await restClient.DoRequest($"{serverUrl}/License/SystemConfiguration", HttpMethod.Post, JsonConvert.SerializeObject(request), string.Empty, new List<KeyValuePair<string, string>>(), false, 60);
            // The body is read before the status check, so a refusal can be logged and thrown with
            // the server's own text.
            string body = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                Logger.Warn(DEBUG_TAG, $"The licence server refused: {(int)response.StatusCode} {body}");
                // 401 and 403 become Unauthorized, which tells a rejected key apart from other
                // failures. Any other non-success status, such as 404 or 500, becomes
                // GeneralServerReponseErrorMessage.
                SharedCoreErrorCode code = response.StatusCode == System.Net.HttpStatusCode.Unauthorized || response.StatusCode == System.Net.HttpStatusCode.Forbidden
                    ? SharedCoreErrorCode.Unauthorized
                    : SharedCoreErrorCode.GeneralServerReponseErrorMessage;
                throw new SharedCoreException(code, $"The licence server refused ({(int)response.StatusCode}): {body}");
            }

            // An empty body deserializes to null and ends in WrongResponseFromServer below. A body
            // that is not JSON makes Newtonsoft.Json throw its own exception, which is not
            // wrapped.
            JsonSystemConfigurationResponse configuration = JsonConvert.DeserializeObject<JsonSystemConfigurationResponse>(body);
            if (configuration == null || string.IsNullOrWhiteSpace(configuration.WebServiceUrl))
            {
                throw new SharedCoreException(SharedCoreErrorCode.WrongResponseFromServer, "The licence server named no care system");
            }
            return configuration;
        }

        public async Task<JsonAllowedSoftwareVersionsResponse> GetAllowedSoftwareVersions(string appVersion)
        {
            EnsureServer();
            // The version is escaped into the query: "2.1.0" gives "?appVersion=2.1.0" and null
            // gives "?appVersion=". The call waits at most 30 s.
            HttpResponseMessage response = await restClient.DoRequest($"{serverUrl}/License/AllowedSoftwareVersions", HttpMethod.Get, string.Empty, $"?appVersion={Uri.EscapeDataString(appVersion ?? string.Empty)}", new List<KeyValuePair<string, string>>(), true, 30);
            string body = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                // Unlike GetSystemConfiguration, this maps every non-success status, 401 included,
                // to the same general code.
                throw new SharedCoreException(SharedCoreErrorCode.GeneralServerReponseErrorMessage, $"The licence server refused ({(int)response.StatusCode}): {body}");
            }
            // An empty body gives an answer whose two versions are empty strings, not null.
            return JsonConvert.DeserializeObject<JsonAllowedSoftwareVersionsResponse>(body) ?? new JsonAllowedSoftwareVersionsResponse();
        }

        /// <summary>
        /// Both requests call this first, so a missing address fails with UnableToConnectToServer
        /// before any network call.
        /// </summary>
        private void EnsureServer()
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                throw new SharedCoreException(SharedCoreErrorCode.UnableToConnectToServer, "No licence server is configured");
            }
        }
    }

    /// <summary>
    /// Maps the registration answers of the care service (and licence server) to models.
    /// </summary>
    public class LicenseObjectMapper : ObjectMapper
    {
    }
}
