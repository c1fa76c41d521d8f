using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Server.Request;
using DalviDex.AssistedLiving.DigitalKey.Server.Response;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server
{
    public partial class ServerConnection: AbstractAssistedLivingServerConnector<IDigitalKeyApi>
    {
        /// <summary>
        /// Connects a lock to a client.
        /// </summary>
        /// <param name="lockId">The lock's id.</param>
        /// <param name="clientId">The client id.</param>
        /// <returns>True if the connection was successfull.</returns>
        public async Task<bool> ConnectLockToClient(string lockId, int clientId)
        {
            // The request is stamped with the current UTC time; ClientIds is a list, but this
            // method always sends exactly one id.
            var request = new JsonConnectClientRequest
            {
                ConnectedAt = DateTime.UtcNow,
                ClientIds = new List<int> { clientId }
            };

            var response = await ServerApi.ConnectClient(lockId, JsonConvert.SerializeObject(request));
            // BadRequest and Conflict are checked before the generic status check so they become
            // exceptions carrying a reason instead of a plain false.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // The server's validation text is read from the body and passed into the exception
                // so the caller can show why the link was refused.
                var validationMessage = await GetValidationFailureMessage(response);
                Logger.Debug(DEBUG_TAG, $"Server denied connect lock to client due to: {validationMessage}");
                throw new AssistedLivingException(AssistedLivingErrorCode.ServerBadRequest, validationMessage);
            }
            else if (response.StatusCode == HttpStatusCode.Conflict)
            {
                Logger.Debug(DEBUG_TAG, "Server denied connect lock to client due to a server conflict.");
                // Conflict uses the shared core error type, so callers must catch it separately
                // from AssistedLivingException.
                throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.ServerConflict);
            }
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Connect lock to client was successfull");
                return true;
            }

            // Any status other than BadRequest or Conflict that fails verification ends here as
            // false without an exception.
            Logger.Debug(DEBUG_TAG, "Connect lock to client was unsuccessfull");
            return false;
        }

        /// <summary>
        /// Connects a lock to a location.
        /// </summary>
        /// <param name="lockId">The lock's id.</param>
        /// <param name="locationId">The location id.</param>
        /// <returns>True if the connection was successfull.</returns>
        public async Task<bool> ConnectLockToLocation(string lockId, int locationId)
        {
            // The connection time is sent in UTC, matching ConnectLockToClient.
            var request = new JsonConnectLocationRequest
            {
                ConnectedAt = DateTime.UtcNow,
                LocationId = locationId
            };

            var response = await ServerApi.ConnectLocation(lockId, JsonConvert.SerializeObject(request));
            // Only Conflict raises an error for location links; a BadRequest falls through to the
            // generic status check and returns false.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                Logger.Debug(DEBUG_TAG, "Server denied connect lock to location due to a server conflict.");
                throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.ServerConflict);
            }
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                Logger.Debug(DEBUG_TAG, "Connect lock to location was successfull");
                return true;
            }

            Logger.Debug(DEBUG_TAG, "Connect lock to location was unsuccessfull");
            return false;
        }

        /// <summary>
        /// Disconnectes a lock with all its associations to locations and clients.
        /// </summary>
        /// <param name="lockId">The lock's id to disconnect.</param>
        /// <returns>True if the disconnection was successfull.</returns>
        public async Task<bool> DisconnectLock(string lockId)
        {
            // Only the status code is checked; no specific error is raised, so a rejected
            // disconnect is reported only as false.
            var response = await ServerApi.DisconnectLock(lockId);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the battery status for a specific BLE lock.
        /// </summary>
        /// <param name="lockId">The BLE lock's id.</param>
        /// <returns>JsonBatteryStatusResponse object.</returns>
        public async Task<JsonBatteryStatusResponse> GetBatteryStatus(string lockId)
        {
            // Stays null when the status check fails; callers must handle a null result.
            JsonBatteryStatusResponse responseObject = null;

            var response = await ServerApi.GetBatteryStatus(lockId);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                // Uses JsonConvert directly rather than JsonHelper, so a malformed body surfaces
                // as a Newtonsoft exception here.
                responseObject = JsonConvert.DeserializeObject<JsonBatteryStatusResponse>(responseContent);
                return responseObject;
            }

            return responseObject;
        }

        /// <summary>
        /// Gets the blacklist of all blocked key files.
        /// </summary>
        /// <param name="organizations">A list of organizations to load the blacklist from. If the list is empty, the blacklist is loaded from all organizations.</param>
        /// <returns>JsonBlacklistResponse object.</returns>
        public async Task<JsonBlacklistResponse> GetBlacklists(List<string> organizations)
        {
            // Starts as an empty response so a failed status code also returns an empty object
            // instead of null, unlike GetBatteryStatus and GetKeyFiles.
            var responseObject = new JsonBlacklistResponse();

            var response = await ServerApi.GetBlacklists(organizations);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                // JsonHelper may return null for an empty or unparsable body; the check below
                // keeps the method from ever returning null.
                responseObject = JsonHelper.DeserializeObject<JsonBlacklistResponse>(responseContent);

                // Ensure responseObject is not null
                if (responseObject == null)
                {
                    responseObject = new JsonBlacklistResponse();
                }
            }

            return responseObject;
        }

        /// <summary>
        /// Gets a list of all existing bluetooth tags.
        /// </summary>
        /// <param name="organizations">A list of organizations to load the tags from. If the list is empty, the tags are loaded from all organizations.</param>
        /// <returns>A list of IDs of all registered bluetooth tags stored at the server site.</returns>
        public async Task<JsonBluetoothTagsResponse> GetBluetoothTags(List<string> organizations)
        {
            var response = await ServerApi.GetBluetoothTags(organizations);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                // Falls back to an empty response both on a null deserialization and, below, on a
                // failed status, so callers never receive null.
                return JsonHelper.DeserializeObject<JsonBluetoothTagsResponse>(responseContent) ?? new JsonBluetoothTagsResponse();
            }
            return new JsonBluetoothTagsResponse();
        }

        /// <summary>
        /// Gets a key file for a specific digital key lock.
        /// </summary>
        /// <param name="lockId">The lock id to load the key file for.</param>
        /// <returns>A valid key file. If an error happen, null is returned.</returns>
        public async Task<KeyFile> GetKeyFile(string lockId)
        {
            KeyFile keyFile = null;

            var response = await ServerApi.GetKeyFile(lockId);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                var jsonResponse = JsonHelper.DeserializeObject<JsonKeyfileResponse>(responseContent);
                // A successful status with an empty body or a missing KeyFile still yields null,
                // the same as a failed request.
                if (jsonResponse?.KeyFile != null)
                {
                    keyFile = Mapper.MapToModel<JsonKeyFile, KeyFile>(jsonResponse.KeyFile);
                    // The mapped key file gets the requested lock id as its ObjectId, so callers
                    // can match it to the lock regardless of what the payload carried.
                    keyFile.ObjectId = lockId;
                }
            }

            return keyFile;
        }

        /// <summary>
        /// Gets all key files.
        /// </summary>
        /// <param name="organizations">A list of organizations to load the key files from. If the list is empty, the key files from all organizations are loaded.</param>
        /// <returns>JsonGetKeyFilesResponse object.</returns>
        public async Task<JsonGetKeyFilesResponse> GetKeyFiles(List<string> organizations)
        {
            JsonGetKeyFilesResponse responseObject = null;

            var response = await ServerApi.GetKeyFiles(DeviceId, organizations, false);
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                responseObject = JsonHelper.DeserializeObject<JsonGetKeyFilesResponse>(responseContent);
            }

            return responseObject;
        }

        /// <summary>
        /// Same endpoint as GetKeyFiles but with the flag set to true; DeviceId is sent so the
        /// server can tell which device is asking. Returns null when the status check fails or the
        /// body deserializes to nothing.
        /// </summary>
        public async Task<JsonGetKeyFilesResponse> GetChangedKeyFilesSince(List<string> organizations)
        {
            JsonGetKeyFilesResponse responseObject = null;

            var response = await ServerApi.GetKeyFiles(DeviceId, organizations, true);

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                responseObject = JsonHelper.DeserializeObject<JsonGetKeyFilesResponse>(responseContent);
            }

            return responseObject;
        }
    }
}
