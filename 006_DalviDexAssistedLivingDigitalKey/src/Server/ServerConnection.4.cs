using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Server;
using SharedCore.Settings.Model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Auth.Cookie;
using DalviDex.AssistedLiving.DigitalKey.Business.Model.Live;
using DalviDex.AssistedLiving.DigitalKey.Server.Response;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.DigitalKey.Server
{
    public partial class ServerConnection : AbstractAssistedLivingServerConnector<IDigitalKeyApi>
    {
        /// <summary>
        /// Gets the locks the user has access to
        /// </summary>
        /// <param name="organizations">The organizations to include when fetching locks</param>
        /// <returns>The locks</returns>
        public async Task<JsonLocksResponse> GetLocks(List<string> organizations)
        {
            JsonLocksResponse locks = new JsonLocksResponse();

            // The V2 multi-external-id interface is tried first; only a 404 from it is taken as
            // the server lacking V2, so any other failure status is not retried on V1.
            HttpResponseMessage response = await ServerApi.GetLocks(organizations, ApiVersion.V2MultiExternalIds);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // Records each fall back to the V1 interface so its remaining use can be tracked
                // before it is removed.
                analytics.TrackEvent("Deprecated code used", new Dictionary<string, string>
                {
                    { "Type", "API" },
                    { "API-Method", $"{nameof(IDigitalKeyApi.GetLocks)} - {ApiVersion.V1Original}" },
                });

                // The V1 response replaces the V2 one, so the status check below judges only the
                // V1 call.
                response = await ServerApi.GetLocks(organizations, ApiVersion.V1Original);
            }

            // On a failed status the empty response created above is returned, so callers always
            // get a non-null object.
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string content = await response.Content.ReadAsStringAsync();

                locks = JsonHelper.DeserializeObject<JsonLocksResponse>(content);

                // Deserialising can yield null, for example when the body is empty or the JSON
                // literal null, so it is replaced by an empty response.
                if (locks == null)
                {
                    locks = new JsonLocksResponse();
                }
            }

            return locks;
        }

        /// <summary>
        /// Gets the locations the user has access to
        /// </summary>
        /// <param name="organizations">The organizations to include when fetching locations</param>
        /// <returns>The locations</returns>
        public async Task<JsonLocationsResponse> GetLocations(List<string> organizations)
        {
            HttpResponseMessage response = await ServerApi.GetLocations(organizations);

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string content = await response.Content.ReadAsStringAsync();
                return JsonHelper.DeserializeObject<JsonLocationsResponse>(content) ?? new JsonLocationsResponse();
            }
            else
            {
                return new JsonLocationsResponse();
            }
        }

        /// <summary>
        /// Gets the <see cref="LockAccessSchedule"/>s the user has access to grouped by lock
        /// </summary>
        /// <param name="organizations">The organizations to include when fetching lock access schedules</param>
        /// <returns>The lock access schedules grouped by lockExternalId</returns>
        public async Task<JsonLockAccessSchedulesResponse> GetLockAccessSchedules(List<string> organizations)
        {
            // Unlike locks, locations and key safes, this starts as null and is not replaced after
            // deserialising, so callers must handle null on a failed status or an empty body.
            JsonLockAccessSchedulesResponse accesses = null;

            HttpResponseMessage response = await ServerApi.GetLockAccessSchedules(organizations);

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string content = await response.Content.ReadAsStringAsync();

                accesses = JsonHelper.DeserializeObject<JsonLockAccessSchedulesResponse>(content);
            }

            return accesses;
        }

        /// <summary>
        /// Gets the <see cref="KeySafe"/>s the user has access to
        /// </summary>
        /// <param name="organizations">The organizations to include when fetching keysafes</param>
        /// <returns>The keysafes</returns>
        public async Task<JsonKeysafesResponse> GetKeySafes(List<string> organizations)
        {
            JsonKeysafesResponse keySafes = new JsonKeysafesResponse();

            HttpResponseMessage response = await ServerApi.GetKeySafes(organizations);

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string content = await response.Content.ReadAsStringAsync();

                keySafes = JsonHelper.DeserializeObject<JsonKeysafesResponse>(content) ?? new JsonKeysafesResponse();
            }

            return keySafes;
        }

        /// <summary>
        /// Gets the <see cref="LockKey"/>s the user has access to
        /// </summary>
        /// <param name="organizations">The organizations to include when fetching lock keys</param>
        /// <param name="downloadAll">Indicates if older keys should be downloaded like if the user changed organization</param>
        /// <returns>The lock keys</returns>
        public async Task<JsonLockKeysResponse> GetLockKeys(List<string> organizations, bool downloadAll)
        {
            JsonLockKeysResponse accesses = new JsonLockKeysResponse();

            // The last sync time is read even when everything is downloaded; it is only sent to
            // the server for the incremental request.
            DateTime changedAfterDate = settingsManager.GetCoreSetting<DateTime>((CoreSettingType)DigitalKeySettingTypes.AccessesSyncedTime);

            HttpResponseMessage response = null;

            // A full download ignores the stored sync time so keys changed before it, such as
            // after switching organization, are fetched again.
            if (downloadAll)
            {
                response = await ServerApi.GetLockKeys(organizations);
            }
            else
            {
                // Only keys changed after the stored time are requested, sent as an ISO 8601 UTC
                // string. If no time has been stored, the setting's default value is what gets
                // sent.
                response = await ServerApi.GetLockKeysNew(organizations, DateTimeHandler.GetISO8601UTCString(changedAfterDate));
            }

            // A failed status returns an empty response, which callers cannot tell apart from
            // there being no changed keys.
            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string content = await response.Content.ReadAsStringAsync();

                accesses = JsonHelper.DeserializeObject<JsonLockKeysResponse>(content);

                if (accesses == null)
                {
                    accesses = new JsonLockKeysResponse();
                }
            }

            return accesses;
        }

        /// <summary>
        /// Gets all the lock-keys the user has access to and converts them for data backup while in disconnected state.
        /// </summary>
        /// <returns>The lock keys</returns>
        public async Task<JsonLockKeysResponse> GetLockKeysDisconnected()
        {
            JsonLockKeysResponse accesses = new JsonLockKeysResponse();

            // Takes no organizations, unlike the other key calls, so the server alone decides
            // which keys are included in the backup.
            HttpResponseMessage response = await ServerApi.GetLockKeysDisconnected();

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string content = await response.Content.ReadAsStringAsync();

                accesses = JsonHelper.DeserializeObject<JsonLockKeysResponse>(content);

                if (accesses == null)
                {
                    accesses = new JsonLockKeysResponse();
                }
            }

            return accesses;
        }

        /// <summary>
        /// Gets the <see cref="Auth.Cookie.KeyFile"/>s the user has access to
        /// </summary>
        /// <returns>The keyfiles</returns>
        public async Task<JsonGetKeyFilesResponse> GetKeyFiles()
        {
            // Starts as null and is never replaced, so a failed status or an empty body gives
            // callers null rather than an empty response.
            JsonGetKeyFilesResponse keyFiles = null;

            // Sends this device's id with an empty organization list and a true flag, so every
            // call uses the same fixed request.
            HttpResponseMessage response = await ServerApi.GetKeyFiles(DeviceId, new List<string>(), true);

            if (VerifyHTTPStatusCode(response.StatusCode))
            {
                string content = await response.Content.ReadAsStringAsync();

                keyFiles = JsonHelper.DeserializeObject<JsonGetKeyFilesResponse>(content);
            }

            return keyFiles;
        }
    }
}
