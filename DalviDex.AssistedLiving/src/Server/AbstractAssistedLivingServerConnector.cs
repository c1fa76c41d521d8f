/*
 * Connects an API object of type T to the app's settings and authorization state. Setup reads the
 * server URL, app token and API key from settings and pushes them, along with the user agent and
 * current session token, into the API's Setup. The constructor subscribes to authorization and
 * setting changes. On a change, the handlers refresh the user agent and, for authorization, rerun
 * the API's Setup with the values cached by the last Setup call, so Setup must run before those
 * events are useful. It also exposes session token and authenticator pass-throughs, and a helper
 * that flattens server validation failures into text.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SharedCore.Authorization;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model.Mapper;
using SharedCore.Server;
using SharedCore.Server.Interfaces;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.Server.Response;

namespace DalviDex.AssistedLiving.Server
{
    public abstract class AbstractAssistedLivingServerConnector<T> : AbstractServerConnection<T>
        where T : class, ICommonAssistedLivingApi
    {
        protected readonly ICommonAssistedLivingAuthorization authorization;
        protected readonly ISettingsManager settingsManager;

        protected string currentAppVersion;

        /// <summary>
        /// Cached by Setup so Authorization_AuthorizationChanged can call ServerApi.Setup again
        /// without rereading settings. They stay empty until Setup runs.
        /// </summary>
        string appToken = String.Empty;
        string apiKey = String.Empty;
        string serverUrl = String.Empty;

        protected AbstractAssistedLivingServerConnector(ICommonAssistedLivingAuthorization commonAssistedLivingAuthorization,
            ISettingsManager settings,
            T serverApi)
            :base(serverApi)
        {
            authorization = commonAssistedLivingAuthorization;
            settingsManager = settings;

            // A DefaultObjectMapper is created per connector and exposed read-only through Mapper.
            Mapper = new DefaultObjectMapper();

            authorization.AuthorizationChanged += Authorization_AuthorizationChanged;
            settingsManager.CoreSettingChanged += SettingsManager_CoreSettingChanged;

            // Read once here, then refreshed only when an AppVersion setting change is raised.
            currentAppVersion = settingsManager.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.AppVersion);
        }

        public ObjectMapper Mapper { get; }

        public void Setup()
        {
            serverUrl = settingsManager.GetCoreSetting<string>(AssistedLivingSettingTypes.WebServiceURL);
            appToken = settingsManager.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.AppToken);
            apiKey = settingsManager.GetCoreSetting<string>(AssistedLivingSettingTypes.ApiKey);

            // Passes the session token held by authorization at this moment. A later change
            // reaches the API only through the AuthorizationChanged handler or SetSessionToken.
            ServerApi.Setup(serverUrl, apiKey, appToken, UserAgent, authorization.SessionToken);
            
            UpdateUserAgent(settingsManager.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.DeviceId),
                authorization.CurrentUserId, currentAppVersion);
            
        }

        /// <summary>
        /// Forwards to the API, whose SetSessionToken also always returns true.
        /// </summary>
        protected internal bool SetSessionToken(string token)
        {
            ServerApi.SetSessionToken (token);
            return true;
        }

        protected internal string GetSessionToken()
        {
            return ServerApi.GetSessionToken();
        }

        /// <summary>
        /// Accepts any IRestClientAuthenticator and installs it on the API's shared RestClient, so
        /// it applies to every later request.
        /// </summary>
        protected internal void SetHmacSha256Authenticator(IRestClientAuthenticator authenticator)
        {
            ServerApi.SetRestClientAuthenticator(authenticator);
        }

        protected Task Authorization_AuthorizationChanged(AuthorizationChangedEventArgs e)
        {
            // Reconfigures the API with the new session token from authorization, reusing the URL
            // and keys cached by Setup.
            UpdateUserAgent(DeviceId, authorization.CurrentUserId, currentAppVersion);
            ServerApi.Setup(serverUrl, apiKey, appToken, UserAgent, authorization.SessionToken);
            return Task.CompletedTask;
        }

        protected async Task<string> GetValidationFailureMessage(HttpResponseMessage httpResponseMessage)
        {
            string responseContent = await httpResponseMessage.Content.ReadAsStringAsync();
            // A null deserialization result is replaced by an empty response object, so the loop
            // below runs on defaults instead of null.
            JsonValidationFailuresResponse failures = JsonHelper.DeserializeObject<JsonValidationFailuresResponse>(responseContent) ?? new JsonValidationFailuresResponse();
            var validationMessage = string.Empty;
            foreach (var item in failures.ValidationFailures)
            {
                // The substring check skips a message already present anywhere in the text. For
                // "Name required" followed by "Name required", only one line is kept, and each
                // kept message ends with a newline.
                if (!validationMessage.Contains(item.Message))
                {
                    validationMessage += item.Message + Environment.NewLine;
                }
            }

            return validationMessage;
        }

        Task SettingsManager_CoreSettingChanged(CoreSettingType eventArgs)
        {
            // Only an AppVersion change refreshes the user agent. All other settings are ignored
            // here.
            if (eventArgs == SharedCore.Settings.SharedSettingTypes.AppVersion)
            {
                currentAppVersion = settingsManager.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.AppVersion);
                UpdateUserAgent(DeviceId, authorization.CurrentUserId, currentAppVersion);
            }

            return Task.CompletedTask;
        }


    }

}
