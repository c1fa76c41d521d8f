/*
 * Fetches lock, key, schedule, location and parameter data from the server and sends lock connect
 * and disconnect commands, each through one call on the inherited ServerApi. Every read method
 * follows the same path: await the HTTP response, gate on VerifyHTTPStatusCode, read the body as a
 * string, then deserialize it into a response type. What a failed call returns differs by method:
 * some return null, others a new empty response object, so callers must check per method. GetLocks
 * falls back from V2 to V1 on a 404 and records that in analytics. The connect methods turn
 * certain status codes into exceptions and report every other outcome as a boolean.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Server.Request;
using DalviDex.AssistedLiving.DigitalKey.Server.Response;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Server;
using SharedCore.Logging;
using System;
using SharedCore.Analytics;
using Newtonsoft.Json;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;

namespace DalviDex.AssistedLiving.DigitalKey.Server
{
    public partial class ServerConnection : AbstractAssistedLivingServerConnector<IDigitalKeyApi>
    {
        /// <summary>
        /// Used only by GetLocks, to record when the V1 fallback endpoint had to be used.
        /// </summary>
        private readonly IAnalytics analytics;
        /// <summary>
        /// Tag passed to every Logger.Debug call in this class.
        /// </summary>
        private readonly string DEBUG_TAG = "ServerConnection";

        /// <summary>
        /// The API implementation is resolved through Xamarin's DependencyService when the object
        /// is built, so a platform implementation of IDigitalKeyApi must be registered before a
        /// ServerConnection is created.
        /// </summary>
        internal ServerConnection(IDigitalKeyAuthorization assistedLivingAuthorization, ISettingsManager settings, IAnalytics analytics) 
            : base(assistedLivingAuthorization, settings, DependencyService.Get<IDigitalKeyApi>())
        {
            this.analytics = analytics;
        }
      
        #region Api Functions

        internal async Task<JsonLockAccessSchedulesResponse> GetLockAccessSchedules(List<string> organizations)
        {
            // Stays null when the status check fails, so callers must handle a null result rather
            // than an empty response.
            JsonLockAccessSchedulesResponse jsonResponse = null;

            var myRsp = await ServerApi.GetLockAccessSchedules(organizations);
            if(VerifyHTTPStatusCode(myRsp.StatusCode))
            {
                var jsonString = await myRsp.Content.ReadAsStringAsync();
                // Unlike most methods below, there is no fallback to a new object here, so
                // whatever the deserializer returns is passed straight to the caller.
                jsonResponse = JsonHelper.DeserializeObject<JsonLockAccessSchedulesResponse>(jsonString);
            }

            return jsonResponse;
        }

        internal async Task<JsonRestrictedLocksResponse> GetRestrictedLocks(List<string> organizations)
        {
            // Null on failure, following the same convention as GetLockAccessSchedules.
            JsonRestrictedLocksResponse jsonResponse = null;

            var myRsp = await ServerApi.GetRestrictedLocks(organizations);
            if (VerifyHTTPStatusCode(myRsp.StatusCode))
            {
                var jsonString = await myRsp.Content.ReadAsStringAsync();
                jsonResponse = JsonHelper.DeserializeObject<JsonRestrictedLocksResponse>(jsonString);
            }

            return jsonResponse;
        }

        internal async Task<JsonGetKeyFilesResponse> GetKeyFiles(List<string> organizations)
        {
            JsonGetKeyFilesResponse Rsp = null;

            // The device id goes with the request, and the false flag selects the connected
            // variant; GetKeyFilesDisconnected sends true with no organizations.
            var myRsp = await ServerApi.GetKeyFiles(DeviceId, organizations, false);
            if (VerifyHTTPStatusCode(myRsp.StatusCode))
            {
                var jsonString = await myRsp.Content.ReadAsStringAsync();
                Rsp = JsonHelper.DeserializeObject<JsonGetKeyFilesResponse>(jsonString);
            }
            return Rsp;
        }

        internal async Task<JsonGetKeyFilesResponse> GetKeyFilesDisconnected()
        {
            // Null on failure, matching GetKeyFiles.
            JsonGetKeyFilesResponse Rsp = null;

            // An empty organization list is sent because the disconnected variant is selected by
            // the true flag rather than by organizations.
            var myRsp = await ServerApi.GetKeyFiles(DeviceId, new List<string>(), true);
            if (VerifyHTTPStatusCode(myRsp.StatusCode))
            {
                var jsonString = await myRsp.Content.ReadAsStringAsync();
                Rsp = JsonHelper.DeserializeObject<JsonGetKeyFilesResponse>(jsonString);
            }
            return Rsp;
        }

        internal async Task<JsonMedicineCabinetsResponse> GetMedicineCabinets(List<string> organizations)
        {
            var myRsp = await ServerApi.GetMedicineCabinets(organizations);
            if (VerifyHTTPStatusCode(myRsp.StatusCode))
            {
                var jsonString = await myRsp.Content.ReadAsStringAsync();
                var jsonResponse = JsonHelper.DeserializeObject<JsonMedicineCabinetsResponse>(jsonString);
                return jsonResponse;
            }
            // Null on a failed status, unlike GetLocations below, which always returns an object.
            return null;
        }

        internal async Task<JsonLocationsResponse> GetLocations(List<string> organizations)
        {
            var myRsp = await ServerApi.GetLocations(organizations);
            if (VerifyHTTPStatusCode(myRsp.StatusCode))
            {
                var jsonString = await myRsp.Content.ReadAsStringAsync();
                // The ?? fallback means callers get an empty response, never null, even if the
                // body deserializes to null.
                return JsonHelper.DeserializeObject<JsonLocationsResponse>(jsonString) ?? new JsonLocationsResponse();
            }
            return new JsonLocationsResponse();
        }

        internal async Task<JsonLocksResponse> GetLocks(List<string> organizations)
        {
            // Starts as an empty response so that a failed status still returns a non-null object.
            JsonLocksResponse jsonLockResponse = new JsonLocksResponse();

            var myRsp = await ServerApi.GetLocks(organizations, ApiVersion.V2);

            // A 404 from V2 is treated as a server that only supports V1. Analytics records the
            // use of the older endpoint, and the request is repeated against V1. Any other V2
            // status skips the retry and goes straight to the status check below.
            if (myRsp.StatusCode == HttpStatusCode.NotFound)
            {
                analytics.TrackEvent("Deprecated code used", new Dictionary<string, string> { { "Type", "API" }, { "API-Method", string.Format("{0} - {1}", "GetLocks", ApiVersion.V1) } });
                myRsp = await ServerApi.GetLocks(organizations, ApiVersion.V1);
            }

            // This checks whichever response is current, so after a fallback the V1 result decides
            // success.
            if (VerifyHTTPStatusCode(myRsp.StatusCode))
            {
                var jsonString = await myRsp.Content.ReadAsStringAsync();
                jsonLockResponse = JsonHelper.DeserializeObject<JsonLocksResponse>(jsonString) ?? new JsonLocksResponse();
            }

            return jsonLockResponse;
        }

        internal async Task<JsonLocksBatteryStatusResponse> GetLocksWithBatteryStatus(List<string> organizations, DigitalKey.Model.BatteryStatus batteryStatus)
        {
            JsonLocksBatteryStatusResponse response = new JsonLocksBatteryStatusResponse();

            // The enum is sent as its integer value, which the server uses to filter locks by
            // battery status.
            var rsp = await ServerApi.GetLocksWithBatteryStatus(organizations, (int)batteryStatus);
            if(VerifyHTTPStatusCode(rsp.StatusCode))
            {
                var jsonString = await rsp.Content.ReadAsStringAsync();
                response = JsonHelper.DeserializeObject<JsonLocksBatteryStatusResponse>(jsonString) ?? new JsonLocksBatteryStatusResponse();

                // Each returned lock is stamped with the requested battery status, so the filter
                // value is kept on the model for callers. For example, asking with a status whose
                // integer value is 2 leaves every returned lock with BatteryStatus 2.
                foreach(var l in response.Locks)
                {
                    l.BatteryStatus = (int)batteryStatus;
                }
            }
            return response;
        }

        internal async Task<JsonLocksResponse> GetLocksDisconnected()
        {
            // Unlike GetLocks, there is no version fallback here; a failed status returns this
            // empty response.
            JsonLocksResponse myRsp = new JsonLocksResponse();

            var response = await ServerApi.GetLocksDisconnected();
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var jsonString = await response.Content.ReadAsStringAsync();
                myRsp = JsonHelper.DeserializeObject<JsonLocksResponse>(jsonString) ?? new JsonLocksResponse();
            }
            return myRsp;
        }

        internal async Task<JsonKeysafesResponse> GetKeySafes(List<string> organizations)
        {
            // Empty response on failure or on a null deserialization, never null.
            JsonKeysafesResponse myRsp = new JsonKeysafesResponse();

            var response = await ServerApi.GetKeySafes(organizations);
            if(VerifyHTTPStatusCode(response.StatusCode))
            {
                var jsonString = await response.Content.ReadAsStringAsync();
                myRsp = JsonHelper.DeserializeObject<JsonKeysafesResponse>(jsonString) ?? new JsonKeysafesResponse();
            }
            return myRsp;
        }

        internal async Task<JsonBluetoothTagsResponse> GetBluetoothTags(List<string> organizations)
        {
            var response = await ServerApi.GetBluetoothTags(organizations);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var jsonString = await response.Content.ReadAsStringAsync();
                var jsonResponse = JsonHelper.DeserializeObject<JsonBluetoothTagsResponse>(jsonString) ?? new JsonBluetoothTagsResponse();
                return jsonResponse;
            }
            // Failure yields an empty response, matching the ?? fallback in the success branch.
            return new JsonBluetoothTagsResponse();
        }

        internal async Task<JsonLockKeysResponse> GetLockKeys(List<string> organizations, bool downloadAll)
        {
            JsonLockKeysResponse response = new JsonLockKeysResponse();

            // The time of the last access sync is read from settings. It is only used for the
            // incremental request, but it is read before the branch either way.
            var lockKeysTimeStamp = settingsManager.GetCoreSetting<DateTime>(DigitalKeySettingTypes.AccessesSyncedTime);

            HttpResponseMessage myRsp;
            // downloadAll fetches every lock key. Otherwise only keys newer than the stored sync
            // time are requested, with that time formatted as an ISO 8601 UTC string.
            if(downloadAll)
            {
                myRsp = await ServerApi.GetLockKeys(organizations);
            }
            else
            {
                myRsp = await ServerApi.GetLockKeysNew(organizations, DateTimeHandler.GetISO8601UTCString(lockKeysTimeStamp));
            }

            if (VerifyHTTPStatusCode(myRsp.StatusCode))
            {
                var jsonString = await myRsp.Content.ReadAsStringAsync();
                // Both request paths deserialize into the same response type.
                response = JsonHelper.DeserializeObject<JsonLockKeysResponse>(jsonString) ?? new JsonLockKeysResponse();
            }
          
            return response;
        }

        internal async Task<JsonLockKeysResponse> GetLockKeysDisconnected()
        {
            // Empty response if the status check fails.
            JsonLockKeysResponse myRsp = new JsonLockKeysResponse();

            var rsp = await ServerApi.GetLockKeysDisconnected();
            if (VerifyHTTPStatusCode(rsp.StatusCode))
            {
                var jsonString = await rsp.Content.ReadAsStringAsync();
                myRsp = JsonHelper.DeserializeObject<JsonLockKeysResponse>(jsonString) ?? new JsonLockKeysResponse();
            }
          
            return myRsp;
        }

        internal async Task<JsonBlacklistResponse> GetBlacklists(List<string> organizations)
        {
            // Same empty-on-failure convention as the other collection reads.
            JsonBlacklistResponse myRsp = new JsonBlacklistResponse();

            var rsp = await ServerApi.GetBlacklists(organizations);
            if (VerifyHTTPStatusCode(rsp.StatusCode))
            {
                var jsonString = await rsp.Content.ReadAsStringAsync();
                myRsp = JsonHelper.DeserializeObject<JsonBlacklistResponse>(jsonString) ?? new JsonBlacklistResponse();
            }
            return myRsp;
        }

        internal async Task<JsonParameterFileResponse> GetParameters()
        {
            // An empty parameter response is returned when the call fails.
            JsonParameterFileResponse myRsp = new JsonParameterFileResponse();

            var rsp = await ServerApi.GetParameters();
            if(VerifyHTTPStatusCode(rsp.StatusCode))
            {
                var jsonString = await rsp.Content.ReadAsStringAsync();
                myRsp = JsonHelper.DeserializeObject<JsonParameterFileResponse>(jsonString) ?? new JsonParameterFileResponse();
            }

            return myRsp;
        }

        internal async Task<JsonPassThruResponse> GetPassthru(string lockId, string challengeCode)
        {
            JsonPassThruResponse myRsp = new JsonPassThruResponse();
            // The challenge code and the device id are sent with the lock id. The response is
            // returned as deserialized, with an empty object on failure.
            var rsp = await ServerApi.GetPassthru(lockId, DeviceId, challengeCode);
            if(VerifyHTTPStatusCode(rsp.StatusCode))
            {
                var jsonString = await rsp.Content.ReadAsStringAsync();
                myRsp = JsonHelper.DeserializeObject<JsonPassThruResponse>(jsonString) ?? new JsonPassThruResponse();
            }
            return myRsp;
        }

        internal async Task<DigitalKey.Model.KeyFile> GetKeyFile(string lockId)
        {
            // Null is returned both on a failed status and when the body carries no key file.
            DigitalKey.Model.KeyFile keyFileRsp = null;
            var response = await ServerApi.GetKeyFile(lockId);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var jsonString = await response.Content.ReadAsStringAsync();
                JsonKeyfileResponse myRsp = JsonHelper.DeserializeObject<JsonKeyfileResponse>(jsonString);
                // Only a present key file is mapped. A missing response or key file leaves the
                // result null instead of producing an empty model.
                if (myRsp?.KeyFile != null)
                {
                    // After mapping, ObjectId is set from the requested lock id, so the model is
                    // tied to the lock that was asked for.
                    keyFileRsp = Mapper.MapToModel<Model.JsonKeyFile, DigitalKey.Model.KeyFile>(myRsp.KeyFile, null);
                    keyFileRsp.ObjectId = lockId;
                }
            }
            return keyFileRsp;
        }

        internal async Task<JsonBatteryStatusResponse> GetBatteryStatus(string lockId)
        {
            // Null on failure.
            JsonBatteryStatusResponse response = null;
            var rsp = await ServerApi.GetBatteryStatus(lockId);
            if (VerifyHTTPStatusCode(rsp.StatusCode))
            {
                var jsonString = await rsp.Content.ReadAsStringAsync();
                // Deserialized with JsonConvert directly rather than JsonHelper as the other
                // methods are, and without a fallback object.
                response = JsonConvert.DeserializeObject<JsonBatteryStatusResponse>(jsonString);
                return response;
            }
            return response;
        }

        // Communication
        internal async Task<bool> ConnectLockToClient(string lockId, int clientId)
        {
            // Timestamped with the current UTC time, and the single client id is wrapped in a list
            // because the request carries a list of ids.
            var payload = new JsonConnectClientRequest
            {
                ConnectedAt = DateTime.UtcNow,
                ClientIds = new List<int> { clientId }
            };

            var rsp = await ServerApi.ConnectClient(lockId, JsonConvert.SerializeObject(payload));
            // The specific status codes are checked before VerifyHTTPStatusCode so that they raise
            // exceptions instead of being reported as a plain false. A 400 reads the server's
            // validation message and passes it on in the exception.
            if (rsp.StatusCode == HttpStatusCode.BadRequest)
            {
                var responseMessage = await GetValidationFailureMessage(rsp);
                Logger.Debug(DEBUG_TAG, string.Format("Server denied connect lock to client due to: {0}", responseMessage), nameof(ConnectLockToClient));
                throw new AssistedLivingException(AssistedLivingErrorCode.ValidationFailureException, responseMessage);
            }
            else if (rsp.StatusCode == HttpStatusCode.Conflict)
            {
                Logger.Debug(DEBUG_TAG, "Server denied connect lock to client due to a server conflict.", nameof(ConnectLockToClient));
                // A 409 is surfaced as a command sync conflict so callers can tell it apart from
                // an ordinary failure.
                throw new SharedCoreException(SharedCoreErrorCode.CommandSyncConflict);
            }
            else
            {
                // Any other status is reduced to true or false by the shared status check.
                if (VerifyHTTPStatusCode(rsp.StatusCode))
                {
                    Logger.Debug(DEBUG_TAG, "Connect lock to client was successfull", nameof(ConnectLockToClient));
                    return true;
                }
                else
                {
                    Logger.Debug(DEBUG_TAG, "Connect lock to client was unsuccessfull", nameof(ConnectLockToClient));
                    return false;
                }
            }
        }

        internal async Task<bool> ConnectLockToLocation(string lockId, int locationId)
        {
            // Carries a single location id and the current UTC time as the connection time.
            var payload = new JsonConnectLocationRequest
            {
                ConnectedAt = DateTime.UtcNow,
                LocationId = locationId
            };

            var rsp = await ServerApi.ConnectLocation(lockId, JsonConvert.SerializeObject(payload));
            // Only a 409 raises an exception here. Unlike ConnectLockToClient, a 400 is not
            // handled separately and ends up in the boolean branch.
            if (rsp.StatusCode == HttpStatusCode.Conflict)
            {
                Logger.Debug(DEBUG_TAG, "Server denied connect lock to location due to a server conflict.", nameof(ConnectLockToLocation));
                throw new SharedCoreException(SharedCoreErrorCode.CommandSyncConflict);
            }
            else
            {
                if (VerifyHTTPStatusCode(rsp.StatusCode))
                {
                    Logger.Debug(DEBUG_TAG, "Connect lock to location was successfull", nameof(ConnectLockToLocation));
                    return true;
                }
                else
                {
                    Logger.Debug(DEBUG_TAG, "Connect lock to location was unsuccessfull", nameof(ConnectLockToLocation));
                    return false;
                }
            }
        }

        internal async Task<bool> DisconnectLock(string lockId)
        {
            // There is no request body and no special status handling; the result is just whether
            // the status check passed.
            var rsp = await ServerApi.DisconnectLock(lockId);

            if(VerifyHTTPStatusCode(rsp.StatusCode))
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
