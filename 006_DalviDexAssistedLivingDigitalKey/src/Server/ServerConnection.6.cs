using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Model.Server;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Server.Request;
using System.Collections.Generic;
using Newtonsoft.Json;
using SharedCore.Reporting;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.DigitalKey.Server
{    
    public partial class ServerConnection : AbstractAssistedLivingServerConnector<IDigitalKeyApi>
    {
        /// <summary>
        /// Sends one lock report to the server through the request and endpoint for its runtime
        /// type, and returns whether the status code was accepted. The `new` modifier hides the
        /// base member, so a call made through a base-class reference runs the base method, not
        /// this one. A status the check rejects returns false, but exceptions raised by the
        /// ServerApi calls are not caught and reach the caller.
        /// </summary>
        public async new Task<bool> SubmitLockReport(LockReport report, ReportClientModel reportClient, List<LockReportClient> lockReportClients)
        {
            // Built once and shared by every branch that sets ClientIds. The ids keep the order of
            // lockReportClients, and duplicates are not removed. An empty list gives an empty
            // ClientIds, so the request is still sent.
            var clientIds = new List<string>();
            // A null lockReportClients throws here, before the report type is checked. That
            // happens even for report types whose request never uses the ids.
            foreach (var lockReportClient in lockReportClients)
            {
                clientIds.Add(lockReportClient.ClientId);
            }

            // Every branch either assigns both of these or throws. That is what lets the status
            // check after the chain read statusCode without a default value.
            HttpResponseMessage response;
            // Only the status code is used after the chain, and the response body is never read.
            HttpStatusCode statusCode;

            // The type checks run in order and the first match wins. A report type that derives
            // from another type tested here must be tested before it, or its own branch is never
            // reached.
            if (report is UnlockedLockReport unlockedLockReport)
            {
                var unlockedRequest = Mapper.MapFromModel<JsonUnlockedLockReportRequest>(report);
                // ClientIds is set after mapping, so it replaces anything the mapper put into that
                // property.
                unlockedRequest.ClientIds = clientIds;
                // The lock id goes to the endpoint as its own argument as well as inside the
                // mapped body.
                response = await ServerApi.ReportUnlocked(report.LockId, JsonConvert.SerializeObject(unlockedRequest));
                statusCode = response.StatusCode;
            }
            else if (report is LockedLockReport)
            {
                var lockedRequest = Mapper.MapFromModel<JsonLockedLockReportRequest>(report);
                lockedRequest.ClientIds = clientIds;
                response = await ServerApi.ReportLocked(report.LockId, JsonConvert.SerializeObject(lockedRequest));
                statusCode = response.StatusCode;
            }
            else if (report is ArrivedLockReport)
            {
                var arrivedLockReport = Mapper.MapFromModel<JsonArrivedLockReportRequest>(report);
                arrivedLockReport.ClientIds = clientIds;
                response = await ServerApi.ReportArrived(report.LockId, JsonConvert.SerializeObject(arrivedLockReport));
                statusCode = response.StatusCode;
            }
            else if (report is WentLockReport)
            {
                var wentLockReport = Mapper.MapFromModel<JsonWentLockReportRequest>(report);
                wentLockReport.ClientIds = clientIds;
                response = await ServerApi.ReportWent(report.LockId, JsonConvert.SerializeObject(wentLockReport));
                statusCode = response.StatusCode;
            }
            else if (report is BatteryChangeLockReport)
            {
                var batteryLockReport = Mapper.MapFromModel<JsonBatteryChangeLockReportRequest>(report);
                batteryLockReport.ClientIds = clientIds;
                response = await ServerApi.ReportBatteryChanged(report.LockId, JsonConvert.SerializeObject(batteryLockReport));
                statusCode = response.StatusCode;
            }
            else if (report is BatteryStatusLockReport)
            {
                var batteryStatusLockReport = Mapper.MapFromModel<JsonBatteryStatusLockReportRequest>(report);
                batteryStatusLockReport.ClientIds = clientIds;
                response = await ServerApi.ReportBatteryStatus(report.LockId, JsonConvert.SerializeObject(batteryStatusLockReport));
                statusCode = response.StatusCode;
            }
            else if (report is CommunicationFailedLockReport)
            {
                var communicationFailedLockReport = Mapper.MapFromModel<JsonCommunicationFailedReportRequest>(report);
                communicationFailedLockReport.ClientIds = clientIds;
                response = await ServerApi.ReportCommunicationFailed(report.LockId, JsonConvert.SerializeObject(communicationFailedLockReport));
                statusCode = response.StatusCode;
            }
            else if (report is PassthruUsedLockReport)
            {
                var passthruLockReport = Mapper.MapFromModel<JsonPassthruUsedLockReportRequest>(report);
                passthruLockReport.ClientIds = clientIds;
                response = await ServerApi.ReportPassThruUsed(report.LockId, JsonConvert.SerializeObject(passthruLockReport));
                statusCode = response.StatusCode;
            }
            else if (report is OfflinePassthruUsedLockReport)
            {
                var passthruLockReport = Mapper.MapFromModel<JsonOfflinePassthruUsedLockReportRequest>(report);
                passthruLockReport.ClientIds = clientIds;
                response = await ServerApi.ReportOfflinePassThruUsed(report.LockId, JsonConvert.SerializeObject(passthruLockReport));
                statusCode = response.StatusCode;
            }
            else if (report is LockBlacklistInstalledVersionLockReport blacklistReport)
            {
                // DidUpdateLock only changes the body's request type. Both branches call
                // PutBlacklistUpdated with the same lock id and BlacklistId. Neither blacklist
                // body gets ClientIds.
                if (blacklistReport.DidUpdateLock)
                {
                    var blacklistRequest = Mapper.MapFromModel<JsonBlacklistReportUpdateRequest>(report);
                    response = await ServerApi.PutBlacklistUpdated(report.LockId, blacklistReport.BlacklistId, JsonConvert.SerializeObject(blacklistRequest));
                    statusCode = response.StatusCode;
                }
                else
                {
                    var blacklistRequest = Mapper.MapFromModel<JsonBlacklistAlreadyUpdatedRequest>(report);
                    response = await ServerApi.PutBlacklistUpdated(report.LockId, blacklistReport.BlacklistId, JsonConvert.SerializeObject(blacklistRequest));
                    statusCode = response.StatusCode;
                }
            }
            else if (report is KeyFileVersionLockReport keyFileVersionReport)
            {
                // Here the body type is the same in both branches and DidUpdateLock only changes
                // the endpoint: updated versus already updated. The client ids are attached either
                // way.
                if (keyFileVersionReport.DidUpdateLock)
                {
                    var keyFileVersionRequest = Mapper.MapFromModel<JsonKeyFileVersionReportRequest>(report);
                    keyFileVersionRequest.ClientIds = clientIds;
                    response = await ServerApi.ReportKeyFileUpdated(report.LockId, JsonConvert.SerializeObject(keyFileVersionRequest));
                    statusCode = response.StatusCode;
                }
                else
                {
                    var keyFileVersionRequest = Mapper.MapFromModel<JsonKeyFileVersionReportRequest>(report);
                    keyFileVersionRequest.ClientIds = clientIds;
                    response = await ServerApi.ReportKeyFileAlreadyUpdated(report.LockId, JsonConvert.SerializeObject(keyFileVersionRequest));
                    statusCode = response.StatusCode;
                }
            }
            else if (report is UploadCountersLockReport)
            {
                // The upload reports from here down to the software version report carry no client
                // ids. Their requests are mapped from the report alone.
                var uploadCountersRequest = Mapper.MapFromModel<JsonUploadCountersRequest>(report);
                response = await ServerApi.ReportUploadCounters(report.LockId, JsonConvert.SerializeObject(uploadCountersRequest));
                statusCode = response.StatusCode;
            }
            else if (report is UploadSeedsLockReport)
            {
                var uploadSeedsRequest = Mapper.MapFromModel<JsonUploadSeedsRequest>(report);
                response = await ServerApi.ReportUploadSeeds(report.LockId, JsonConvert.SerializeObject(uploadSeedsRequest));
                statusCode = response.StatusCode;
            }
            else if (report is UploadLockDataLockReport)
            {
                var uploadInventoryRequest = Mapper.MapFromModel<JsonUploadLockDataRequest>(report);
                response = await ServerApi.ReportUploadLockData(report.LockId, JsonConvert.SerializeObject(uploadInventoryRequest));
                statusCode = response.StatusCode;
            }
            else if (report is UploadParametersLockReport)
            {
                var uploadParametersRequest = Mapper.MapFromModel<JsonUploadParametersRequest>(report);
                response = await ServerApi.ReportUploadParameters(report.LockId, JsonConvert.SerializeObject(uploadParametersRequest));
                statusCode = response.StatusCode;
            }
            else if (report is UploadLogFileLockReport)
            {
                var uploadLogFileRequest = Mapper.MapFromModel<JsonUploadLogFileReportRequest>(report);
                response = await ServerApi.ReportUploadLogFile(report.LockId, JsonConvert.SerializeObject(uploadLogFileRequest));
                statusCode = response.StatusCode;
            }
            else if (report is IsBatteryPoweredLockReport)
            {
                var isBatteryPoweredReportRequest = Mapper.MapFromModel<JsonBatteryPoweredLockReportRequest>(report);
                response = await ServerApi.ReportIsBatteryPowered(report.LockId, JsonConvert.SerializeObject(isBatteryPoweredReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is SoftwareVersionLockReport)
            {
                var softwareVersionRequest = Mapper.MapFromModel<JsonLockSoftWareReportRequest>(report);
                response = await ServerApi.ReportSoftwareVersion(report.LockId, JsonConvert.SerializeObject(softwareVersionRequest));
                statusCode = response.StatusCode;
            }
            else if (report is TemperatureValueLockReport temperatureValueLockReport)
            {
                // Mapping from the pattern variable or from report passes the same object. Only
                // the compile-time type given to the mapper differs.
                var temperatureValueRequest = Mapper.MapFromModel<JsonTemperatureValueLockReportRequest>(temperatureValueLockReport);
                temperatureValueRequest.ClientIds = clientIds;
                response = await ServerApi.ReportTemperatureValue(report.LockId, JsonConvert.SerializeObject(temperatureValueRequest));
                statusCode = response.StatusCode;
            }
            else if(report is RequiresLiftedDoorHandleBeforeLockingLockReport requiresLiftedDoorHandleBeforeLockingLockReport)
            {
                // This request, and the sluggish door and latchbolt requests below, are sent
                // without client ids.
                var reportRequest = Mapper.MapFromModel<JsonRequiresLiftedDoorHandleBeforeLockingLockReport>(requiresLiftedDoorHandleBeforeLockingLockReport);
                response = await ServerApi.ReportRequiresLiftedDoorHandleBeforeLockingLockReport(requiresLiftedDoorHandleBeforeLockingLockReport.LockId, JsonConvert.SerializeObject(reportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is SluggishDoorLockReport sluggishDoorLockReport)
            {
                var sluggishDoorLockReportRequest = Mapper.MapFromModel<JsonSluggishDoorLockReport>(sluggishDoorLockReport);
                response = await ServerApi.ReportSluggishDoorLockReport(sluggishDoorLockReport.LockId, JsonConvert.SerializeObject(sluggishDoorLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is LatchboltLockReport latchboltLockReport)
            {
                var latchboltLockReportRequest = Mapper.MapFromModel<JsonLatchboltReport>(latchboltLockReport);
                response = await ServerApi.ReportLatchboltLockReport(latchboltLockReport.LockId, JsonConvert.SerializeObject(latchboltLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is SoftwareUpdateStartedLockReport softwareUpdateStartedLockReport)
            {
                // The three software update reports (started, ended, aborted) each use their own
                // endpoint, and all attach the client ids.
                var softwareUpdateStartedLockReportRequest = Mapper.MapFromModel<JsonSoftwareUpdateStartedLockReport>(softwareUpdateStartedLockReport);
                softwareUpdateStartedLockReportRequest.ClientIds = clientIds;
                response = await ServerApi.ReportSoftwareUpdateStartedLockReport(softwareUpdateStartedLockReport.LockId, JsonConvert.SerializeObject(softwareUpdateStartedLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is SoftwareUpdateEndedLockReport softwareUpdateEndedLockReport)
            {
                var softwareUpdateEndedLockReportRequest = Mapper.MapFromModel<JsonSoftwareUpdateEndedLockReport>(softwareUpdateEndedLockReport);
                softwareUpdateEndedLockReportRequest.ClientIds = clientIds;
                response = await ServerApi.ReportSoftwareUpdateEndedLockReport(softwareUpdateEndedLockReport.LockId, JsonConvert.SerializeObject(softwareUpdateEndedLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is SoftwareUpdateAbortedLockReport softwareUpdateAbortedLockReport)
            {
                var softwareUpdateAbortedLockReportRequest = Mapper.MapFromModel<JsonSoftwareUpdateAbortedLockReport>(softwareUpdateAbortedLockReport);
                softwareUpdateAbortedLockReportRequest.ClientIds = clientIds;
                response = await ServerApi.ReportSoftwareUpdateAbortedLockReport(softwareUpdateAbortedLockReport.LockId, JsonConvert.SerializeObject(softwareUpdateAbortedLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is B3FotaFirmwareAppliedLockReport fotaFirmwareAppliedLockReport)
            {
                // The firmware update reports that follow all attach the client ids, except the
                // bootloader version report.
                var fotaFirmwareAppliedLockReportRequest = Mapper.MapFromModel<JsonB3FotaFirmwareAppliedLockReportRequest>(fotaFirmwareAppliedLockReport);
                fotaFirmwareAppliedLockReportRequest.ClientIds = clientIds;
                response = await ServerApi.ReportB3FotaFirmwareAppliedLockReport(fotaFirmwareAppliedLockReport.LockId, JsonConvert.SerializeObject(fotaFirmwareAppliedLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is B3FotaSessionEndedLockReport fotaSessionEndedLockReport)
            {
                var fotaSessionEndedLockReportRequest = Mapper.MapFromModel<JsonB3FotaSessionEndedLockReportRequest>(fotaSessionEndedLockReport);
                fotaSessionEndedLockReportRequest.ClientIds = clientIds;
                response = await ServerApi.ReportB3FotaSessionEndedLockReport(fotaSessionEndedLockReport.LockId, JsonConvert.SerializeObject(fotaSessionEndedLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is B3FotaSupportedLockReport fotaSupportedLockReport)
            {
                var fotaSupportedLockReportRequest = Mapper.MapFromModel<JsonB3FotaSupportedLockReportRequest>(fotaSupportedLockReport);
                fotaSupportedLockReportRequest.ClientIds = clientIds;
                response = await ServerApi.ReportB3FotaSupportedLockReport(fotaSupportedLockReport.LockId, JsonConvert.SerializeObject(fotaSupportedLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is BootloaderVersionLockReport bootloaderVersionLockReport)
            {
                // The bootloader version request is sent without client ids.
                var bootloaderVersionLockReportRequest = Mapper.MapFromModel<JsonBootloaderVersionReportRequest>(bootloaderVersionLockReport);
                response = await ServerApi.ReportBootloaderVersionReport(bootloaderVersionLockReport.LockId, JsonConvert.SerializeObject(bootloaderVersionLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is BatteryResistorSupportedLockReport batteryResistorSupportedLockReport)
            {
                // The battery resistor, energy cost and firmware transfer requests all attach the
                // client ids.
                var batteryResistorSupportedLockReportRequest = Mapper.MapFromModel<JsonBatteryResistorSupportedLockReportRequest>(batteryResistorSupportedLockReport);
                batteryResistorSupportedLockReportRequest.ClientIds = clientIds;
                response = await ServerApi.ReportBatteryResistorSupportedLockReport(batteryResistorSupportedLockReport.LockId, JsonConvert.SerializeObject(batteryResistorSupportedLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is MeasuringEnergyCostSupportedLockReport measuringEnergyCostSupportedLockReport)
            {
                var measuringEnergyCostSupportedLockReportRequest = Mapper.MapFromModel<JsonMeasuringEnergyCostSupportedLockReportRequest>(measuringEnergyCostSupportedLockReport);
                measuringEnergyCostSupportedLockReportRequest.ClientIds = clientIds;
                response = await ServerApi.ReportMeasuringEnergyCostSupportedLockReport(measuringEnergyCostSupportedLockReport.LockId, JsonConvert.SerializeObject(measuringEnergyCostSupportedLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is FirmwareTransferLockReport firmwaretTransferLockReport)
            {
                var firmwareTransferLockReportRequest = Mapper.MapFromModel<JsonFirmwareTransferLockReportRequest>(firmwaretTransferLockReport);
                firmwareTransferLockReportRequest.ClientIds = clientIds;
                response = await ServerApi.ReportFirmwareTransferLockReport(firmwaretTransferLockReport.LockId, JsonConvert.SerializeObject(firmwareTransferLockReportRequest));
                statusCode = response.StatusCode;
            }
            else if (report is HardwareVersionLockReport hardwareVersionLockReport)
            {
                // The hardware version request is sent without client ids.
                var hardwareVersionLockReportRequest = Mapper.MapFromModel<JsonHardwareVersionLockReportRequest>(hardwareVersionLockReport);
                response = await ServerApi.ReportHardwareVersionLockReport(hardwareVersionLockReport.LockId, JsonConvert.SerializeObject(hardwareVersionLockReportRequest));
                statusCode = response.StatusCode;
            }
            else
            {
                // Reached before any request is sent, so an unknown type makes no server call. A
                // null report also lands here, because every `is` test is false for null, and then
                // report.GetType() throws NullReferenceException instead of NotSupportedException.
                throw new NotSupportedException(report.GetType() + " report type not supported");
            }

            // The outcome depends only on VerifyHTTPStatusCode. A status it rejects gives false
            // without throwing, so the caller decides whether to keep the report and retry.
            if (VerifyHTTPStatusCode(statusCode))
            {
                Logger.Debug(DEBUG_TAG, "SubmitLockReport was successfull");
                return true;
            }

            // Both outcomes are logged at debug level only. Nothing here records which report type
            // or lock id failed.
            Logger.Debug(DEBUG_TAG, "SubmitLockReport was unsuccessfull --------------");
            return false;
        }
    }
}
