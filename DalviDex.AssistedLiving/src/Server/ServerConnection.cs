/*
 * Turns app calls into HTTP requests against the platform's IAssistedLivingApi: each method builds
 * a request object, serializes it with JsonConvert, sends it through ServerApi, checks the status
 * with VerifyHTTPStatusCode and deserializes the body. Return conventions differ by method: some
 * return null on failure, some return a fresh empty response object, and others return a bool.
 * Several write endpoints check for BadRequest first and raise AssistedLivingException carrying
 * the server's validation message. ServerApi, DeviceId, Mapper and settingsManager are used as
 * inherited members of the base connector.
 */
using Newtonsoft.Json;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Settings;
using SharedResources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Server.Response;
using DalviDex.AssistedLiving.Server.Request;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Server.Objects;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.Authorization;

namespace DalviDex.AssistedLiving.Server
{
    public class ServerConnection : AbstractAssistedLivingServerConnector<IAssistedLivingApi>
    {
        /// <summary>
        /// Tag for general operation log lines; PROFILE_TAG is used for the login and session
        /// steps.
        /// </summary>
        private readonly string DEBUG_TAG = "ServerConnection";
        private readonly string PROFILE_TAG = "PROFILING";

        /// <summary>
        /// Resolves the platform implementation of IAssistedLivingApi through Xamarin's
        /// DependencyService when the connection is built and passes it to the base together with
        /// the authorization and settings.
        /// </summary>
        internal ServerConnection(IAssistedLivingAuthorization assistedLivingAuthorization, ISettingsManager settings) : base(assistedLivingAuthorization, settings, DependencyService.Get<IAssistedLivingApi>())
        {
           
        }
        #region User endpoints

        /// <summary>
        /// Posts login name and password as JSON and returns the deserialized response when the
        /// status is accepted, otherwise null, so callers must check for null (unlike the SITHS and
        /// SAML logins, which return an empty object).
        /// </summary>
        internal async Task<JsonLoginResponse> Login(string user, string password)
        {
            JsonLoginRequest request = new JsonLoginRequest
            {
                LoginName = user,
                Password = password
            };
            JsonLoginResponse response = null;
            Logger.Debug(PROFILE_TAG, "Attempting login to server");
            string data = JsonConvert.SerializeObject(request);
            var httpResponseMessage = await ServerApi.PostLogin(data);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string jsonResponse = await httpResponseMessage.Content.ReadAsStringAsync();
                response = JsonConvert.DeserializeObject<JsonLoginResponse>(jsonResponse);
            }
            return response;
        }

        /// <summary>
        /// Sends no body and reads none; the result is just whether VerifyHTTPStatusCode accepts
        /// the status.
        /// </summary>
        internal async Task<bool> Logout()
        { 
            var httpResponseMessage = await ServerApi.PostLogout();
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// isSoft is passed to ServerApi to choose the endpoint variant, and the callback URL goes
        /// in the body. The result is never null: it starts empty and ?? falls back to a new empty
        /// object when JsonHelper yields null, so on a failed status callers must inspect its
        /// fields instead.
        /// </summary>
        internal async Task<JsonSithsBeginSessionResponse> SithsBeginSession(string callbackUrl, bool isSoft)
        {
            JsonSithsBeginSessionRequest request = new JsonSithsBeginSessionRequest
            {
                CallbackUrl = callbackUrl
            };
           
            JsonSithsBeginSessionResponse myRsp = new JsonSithsBeginSessionResponse();
            Logger.Debug(PROFILE_TAG, "Attempting Siths (soft = " + isSoft  + ") begin session to server");
            string data = JsonConvert.SerializeObject(request);
            var httpResponseMessage = await ServerApi.PostSithsBeginSession(data, isSoft);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string jsonResponse = await httpResponseMessage.Content.ReadAsStringAsync();
                myRsp = JsonHelper.DeserializeObject<JsonSithsBeginSessionResponse>(jsonResponse) ?? new JsonSithsBeginSessionResponse();
                
            }
            return myRsp;
        }

