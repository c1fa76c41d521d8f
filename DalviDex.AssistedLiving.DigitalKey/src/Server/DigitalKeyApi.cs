/*
 * Wraps the digital-key server's REST endpoints for locks, lock keys, key safes, blacklists and
 * related devices, with one method per endpoint. Each method returns the Task from
 * restClient.DoRequest directly without awaiting it, so the caller decides when to await and how
 * to read the HttpResponseMessage. Every URL is GetBaseUrl plus a relative path, with lock ids
 * spliced into the path, and every call passes GetHeaders() and the same trailing true and 60
 * arguments. Read calls send GET with an empty body, and most add a query string built by
 * GetOrganizationParameters. Report calls send the caller's JSON string as the body by PUT or POST
 * with no query. The class keeps no state of its own and relies on the restClient field and
 * helpers inherited from AbstractAssistedLivingApi.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.DigitalKey.Server
{
    /// <summary>
    /// Only the GetLocks overload that takes an ApiVersion chooses its version. Every other
    /// endpoint is pinned to ApiVersion.V1, so moving an endpoint to another version means changing
    /// the GetBaseUrl argument in that method.
    /// </summary>
    public class DigitalKeyApi : AbstractAssistedLivingApi, IDigitalKeyApi
    {
        #region Debug
        /// <summary>
        /// Uses typeof(DigitalKeyApi) rather than GetType(), so the tag stays "DigitalKeyApi" even
        /// if a subclass inherits this override.
        /// </summary>
        protected override string DEBUG_TAG => typeof(DigitalKeyApi).Name;
        #endregion

        /// <summary>
        /// Adds nothing to the base construction. The restClient field and the GetBaseUrl,
        /// GetHeaders and GetOrganizationParameters helpers used below are not assigned or defined
        /// here.
        /// </summary>
        public DigitalKeyApi() : base()
        { }
        /// <summary>
        /// Passes an empty string as the second argument to GetOrganizationParameters, so the whole
        /// query string is what that helper builds from organizationsIds alone. Every
        /// organization-filtered GET below except GetKeyFiles follows this pattern. Like every GET
        /// here, it sends string.Empty as the body.
        /// </summary>
        public Task<HttpResponseMessage> GetLocations(List<string> organizationsIds)
        {
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + "/Locations",
                                        HttpMethod.Get,
                                        string.Empty,
                                        GetOrganizationParameters(organizationsIds, ""),
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// This is the only method that lets the caller pick the API version. It hits the same
        /// "/Locks" path with the same organization query as the other list calls, but under
        /// whichever version root GetBaseUrl returns for apiVersion.
        /// </summary>
        public Task<HttpResponseMessage> GetLocks(List<string> organizationsIds, ApiVersion apiVersion)
        {
            return restClient.DoRequest(GetBaseUrl(apiVersion) + "/Locks",
                                        HttpMethod.Get,
                                        string.Empty,
                                        GetOrganizationParameters(organizationsIds, ""),
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Appends lockId to the path by plain concatenation. A null lockId concatenates as an
        /// empty string and yields ".../Locks/", which differs from the "/Locks" path used by the
        /// list overload only by the trailing slash. The organization query is still attached even
        /// though a single lock is addressed.
        /// </summary>
        public Task<HttpResponseMessage> GetLocks(List<string> organizationsIds, string lockId)
        {
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + "/Locks/" + lockId,
                                        HttpMethod.Get,
                                        string.Empty,
                                        GetOrganizationParameters(organizationsIds, ""),
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> GetLocksWithBatteryStatus(List<string> organizationsIds, int batteryStatus)
        {
            // Appends the battery filter after whatever GetOrganizationParameters returns. With
            // batteryStatus = 2, the result is that organization string followed by
            // "&batteryStatus=2". The "&" separator assumes the organization part already opened
            // the query.
            string urlParameters = $"{GetOrganizationParameters(organizationsIds, "")}&batteryStatus={batteryStatus}";
            // The inner interpolation only inserts the constant "/Locks/BatteryStatus", so the URL
            // equals the base URL plus that literal path.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}{"/Locks/BatteryStatus"}",
                                        HttpMethod.Get,
                                        string.Empty,
                                        urlParameters,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Same organization-filtered GET shape as GetLocations, aimed at the key safe collection.
        /// </summary>
        public Task<HttpResponseMessage> GetKeySafes(List<string> organizationsIds)
        {
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + "/KeySafes",
                                        HttpMethod.Get,
                                        string.Empty,
                                        GetOrganizationParameters(organizationsIds, ""),
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Same organization-filtered GET shape, aimed at the Bluetooth tag collection.
        /// </summary>
        public Task<HttpResponseMessage> GetBluetoothTags(List<string> organizationsIds)
        {
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + "/BluetoothTags",
                                        HttpMethod.Get,
                                        string.Empty,
                                        GetOrganizationParameters(organizationsIds, ""),
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Hits the same "/Locks" path as the list calls but sends the literal query
        /// "?disconnected=true" and no organization parameters. The query string here is written
        /// with its own leading "?".
        /// </summary>
        public Task<HttpResponseMessage> GetLocksDisconnected()
        {
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + "/Locks",
                                        HttpMethod.Get,
                                        string.Empty,
                                        "?disconnected=true",
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// The only lock-collection read here that sends neither organization parameters nor any
        /// query at all.
        /// </summary>
        public Task<HttpResponseMessage> GetParameters()
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/Parameters",
                                        HttpMethod.Get,
                                        string.Empty,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Organization-filtered GET on the medicine cabinet collection. It uses interpolation for
        /// the URL, which builds the same kind of string as the concatenation used in the
        /// neighbouring methods.
        /// </summary>
        public Task<HttpResponseMessage> GetMedicineCabinets(List<string> organizationsIds)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/MedicineCabinets",
                                        HttpMethod.Get,
                                        string.Empty,
                                        GetOrganizationParameters(organizationsIds, ""),
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Reads the "/Locks/Restricted" sub-collection with the same organization query as the
        /// plain lock list.
        /// </summary>
        public Task<HttpResponseMessage> GetRestrictedLocks(List<string> organizationsIds)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/Restricted",
                                        HttpMethod.Get,
                                        string.Empty,
                                        GetOrganizationParameters(organizationsIds, ""),
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Reads the lock access schedules under "/Locks/AccessSchedules", filtered by organization
        /// like the other list calls.
        /// </summary>
        public Task<HttpResponseMessage> GetLockAccessSchedules(List<string> organizationsIds)
        {
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + "/Locks/AccessSchedules",
                                        HttpMethod.Get,
                                        string.Empty,
                                        GetOrganizationParameters(organizationsIds, ""),
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Reads lock keys from the top-level "/LockKeys" path rather than from under "/Locks".
        /// </summary>
        public Task<HttpResponseMessage> GetLockKeys(List<string> organizationsIds)
        {
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + "/LockKeys",
                                        HttpMethod.Get,
                                        string.Empty,
                                        GetOrganizationParameters(organizationsIds, ""),
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// The disconnected filter for lock keys is named "disconnectedLocks", unlike the
        /// "disconnected" flag used by GetLocksDisconnected and GetKeyFiles. Each endpoint's own
        /// parameter name has to be kept as written. No organization parameters are sent.
        /// </summary>
        public Task<HttpResponseMessage> GetLockKeysDisconnected()
        {
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + "/LockKeys",
                                        HttpMethod.Get,
                                        string.Empty,
                                        "?disconnectedLocks=true",
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Adds "&amp;upToDate=" after the organization query, with utcTime inserted exactly as
        /// given. For example, utcTime "T" produces the organization string followed by
        /// "&amp;upToDate=T", so the string must already be in the form the server expects.
        /// </summary>
        public Task<HttpResponseMessage> GetLockKeysNew(List<string> organizationsIds, string utcTime)
        {
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + "/LockKeys/New",
                                        HttpMethod.Get,
                                        string.Empty,
                                        $"{GetOrganizationParameters(organizationsIds, "")}&upToDate={utcTime}",
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Organization-filtered GET for the blacklists that PutBlacklistUpdated and
        /// PutBlacklistAlreadyUpdated later report against by id.
        /// </summary>
        public Task<HttpResponseMessage> GetBlacklists(List<string> organizationsIds)
        {
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + "/Blacklists",
                                        HttpMethod.Get,
                                        string.Empty,
                                        GetOrganizationParameters(organizationsIds, ""),
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> PutBlacklistUpdated(string lockId, string blacklistId, string jsonReq)
        {
            // Builds the path from both ids. A null lockId or blacklistId becomes an empty
            // segment, producing a path such as "/Locks//Blacklist/x/ReportUpdated".
            string relativePath = $"/Locks/{lockId}/Blacklist/{blacklistId}/ReportUpdated";
            // Sends jsonReq as the PUT body with an empty query string. The body is passed through
            // as a string and is not built or checked here.
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + relativePath,
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Mirrors PutBlacklistUpdated but ends in "ReportAlreadyUpdated". This pairs with
        /// ReportKeyFileUpdated and ReportKeyFileAlreadyUpdated, which use the same two suffixes
        /// for key files.
        /// </summary>
        public Task<HttpResponseMessage> PutBlacklistAlreadyUpdated(string lockId, string blacklistId, string jsonReq)
        {
            string relativePath = $"/Locks/{lockId}/Blacklist/{blacklistId}/ReportAlreadyUpdated";
            return restClient.DoRequest(GetBaseUrl(ApiVersion.V1) + relativePath,
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> GetPassthru(string lockId, string deviceId, string challengeCode)
        {
            // Both values are inserted into the query unchanged. For deviceId "d1" and
            // challengeCode "c9", the query string is "?deviceId=d1&challengeCode=c9". No
            // organization parameters are added.
            string urlParameters = $"?deviceId={deviceId}&challengeCode={challengeCode}";

            // The lock id goes into the path while the device and challenge go into the query, so
            // the request is addressed to one lock.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/Passthru",
                                        HttpMethod.Get,
                                        string.Empty,
                                        urlParameters,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Fetches the key file for a single lock with no query. GetKeyFiles is the bulk
        /// counterpart on "/Locks/KeyFiles".
        /// </summary>
        public Task<HttpResponseMessage> GetKeyFile(string lockId)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/KeyFile",
                                        HttpMethod.Get,
                                        string.Empty,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> GetKeyFiles(string deviceId, List<string> organizationsIds, bool disconnected)
        {
            // The query always starts with the device id, so the flags and organization filter
            // added below can rely on the leading "?" already being present.
            string urlParameters = $"?deviceId={deviceId}";
            // Appends the disconnected flag only when requested. For deviceId "d1" and
            // disconnected true, the query becomes "?deviceId=d1&disconnected=true".
            if (disconnected)
            {
                urlParameters = $"{urlParameters}&disconnected=true";
            }

            // Only this method passes an existing query into GetOrganizationParameters, and its
            // return value replaces urlParameters outright. With an empty list the step is skipped
            // and the device-only query is sent. A null list throws NullReferenceException on
            // Count before any request is made.
            if (organizationsIds.Count > 0)
            {
                urlParameters = GetOrganizationParameters(organizationsIds, urlParameters);
            }

            // Sends whichever query was assembled above. Unlike the other list reads, the
            // organization filter is optional here.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/KeyFiles",
                                        HttpMethod.Get,
                                        string.Empty,
                                        urlParameters,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Uploads seed data for one lock by PUT. jsonReq is sent as the body and the query is
        /// empty, the shape shared by every Report method below.
        /// </summary>
        public Task<HttpResponseMessage> ReportUploadSeeds(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/UploadSeeds",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Reports a passthru use by POST rather than PUT. Each report keeps the HTTP method used
        /// here, and they do not all agree.
        /// </summary>
        public Task<HttpResponseMessage> ReportPassThruUsed(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportPassthruUsed",
                                        HttpMethod.Post,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Offline counterpart of ReportPassThruUsed: same body handling and POST verb, but a
        /// different path segment, "ReportOfflinePassthruUsed".
        /// </summary>
        public Task<HttpResponseMessage> ReportOfflinePassThruUsed(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportOfflinePassthruUsed",
                                        HttpMethod.Post,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Reports that a lock's key file was updated, by PUT to "KeyFile/ReportUpdated" under the
        /// lock.
        /// </summary>
        public Task<HttpResponseMessage> ReportKeyFileUpdated(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/KeyFile/ReportUpdated",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Companion to ReportKeyFileUpdated that reports the key file was already current. It uses
        /// the same PUT verb and the "ReportAlreadyUpdated" suffix.
        /// </summary>
        public Task<HttpResponseMessage> ReportKeyFileAlreadyUpdated(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/KeyFile/ReportAlreadyUpdated",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Uploads general lock data by PUT, one of four upload endpoints under the lock along with
        /// counters, parameters and the log file.
        /// </summary>
        public Task<HttpResponseMessage> ReportUploadLockData(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/UploadData",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Uploads counter data by PUT, using the same shape as ReportUploadLockData.
        /// </summary>
        public Task<HttpResponseMessage> ReportUploadCounters(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/UploadCounters",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Uploads a lock's parameters by PUT. The read side of lock parameters is GetParameters,
        /// which targets "/Locks/Parameters" without a lock id.
        /// </summary>
        public Task<HttpResponseMessage> ReportUploadParameters(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/UploadParameters",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Unlike the other three upload calls, which use PUT, the log file upload uses POST.
        /// </summary>
        public Task<HttpResponseMessage> ReportUploadLogFile(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/UploadLogFile",
                                        HttpMethod.Post,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Lock state events, namely unlocked, locked, arrived and went, are each sent by POST to
        /// their own path under the lock.
        /// </summary>
        public Task<HttpResponseMessage> ReportUnlocked(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportUnlocked",
                                        HttpMethod.Post,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Same POST shape as ReportUnlocked, with the "ReportLocked" path segment.
        /// </summary>
        public Task<HttpResponseMessage> ReportLocked(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportLocked",
                                        HttpMethod.Post,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Sent by POST to "ReportArrived" under the lock, using the same body handling as the
        /// other event reports.
        /// </summary>
        public Task<HttpResponseMessage> ReportArrived(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportArrived",
                                        HttpMethod.Post,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Sent by POST to "ReportWent" under the lock. It is paired with ReportArrived.
        /// </summary>
        public Task<HttpResponseMessage> ReportWent(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportWent",
                                        HttpMethod.Post,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Battery status is reported by PUT, while GetBatteryStatus reads it back from
        /// "BatteryStatus" under the same lock.
        /// </summary>
        public Task<HttpResponseMessage> ReportBatteryStatus(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportBatteryStatus",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// The method name says "IsBatteryPowered" but the path segment is "ReportBatteryPowered".
        /// The path string, not the method name, decides which endpoint is hit.
        /// </summary>
        public Task<HttpResponseMessage> ReportIsBatteryPowered(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportBatteryPowered",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// The path segment drops the "LockReport" suffix carried by the method name. The body is
        /// sent by POST.
        /// </summary>
        public Task<HttpResponseMessage> ReportRequiresLiftedDoorHandleBeforeLockingLockReport(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportRequiresLiftedDoorHandleBeforeLocking",
                                        HttpMethod.Post,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Sent by POST to "ReportSluggishDoor". The method name carries an extra "LockReport"
        /// suffix that is not in the path.
        /// </summary>
        public Task<HttpResponseMessage> ReportSluggishDoorLockReport(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportSluggishDoor",
                                        HttpMethod.Post,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Unlike the neighbouring door-handling reports, which use POST, the latchbolt report uses
        /// PUT.
        /// </summary>
        public Task<HttpResponseMessage> ReportLatchboltLockReport(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportLatchbolt",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Communication failures for a lock are sent by POST with the caller's JSON body.
        /// </summary>
        public Task<HttpResponseMessage> ReportCommunicationFailed(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportCommunicationFailed",
                                        HttpMethod.Post,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Posts to "LogFile", a different path from the "UploadLogFile" used by
        /// ReportUploadLogFile, so the two methods reach separate endpoints even though both carry
        /// log data by POST.
        /// </summary>
        public Task<HttpResponseMessage> ReportLogFile(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/LogFile",
                                        HttpMethod.Post,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Battery changes are reported by PUT, matching ReportBatteryStatus rather than the POST
        /// used for lock events.
        /// </summary>
        public Task<HttpResponseMessage> ReportBatteryChanged(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportBatteryChanged",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Sends the lock's software version by PUT. ReportBootloaderVersionReport and
        /// ReportHardwareVersionLockReport report the other version values.
        /// </summary>
        public Task<HttpResponseMessage> ReportSoftwareVersion(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportSoftwareVersion",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Sends a temperature value for the lock by PUT with the caller's JSON body.
        /// </summary>
        public Task<HttpResponseMessage> ReportTemperatureValue(string lockId, string jsonReq)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportTemperatureValue",
                                        HttpMethod.Put,
                                        jsonReq,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// First of three software update reports, all sent by POST: started, ended and aborted.
        /// They differ only in the final path segment.
        /// </summary>
        public Task<HttpResponseMessage> ReportSoftwareUpdateStartedLockReport(string lockId, string jsonRequest)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportSoftwareUpdateStarted",
                                        HttpMethod.Post,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Sent by POST to "ReportSoftwareUpdateEnded", following the same shape as the started
        /// report.
        /// </summary>
        public Task<HttpResponseMessage> ReportSoftwareUpdateEndedLockReport(string lockId, string jsonRequest)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportSoftwareUpdateEnded",
                                        HttpMethod.Post,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        /// <summary>
        /// Sent by POST to "ReportSoftwareUpdateAborted" and used in place of the ended report.
        /// </summary>
        public Task<HttpResponseMessage> ReportSoftwareUpdateAbortedLockReport(string lockId, string jsonRequest)
        {
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportSoftwareUpdateAborted",
                                        HttpMethod.Post,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> ReportB3FotaSessionEndedLockReport(string lockId, string jsonRequest)
        {
            // The method name and the path segment differ in wording. The path string is what the
            // server sees, so renaming the method does not affect the request. These three reports
            // use PUT, whereas the software update reports above use POST.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportBitByBitFirmwareDistributionSessionEnded",
                                        HttpMethod.Put,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> ReportB3FotaFirmwareAppliedLockReport(string lockId, string jsonRequest)
        {
            // Same PUT shape as the session-ended report, with the path segment ending in
            // "FirmwareApplied".
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportBitByBitFirmwareDistributionFirmwareApplied",
                                        HttpMethod.Put,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> ReportB3FotaSupportedLockReport(string lockId, string jsonRequest)
        {
            // Same PUT shape, with the path segment ending in "Supported".
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportBitByBitFirmwareDistributionSupported",
                                        HttpMethod.Put,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> ReportBootloaderVersionReport(string lockId, string jsonRequest)
        {
            // Reports the bootloader version by PUT. Here too the trailing "Report" in the method
            // name is not part of the path.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportBootloaderVersion",
                                        HttpMethod.Put,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> ReportBatteryResistorSupportedLockReport(string lockId, string jsonRequest)
        {
            // Capability report sent by PUT to "ReportBatteryResistorSupported" under the lock.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportBatteryResistorSupported",
                                        HttpMethod.Put,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> ReportMeasuringEnergyCostSupportedLockReport(string lockId, string jsonRequest)
        {
            // Capability report sent by PUT to "ReportMeasuringEnergyCostSupported".
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportMeasuringEnergyCostSupported",
                                        HttpMethod.Put,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> ReportFirmwareTransferLockReport(string lockId, string jsonRequest)
        {
            // Reports a firmware transfer by PUT. It is separate from the three firmware
            // distribution reports above.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportFirmwareTransfer",
                                        HttpMethod.Put,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> ReportHardwareVersionLockReport(string lockId, string jsonRequest)
        {
            // Reports the hardware version by PUT to "ReportHardwareVersion".
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ReportHardwareVersion",
                                        HttpMethod.Put,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> GetBatteryStatus(string lockId)
        {
            // Reads battery status for a single lock with no query. GetLocksWithBatteryStatus is
            // the filtered bulk read.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/BatteryStatus",
                                        HttpMethod.Get,
                                        string.Empty,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> ConnectClient(string lockId, string jsonRequest)
        {
            // The method name is singular but the path segment is "ConnectClients". The JSON body
            // is sent by PUT.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ConnectClients",
                                        HttpMethod.Put,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> ConnectLocation(string lockId, string jsonRequest)
        {
            // Connects the lock to a location by PUT, using the same body handling as
            // ConnectClient.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/ConnectLocation",
                                        HttpMethod.Put,
                                        jsonRequest,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }

        public Task<HttpResponseMessage> DisconnectLock(string lockId)
        {
            // The only PUT here with an empty body: the lock id in the path is all the request
            // carries besides the headers.
            return restClient.DoRequest($"{GetBaseUrl(ApiVersion.V1)}/Locks/{lockId}/Disconnect",
                                        HttpMethod.Put,
                                        string.Empty,
                                        string.Empty,
                                        GetHeaders(),
                                        true,
                                        60);
        }
    }
}
