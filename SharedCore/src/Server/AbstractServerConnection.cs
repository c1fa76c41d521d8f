using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server.Interfaces;
using SharedCore.Time;

namespace SharedCore.Server
{
    /// <summary>
    /// A connection to one server: its heartbeat (which also tells the server's name, version
    /// and time), the user agent it is addressed with, and the reading of status codes.
    /// </summary>
    public abstract class AbstractServerConnection
    {
        private const string DEBUG_TAG = nameof(AbstractServerConnection);

        /// <summary>
        /// The heartbeat body: {"ServerName": .., "ServerVersion": .., "ServerTime": ISO 8601 UTC}.
        /// </summary>
        private class JsonHeartbeatResponse
        {
            [JsonProperty("ServerName")]
            public string ServerName { get; set; }

            [JsonProperty("ServerVersion")]
            public string ServerVersion { get; set; }

            [JsonProperty("ServerTime")]
            public DateTime? ServerTime { get; set; }
        }

        /// <summary>
        /// Raised with a reason when the server refuses the session (401).
        /// </summary>
        public event EventHandler<string> OnSessionInvalid;

        /// <summary>
        /// The device id this connection identifies itself with (set by UpdateUserAgent).
        /// </summary>
        public string DeviceId { get; protected set; } = string.Empty;

        public string UserAgent { get; protected set; } = "Renrito-Care";

        /// <summary>
        /// The name the server gave in its last heartbeat.
        /// </summary>
        public string ServerName { get; private set; } = string.Empty;

        /// <summary>
        /// The version the server gave in its last heartbeat.
        /// </summary>
        public string ServerVersion { get; private set; } = string.Empty;

        /// <summary>
        /// The server's time (ISO 8601 UTC) at its last heartbeat; empty before the first.
        /// </summary>
        public string LastHeartbeatUtcString { get; private set; } = string.Empty;

        /// <summary>
        /// The server's UTC time at its last heartbeat.
        /// </summary>
        public DateTime? LastHeartbeatServerUtc { get; private set; }

        /// <summary>
        /// Why the last heartbeat failed; null after a successful one.
        /// </summary>
        public Exception LastHeartbeatException { get; private set; }

        protected abstract IServerApi Api { get; }

        /// <summary>
        /// Sets the device, user and app version that the user agent names.
        /// </summary>
        protected void UpdateUserAgent(string deviceId, string userId, string appVersion)
        {
            DeviceId = deviceId ?? string.Empty;
            UserAgent = $"Renrito-Care/{appVersion}; ({Xamarin.Forms.Device.RuntimePlatform}); D={DeviceId}; R={userId}";
        }

        /// <summary>
        /// True for a success status (2xx). A 401 means the server refused the session: the
        /// session is reported invalid and Unauthorized is thrown. Any other status gives false.
        /// </summary>
        public bool VerifyHTTPStatusCode(HttpStatusCode statusCode)
        {
            int code = (int)statusCode;
            if (code >= 200 && code < 300)
            {
                return true;
            }

            Logger.Warn(DEBUG_TAG, $"{GetType().Name}: server answered {code} {statusCode}");

            if (statusCode == HttpStatusCode.Unauthorized)
            {
                OnSessionInvalid?.Invoke(this, $"The server refused the session ({code})");
                throw new SharedCoreException(SharedCoreErrorCode.Unauthorized, $"The server answered {code} {statusCode}");
            }

            return false;
        }

        /// <summary>
        /// The object in the JSON text; throws when the text is null or not valid for T.
        /// </summary>
        public T DeserializeResult<T>(string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Calls the heartbeat: Connected when it answers with success (name, version and time
        /// are taken from it and the time manager learns the server's time),
        /// RenritoCareNotAvailable for an error status, NotAvailable when there is no answer.
        /// </summary>
        internal async Task<ServerConnectionState> CheckHeartbeat()
        {
            try
            {
                HttpResponseMessage response = await Api.GetHeartbeat();
                int code = (int)response.StatusCode;
                if (code < 200 || code >= 300)
                {
                    LastHeartbeatException = new SharedCoreException(SharedCoreErrorCode.SERVER_UNAVAILABLE, $"Heartbeat answered {code} {response.StatusCode}");
                    return ServerConnectionState.RenritoCareNotAvailable;
                }

                string body = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync();
                JsonHeartbeatResponse heartbeat = JsonHelper.DeserializeObject<JsonHeartbeatResponse>(body);
                if (heartbeat != null)
                {
                    ServerName = heartbeat.ServerName ?? string.Empty;
                    ServerVersion = heartbeat.ServerVersion ?? string.Empty;
                    if (heartbeat.ServerTime.HasValue)
                    {
                        DateTime serverUtc = heartbeat.ServerTime.Value.Kind == DateTimeKind.Local
                            ? heartbeat.ServerTime.Value.ToUniversalTime()
                            : DateTime.SpecifyKind(heartbeat.ServerTime.Value, DateTimeKind.Utc);
                        LastHeartbeatServerUtc = serverUtc;
                        LastHeartbeatUtcString = DateTimeHandler.GetISO8601UTCString(serverUtc);
                        TimeManager.SetServerTime(serverUtc);
                    }
                }

                LastHeartbeatException = null;
                return ServerConnectionState.Connected;
            }
            catch (Exception e)
            {
                Logger.Info(DEBUG_TAG, $"{GetType().Name}: heartbeat failed: {e.Message}");
                LastHeartbeatException = e;
                return ServerConnectionState.NotAvailable;
            }
        }
    }

    /// <summary>
    /// A server connection over the API TApi.
    /// </summary>
    public abstract class AbstractServerConnection<TApi> : AbstractServerConnection where TApi : IServerApi
    {
        protected AbstractServerConnection(TApi serverApi)
        {
            ServerApi = serverApi;
        }

        public TApi ServerApi { get; }

        protected override IServerApi Api => ServerApi;
    }
}