        /// <summary>
        /// Exchanges a session id for a login. Never returns null; on a failed status it returns an
        /// empty response without throwing, but an accepted response whose ResourceId is null,
        /// empty or whitespace throws SharedCoreException with ServerException.
        /// </summary>
        internal async Task<JsonSithsLoginResponse> SithsLogin(string sessionId, bool isSoft)
        {
            JsonSithsLoginRequest request = new JsonSithsLoginRequest
            {
                SessionId = sessionId
            };
            JsonSithsLoginResponse response = new JsonSithsLoginResponse();
            Logger.Debug(PROFILE_TAG, "Attempting Siths (soft = " + isSoft + ") to server");
            string data = JsonConvert.SerializeObject(request);
            var httpResponseMessage = await ServerApi.PostSithsLogin(data, isSoft);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string jsonResponse = await httpResponseMessage.Content.ReadAsStringAsync();
                response = JsonHelper.DeserializeObject<JsonSithsLoginResponse>(jsonResponse) ?? new JsonSithsLoginResponse();
                // Logged before the check so a missing id also shows in the profiling log.
                Logger.Debug(PROFILE_TAG, "Received resource id: " + response.ResourceId);
                if (string.IsNullOrWhiteSpace(response.ResourceId))
                {
                    throw new SharedCoreException(SharedCoreErrorCode.ServerException, "Missing resource ID in server Login response");
                }
            }
            return response;
        }



        /// <summary>
        /// Same flow and response type as Login with the Yubico one-time password added to the
        /// body; returns null when the status is not accepted.
        /// </summary>
        internal async Task<JsonLoginResponse> YubiKeyLogin(string user, string password, string yubicoOTP)
        {
            JsonYubiKeyLoginRequest request = new JsonYubiKeyLoginRequest
            {
                YubicoOTP = yubicoOTP,
                LoginName = user,
                Password = password
            };

            JsonLoginResponse response = null;
            Logger.Debug(PROFILE_TAG, "Attempting login to server");
            string data = JsonConvert.SerializeObject(request);
            var httpResponseMessage = await ServerApi.PostYubiKeyLogin(data);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string jsonResponse = await httpResponseMessage.Content.ReadAsStringAsync();
                response = JsonConvert.DeserializeObject<JsonLoginResponse>(jsonResponse);
            }
            return response;
        }
        /// <summary>
        /// Posts the SAML token; like the SITHS calls it returns an empty response instead of null
        /// when the status fails or the body deserializes to null.
        /// </summary>
        internal async Task<JsonSamlLoginResponse> SamlLogin(string samlToken)
        {
            JsonSamlLoginRequest request = new JsonSamlLoginRequest()
            { SamlToken = samlToken };

            JsonSamlLoginResponse response = new JsonSamlLoginResponse();
            Logger.Debug(PROFILE_TAG, "Attempting SAML to server");
            string data = JsonConvert.SerializeObject(request);
            var httpResponseMessage = await ServerApi.PostSamlLogin(data);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string jsonResponse = await httpResponseMessage.Content.ReadAsStringAsync();
                response = JsonHelper.DeserializeObject<JsonSamlLoginResponse>(jsonResponse) ?? new JsonSamlLoginResponse();

            }
            return response;
        }

        /// <summary>
        /// The resource id goes to the endpoint path and both passwords go in the body. Returns
        /// true on an accepted status, false on other failures, and throws on BadRequest.
        /// </summary>
        internal async Task<bool> ChangeUserPassword(string resourceId, string newPassword, string confirmedPassword)
        {
            JsonChangePasswordRequest request = new JsonChangePasswordRequest
            {
                NewPassword = newPassword,
                ConfirmedNewPassword = confirmedPassword,
            };

            string data = JsonConvert.SerializeObject(request);
            Logger.Info(DEBUG_TAG, $"Changing password for User: {resourceId}");
            var httpResponseMessage = await ServerApi.PostChangeUserPassword(resourceId, data);
            // Checked before VerifyHTTPStatusCode so a server validation failure turns into an
            // AssistedLivingException carrying GetValidationFailureMessage's text instead of a
            // plain false.
            if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                string message = await GetValidationFailureMessage(httpResponseMessage);
                Logger.Warn(DEBUG_TAG, $"Server denied changing password due to: {message}");
                throw new AssistedLivingException(AssistedLivingErrorCode.ValidationFailureException, message);
            }

            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                Logger.Info(DEBUG_TAG, "Password was changed successfull");
                return true;
            }

            Logger.Warn(DEBUG_TAG, "Failed to change password");
            return false;
        }

        #endregion

        #region Registration, Notifications
        /// <summary>
        /// Sends the device's identity, version, OS and app type. Returns the deserialized
        /// registration on an accepted status; otherwise it logs the status code and returns null.
        /// </summary>
        internal async Task<JsonDeviceRegistrationResponse> RegisterDevice(string identifier, string deviceName, string phoneNumer, string appVersion, string bluetoothAddress, string externalId, string operatingSystemName, string operatingSystemVersion, SharedCore.Model.AppType appType)
        {
            JsonDeviceRegistrationRequest request = new JsonDeviceRegistrationRequest
            {
                AppVersion = appVersion,
                BluetoothAddress = bluetoothAddress,
                DeviceName = deviceName,
                Identifier = identifier,
                PhoneNumber = phoneNumer,
                ExternalId = externalId,
                OperatingSystemName = operatingSystemName,
                OperatingSystemVersion = operatingSystemVersion,
                AppType = appType
            };
            string data = JsonConvert.SerializeObject(request);
            var httpResponseMessage = await ServerApi.Register(data);

            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Register aginst Care backend was successfull");
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                JsonDeviceRegistrationResponse response = JsonConvert.DeserializeObject<JsonDeviceRegistrationResponse>(json);
                return response;
            }
            else
            {
                Logger.Warn(DEBUG_TAG, $"Register aginst Care backend was unsuccessfull, HttpError: {httpResponseMessage.StatusCode}");
            }
            return null;
        }

        /// <summary>
        /// Registers the push token for this device. Convert.ToInt32 turns a null DeviceId into 0
        /// and throws if the value cannot be read as an integer.
        /// </summary>
        internal async Task<bool> RegisterForNotifications(string deviceToken)
        {
            JsonRegisterForNotificationsRequest request = new JsonRegisterForNotificationsRequest
            {
                DeviceId = Convert.ToInt32(DeviceId)
            };
            // Maps the Xamarin runtime platform to the shared Platform value; macOS uses the iOS
            // value, and any other platform throws before a request is sent.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    request.Platform = SharedCore.Helpers.Platform.Android;
                    break;
                case Device.UWP:
                    request.Platform = SharedCore.Helpers.Platform.Uwp;
                    break;
                case Device.macOS:
                case Device.iOS:
                    request.Platform = SharedCore.Helpers.Platform.Ios;
                    break;
                default:
                    throw new PlatformNotSupportedException();
            }


            // The push token travels as PushChannel and the core ApplicationId setting as
            // RegistrationIdentifier.
            request.PushChannel = deviceToken;
            request.RegistrationIdentifier = this.settingsManager.GetCoreSetting<string>(SharedSettingTypes.ApplicationId);
            string data = JsonConvert.SerializeObject(request);
            var httpResponseMessage = await ServerApi.RegisterForNotifications(data);

            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Exported Application settings
        
        /// <summary>
        /// Looks settings up by the given identifier rather than DeviceId; returns null when the
        /// status is not accepted.
        /// </summary>
        internal async Task<JsonUnregisteredSettingsResponse> GetUnregisteredSettings(string identifier)
        {
            var httpResponseMessage = await ServerApi.GetUnregisteredSettings(identifier);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                JsonUnregisteredSettingsResponse response = JsonConvert.DeserializeObject<JsonUnregisteredSettingsResponse>(json);
                return response;
            }
            return null;
        }
        /// <summary>
        /// Fetches settings for the current DeviceId; returns null on a failed status, and can also
        /// return null if JsonHelper gives null for the body.
        /// </summary>
        internal async Task<JsonSettingsResponse> GetAppSettings()
        {
            var httpResponseMessage = await ServerApi.GetAppSettings(DeviceId);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                JsonSettingsResponse response = JsonHelper.DeserializeObject<JsonSettingsResponse>(json);
                return response;
            }

            return null;
        }

        #endregion

        #region Organizations
        /// <summary>
        /// Never returns null: an empty OrganizationsResponse is returned on a failed status or a
        /// null deserialization.
        /// </summary>
        internal async Task<OrganizationsResponse> GetOrganizations()
        {
            OrganizationsResponse orgRsp = new OrganizationsResponse();
            var httpResponseMessage = await ServerApi.GetOrganizations(DeviceId);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                orgRsp = JsonHelper.DeserializeObject<OrganizationsResponse>(json) ?? new OrganizationsResponse();
            }
            return orgRsp;
        }
        #endregion

        #region Clients
        /// <summary>
        /// Passes the organization ids to ServerApi. On failure it returns a ClientsResponse whose
        /// Clients list is empty, so callers can iterate without a null check.
        /// </summary>
        internal async Task<ClientsResponse> GetClients(List<string> organizations)
        {
            ClientsResponse clRsp = new ClientsResponse();
            var httpResponseMessage = await ServerApi.GetClients(organizations);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                clRsp = JsonHelper.DeserializeObject<ClientsResponse>(json) ?? new ClientsResponse();
            }
            return clRsp;
        }
        #endregion

        #region Resources
        /// <summary>
        /// Same pattern as GetClients: an empty ResourcesResponse on a failed status or a null
        /// body.
        /// </summary>
        internal async Task<ResourcesResponse> GetResources(List<string> organizations)
        {
            ResourcesResponse myRsp = new ResourcesResponse();
            var httpResponseMessage = await ServerApi.GetResources(organizations);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                myRsp = JsonHelper.DeserializeObject<ResourcesResponse>(json) ?? new ResourcesResponse();
            }
            return myRsp;
        }

        /// <summary>
        /// Unlike its neighbours this starts as null, so a failed status returns null, while an
        /// accepted status with a null body gives an empty object.
        /// </summary>
        internal async Task<JsonRestrictedResourcesResponse> GetRestrictedResources(List<string> organizations)
        {
            JsonRestrictedResourcesResponse myResponse = null;
           
            var httpResponseMessage = await ServerApi.GetRestrictedResources(organizations);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                myResponse = JsonHelper.DeserializeObject<JsonRestrictedResourcesResponse>(json) ?? new JsonRestrictedResourcesResponse();
            }
            return myResponse;
        }
        #endregion

        #region Groups
        /// <summary>
        /// Returns a GroupsResponse with an empty Groups list when the status fails or the body
        /// deserializes to null.
        /// </summary>
        internal async Task<GroupsResponse> GetGroups(List<string> organizations)
        {
            GroupsResponse myRsp = new GroupsResponse();
            var httpResponseMessage = await ServerApi.GetGroups(organizations);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                myRsp = JsonHelper.DeserializeObject<GroupsResponse>(json) ?? new GroupsResponse();
            }
            return myRsp;
        }
        #endregion

        #region Permissions

        /// <summary>
        /// Takes no organization filter or device id; falls back to an empty
        /// JsonPermissionsResponse.
        /// </summary>
        internal async Task<JsonPermissionsResponse> GetPermissions()
        {
            JsonPermissionsResponse myRsp = new JsonPermissionsResponse();
            var httpResponseMessage = await ServerApi.GetPermissions();
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                myRsp = JsonHelper.DeserializeObject<JsonPermissionsResponse>(json) ?? new JsonPermissionsResponse();
            }
            return myRsp;
        }

        /// <summary>
        /// Same fallback rule as GetPermissions: an empty JsonRoleTypesResponse instead of null.
        /// </summary>
        internal async Task<JsonRoleTypesResponse> GetRoleTypes()
        {
            JsonRoleTypesResponse myRsp = new JsonRoleTypesResponse();
            var httpResponseMessage = await ServerApi.GetRoleTypes();
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                myRsp = JsonHelper.DeserializeObject<JsonRoleTypesResponse>(json) ?? new JsonRoleTypesResponse();
            }
            return myRsp;
        }

        #endregion

        #region Client messages

        /// <summary>
        /// The message id addresses the endpoint and the reader's resource id goes in the body.
        /// BadRequest throws AssistedLivingException with the server's message, other failures
        /// return false.
        /// </summary>
        internal async Task<bool> ClientMessageMarkAsRead(string messageId, string resourceId)
        {
            JsonClientMessageReadBy request = new JsonClientMessageReadBy
            {
                ResourceId = resourceId
            };
            string data = JsonConvert.SerializeObject(request);
            var httpResponseMessage = await ServerApi.MarkClientMessageRead(messageId, data);
            if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                string message = await GetValidationFailureMessage(httpResponseMessage);
                Logger.Warn(DEBUG_TAG, $"Server denied marking client message read due to: {message}");
                throw new AssistedLivingException(AssistedLivingErrorCode.ValidationFailureException, message);
            }
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                Logger.Info(DEBUG_TAG, "ClientMessage marked as read");
                return true;
            }
            Logger.Warn(DEBUG_TAG, "Failed to marked as read");
            return false;
        }

        /// <summary>
        /// Fetches messages across the given organizations; on failure the result holds an empty
        /// ClientMessages list.
        /// </summary>
        internal async Task<JsonClientMessagessResponse> GetClientMessages(List<string> organizations)
        {
            JsonClientMessagessResponse jsonResponse = new JsonClientMessagessResponse();

            var httpResponseMessage = await ServerApi.GetClientMessages(organizations);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode) == true)
            {
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                jsonResponse = JsonHelper.DeserializeObject<JsonClientMessagessResponse>(json) ?? new JsonClientMessagessResponse();
            }

            return jsonResponse;
        }

        /// <summary>
        /// Overload for a single client using GetClientMessagesForClient, with the same empty-list
        /// fallback.
        /// </summary>
        internal async Task<JsonClientMessagessResponse> GetClientMessages(string clientId)
        {
            JsonClientMessagessResponse jsonResponse = new JsonClientMessagessResponse();
            var httpResponseMessage = await ServerApi.GetClientMessagesForClient(clientId);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode) == true)
            {
                string json = await httpResponseMessage.Content.ReadAsStringAsync();
                jsonResponse = JsonHelper.DeserializeObject<JsonClientMessagessResponse>(json) ?? new JsonClientMessagessResponse();
            }
            return jsonResponse;
        }

        /// <summary>
        /// Copies the model's author, client, time and text into the request. WrittenAt is sent as
        /// an ISO 8601 UTC string, and the message's ObjectId is passed to the endpoint alongside
        /// the body.
        /// </summary>
        internal async Task<bool> CreateClientMessage(ClientMessage clientMessage)
        {

            JsonCreateClientMessageRequest request = new JsonCreateClientMessageRequest
            {
                ResourceId = clientMessage.WrittenByResourceId,
                ClientId = clientMessage.ClientId,
                WrittenAt = DateTimeHandler.GetISO8601UTCString(clientMessage.WrittenAt),
                Text = clientMessage.Message
            };

            string data = JsonConvert.SerializeObject(request);
            var httpResponseMessage = await ServerApi.CreateClientMessage(clientMessage.ObjectId, data);
            // BadRequest is handled first so validation errors surface as AssistedLivingException
            // rather than false.
            if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                string message = await GetValidationFailureMessage(httpResponseMessage);
                Logger.Debug(DEBUG_TAG, $"Server denied Create ClientMessage due to: {message}");
                throw new AssistedLivingException(AssistedLivingErrorCode.ValidationFailureException, message);
            }

            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "ClientMessage was Created successfull");
                return true;
            }

            Logger.Warn(DEBUG_TAG, "ClientMessage was Created unsuccessfull");
            return false;
        }

        /// <summary>
        /// Returns only whether the delete status was accepted; no body is read.
        /// </summary>
        internal async Task<bool> DeleteClientMessage(string messageId)
        {
            var httpResponseMessage = await ServerApi.DeleteClientMessage(messageId);
            if (VerifyHTTPStatusCode(httpResponseMessage.StatusCode))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Reporting
        /// <summary>
        /// Chooses the endpoint by the report's runtime type, testing the types in the order
        /// written so the first match wins. Each supported type is mapped with Mapper.MapFromModel
        /// into its request type and serialized. Any other type throws NotSupportedException before
        /// anything is sent.
        /// </summary>
        internal async Task<bool> SubmitReport(Report report)
        {
            // Left unassigned here; every branch below either assigns both or throws, which
            // satisfies definite assignment.
            System.Net.Http.HttpResponseMessage httpResponseMessage;
            System.Net.HttpStatusCode httpStatusCode;

            if (report is ResourceLoggedInOfflineReport)
            {
                JsonResourceLoggedInOfflineReportRequest resourceLoggedInOfflineReport = Mapper.MapFromModel<JsonResourceLoggedInOfflineReportRequest>(report);
                httpResponseMessage = await ServerApi.ReportResourceLoggedInOffline(JsonConvert.SerializeObject(resourceLoggedInOfflineReport));
                httpStatusCode = httpResponseMessage.StatusCode;
            }
            else if (report is ResourceLoggedOutOfflineReport)
            {
                JsonResourceLoggedOutOfflineReportRequest resourceLoggedOutOfflineReport = Mapper.MapFromModel<JsonResourceLoggedOutOfflineReportRequest>(report);
                httpResponseMessage = await ServerApi.ReportResourceLoggedOutOffline(JsonConvert.SerializeObject(resourceLoggedOutOfflineReport));
                httpStatusCode = httpResponseMessage.StatusCode;
            }
            else if (report is AppVersionReport)
            {
                JsonMobilePhonesVersionRequest appReport = Mapper.MapFromModel<JsonMobilePhonesVersionRequest>(report);
                httpResponseMessage = await ServerApi.putAppReportUpdated(JsonConvert.SerializeObject(appReport));
                httpStatusCode = httpResponseMessage.StatusCode;
            }
            else if (report is ClientInformaionViewedReport)
            {
                // This endpoint takes a list of logs, so the single mapped report is wrapped as a
                // one-entry Logs list.
                JsonClientInformaionViewedReport rep = new JsonClientInformaionViewedReport
                {
                    Logs = new List<JsonLog> { Mapper.MapFromModel<JsonLog>(report) }
                };

                httpResponseMessage = await ServerApi.ReportClientInformationViewed(JsonConvert.SerializeObject(rep));
                httpStatusCode = httpResponseMessage.StatusCode;
            }
            else
            {
                throw new NotSupportedException($"{report.GetType().ToString()} rapporttypen hanteras inte");
            }

            // A single status check shared by all report types decides the result.
            if (VerifyHTTPStatusCode(httpStatusCode))
            {
                Logger.Debug(DEBUG_TAG, "SubmitReport was successfull");
                return true;
            }
            Logger.Debug(DEBUG_TAG, "SubmitReport was unsuccessfull --------------");

            return false;
        }
        #endregion

    }
}
