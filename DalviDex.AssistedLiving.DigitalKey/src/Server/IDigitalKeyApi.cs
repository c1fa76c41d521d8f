/*
 * Declares the server API for digital-key data as async methods. Most fetch methods take a list of
 * organization ids. The report methods take a lock id plus a request body already serialized to a
 * JSON string. Every member returns the raw HttpResponseMessage, so callers must check the status
 * and parse the content themselves. Nothing here serializes, validates or maps results. The
 * interface extends two shared API interfaces, so an implementer must also supply their members.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Server;
using SharedCore.Server.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Server
{
    public interface IDigitalKeyApi : ICommonAssistedLivingApi, IServerApi
    {
        Task<HttpResponseMessage> GetLocations(List<string> organizationsIds);
        /// <summary>
        /// GetLocks is overloaded on its second parameter, which is either an ApiVersion or a lock
        /// id string. The static type of that argument picks the overload.
        /// </summary>
        Task<HttpResponseMessage> GetLocks(List<string> organizationsIds, ApiVersion apiVersion);
        Task<HttpResponseMessage> GetLocks(List<string> organizationsIds, string lockId);
        /// <summary>
        /// The battery status filter is a plain int, and no range is given for it here.
        /// </summary>
        Task<HttpResponseMessage> GetLocksWithBatteryStatus(List<string> organizationsIds, int batteryStatus);
        Task<HttpResponseMessage> GetKeySafes(List<string> organizationsIds);
        Task<HttpResponseMessage> GetBluetoothTags(List<string> organizationsIds);
        /// <summary>
        /// The Disconnected fetches take no organization ids at all.
        /// </summary>
        Task<HttpResponseMessage> GetLocksDisconnected();
        Task<HttpResponseMessage> GetParameters();
        Task<HttpResponseMessage> GetMedicineCabinets(List<string> organizationsIds);
        Task<HttpResponseMessage> GetRestrictedLocks(List<string> organizationsIds);
        Task<HttpResponseMessage> GetLockAccessSchedules(List<string> organizationsIds);
        Task<HttpResponseMessage> GetLockKeys(List<string> organizationsIds);
        Task<HttpResponseMessage> GetLockKeysDisconnected();
        /// <summary>
        /// utcTime is passed as a string, so the caller chooses and formats the time value.
        /// </summary>
        Task<HttpResponseMessage> GetLockKeysNew(List<string> organizationsIds, string utcTime);
        Task<HttpResponseMessage> GetBlacklists(List<string> organizationsIds);
        /// <summary>
        /// Blacklist updates come as an Updated and AlreadyUpdated pair with identical parameters,
        /// so only the method name tells the two reports apart.
        /// </summary>
        Task<HttpResponseMessage> PutBlacklistUpdated(string lockId, string blacklistId, string jsonReq);
        Task<HttpResponseMessage> PutBlacklistAlreadyUpdated(string lockId, string blacklistId, string jsonReq);
        /// <summary>
        /// The lock, device and challenge code are all plain strings, and no format is enforced
        /// here.
        /// </summary>
        Task<HttpResponseMessage> GetPassthru(string lockId, string deviceId, string challengeCode);
        Task<HttpResponseMessage> GetKeyFile(string lockId);
        /// <summary>
        /// Here the disconnected case is a bool argument, whereas elsewhere it is a separate
        /// method.
        /// </summary>
        Task<HttpResponseMessage> GetKeyFiles(string deviceId, List<string> organizationsIds, bool disconnected);
        /// <summary>
        /// From here on, every Report method shares one shape: a lock id and a caller-built JSON
        /// body.
        /// </summary>
        Task<HttpResponseMessage> ReportUploadSeeds(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportPassThruUsed(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportOfflinePassThruUsed(string lockId, string jsonReq);
        /// <summary>
        /// Key-file reports follow the same Updated and AlreadyUpdated pairing as the blacklist
        /// calls.
        /// </summary>
        Task<HttpResponseMessage> ReportKeyFileUpdated(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportKeyFileAlreadyUpdated(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportUploadLockData(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportUploadCounters(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportUploadParameters(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportUploadLogFile(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportUnlocked(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportLocked(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportArrived(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportWent(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportBatteryStatus(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportIsBatteryPowered(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportRequiresLiftedDoorHandleBeforeLockingLockReport(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportSluggishDoorLockReport(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportLatchboltLockReport(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportCommunicationFailed(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportLogFile(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportBatteryChanged(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportSoftwareVersion(string lockId, string jsonReq);
        Task<HttpResponseMessage> ReportTemperatureValue(string lockId, string jsonReq);
        /// <summary>
        /// Later report methods call the body jsonRequest instead of jsonReq, but the shape is
        /// unchanged.
        /// </summary>
        Task<HttpResponseMessage> ReportSoftwareUpdateStartedLockReport(string lockId, string jsonRequest);
        Task<HttpResponseMessage> ReportSoftwareUpdateEndedLockReport(string lockId, string jsonRequest);
        Task<HttpResponseMessage> ReportSoftwareUpdateAbortedLockReport(string lockId, string jsonRequest);
        Task<HttpResponseMessage> ReportB3FotaSessionEndedLockReport(string lockId, string jsonRequest);
        Task<HttpResponseMessage> ReportB3FotaFirmwareAppliedLockReport(string lockId, string jsonRequest);
        Task<HttpResponseMessage> ReportB3FotaSupportedLockReport(string lockId, string jsonRequest);
        Task<HttpResponseMessage> ReportBootloaderVersionReport(string lockId, string jsonRequest);
        Task<HttpResponseMessage> ReportBatteryResistorSupportedLockReport(string lockId, string jsonRequest);
        Task<HttpResponseMessage> ReportMeasuringEnergyCostSupportedLockReport(string lockId, string jsonRequest);
        Task<HttpResponseMessage> ReportFirmwareTransferLockReport(string lockId, string jsonRequest);
        Task<HttpResponseMessage> ReportHardwareVersionLockReport(string lockId, string jsonRequest);
        /// <summary>
        /// GetBatteryStatus reads state instead of reporting it, and it needs only the lock id.
        /// </summary>
        Task<HttpResponseMessage> GetBatteryStatus(string lockId);
        /// <summary>
        /// Both Connect calls send a JSON body with the lock id.
        /// </summary>
        Task<HttpResponseMessage> ConnectClient(string lockId, string jsonRequest);
        Task<HttpResponseMessage> ConnectLocation(string lockId, string jsonRequest);
        /// <summary>
        /// DisconnectLock carries no body, only the lock id.
        /// </summary>
        Task<HttpResponseMessage> DisconnectLock(string lockId);
    }
}
