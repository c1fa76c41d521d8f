/*
 * Sends one lock report to the server and returns whether the server accepted it. SubmitLockReport
 * turns the client collection into a flat list of id strings, then tests the report's runtime type
 * against a fixed chain of report classes. The matching branch maps the report to its JSON request
 * type through Mapper, attaches the client ids for some report types, serializes the request with
 * JsonConvert and calls the matching ServerApi endpoint with the report's LockId. Every branch
 * that does not throw stores the response status in httpResult. VerifyHTTPStatusCode then turns
 * that status into the true or false result, and the outcome is logged.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

using SharedCore.Logging;

using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Server.Request;
using DalviDex.AssistedLiving.DigitalKey.Server.Response;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.DigitalKey.Server
{
	public partial class ServerConnection : AbstractAssistedLivingServerConnector<IDigitalKeyApi>
	{
		/// <summary>
		/// Awaits exactly one ServerApi call per report. Exceptions from the mapper, the serializer
		/// or the API call are not caught and reach the caller, while a response whose status
		/// VerifyHTTPStatusCode rejects gives false. A null report matches none of the type
		/// patterns and reaches the final else branch, where report.GetType() throws.
		/// </summary>
		internal async Task<bool> SubmitLockReport(LockReport report, LockReportClientCollection lockReportClients)
		{
			HttpResponseMessage response;
			// Only httpResult is read after the chain, so every branch that does not throw must
			// assign it; a new branch that leaves it unassigned fails C#'s definite-assignment
			// check at compile time. Some branches store the response in their own local instead
			// of response.
			System.Net.HttpStatusCode httpResult;

			// The id list is built once, before dispatch, so that every branch attaching client
			// ids sends the same values in the collection's order, duplicates included. An empty
			// collection gives an empty list. The collection is enumerated even for report types
			// whose body never uses it.
			List<string> stringCollection = new List<string>();
			foreach (var item in lockReportClients)
			{
				stringCollection.Add(item.ClientId);
			}

			// The type tests run from top to bottom and the first match wins, so a report type
			// that derives from a class tested earlier would take that earlier branch. A more
			// specific subtype must be tested before its base class.
			if (report is UnlockedLockReport unlockedLockReport)
			{
				var unconvertedUnlockedLockReport = this.Mapper.MapFromModel<JsonUnlockedLockReportRequest>(unlockedLockReport);
				// The same list instance is assigned to every request that takes client ids. It is
				// not copied, so a change to it before serialization would show in the body.
				unconvertedUnlockedLockReport.ClientIds = stringCollection;
				var containerunlockedLockReport = JsonConvert.SerializeObject(unconvertedUnlockedLockReport);
				// The lock id goes to the endpoint as a separate argument, and the body is the
				// already serialized JSON string, not the request object.
				response = await ServerApi.ReportUnlocked(unlockedLockReport.LockId, containerunlockedLockReport);

				httpResult = response.StatusCode;
			}
			else if (report is LockedLockReport lockedLockReport)
			{
				var unconvertedLockedLockReport = this.Mapper.MapFromModel<JsonLockedLockReportRequest>(lockedLockReport);
				// Like the unlocked branch: map, attach ids, serialize, send with LockId.
				unconvertedLockedLockReport.ClientIds = stringCollection;
				var containerLockedLockReport = JsonConvert.SerializeObject(unconvertedLockedLockReport);
				response = await ServerApi.ReportLocked(lockedLockReport.LockId, containerLockedLockReport);

				httpResult = response.StatusCode;
			}
			else if (report is ArrivedLockReport arrivedLockReport)
			{
				var unconvertedArrivedLockReport = this.Mapper.MapFromModel<JsonArrivedLockReportRequest>(arrivedLockReport);
				unconvertedArrivedLockReport.ClientIds = stringCollection;
				var containerArrivedLockReport = JsonConvert.SerializeObject(unconvertedArrivedLockReport);
				// The arrived and went branches follow the same steps with their own request types
				// and endpoints.
				response = await ServerApi.ReportArrived(arrivedLockReport.LockId, containerArrivedLockReport);

				httpResult = response.StatusCode;
			}
			else if (report is WentLockReport wentLockReport)
			{
				var unconvertedWentLockReport = this.Mapper.MapFromModel<JsonWentLockReportRequest>(wentLockReport);
				unconvertedWentLockReport.ClientIds = stringCollection;
				var containerWentLockReport = JsonConvert.SerializeObject(unconvertedWentLockReport);
				response = await ServerApi.ReportWent(wentLockReport.LockId, containerWentLockReport);

				httpResult = response.StatusCode;
			}
			else if (report is BatteryChangeLockReport batteryChangeLockReport)
			{
				var unconvertedBatteryChangeLockReport = this.Mapper.MapFromModel<JsonBatteryChangeLockReportRequest>(batteryChangeLockReport);
				unconvertedBatteryChangeLockReport.ClientIds = stringCollection;
				var containerBatteryChangeLockReport = JsonConvert.SerializeObject(unconvertedBatteryChangeLockReport);
				// A battery change and a battery status report are separate types, each with its
				// own request type and endpoint, so one cannot stand in for the other.
				response = await ServerApi.ReportBatteryChanged(batteryChangeLockReport.LockId, containerBatteryChangeLockReport);

				httpResult = response.StatusCode;
			}
			else if (report is BatteryStatusLockReport batteryStatusLockReport)
			{
				var unconvertedBatteryStatusLockReport = this.Mapper.MapFromModel<JsonBatteryStatusLockReportRequest>(batteryStatusLockReport);
				unconvertedBatteryStatusLockReport.ClientIds = stringCollection;
				var containerBatteryStatusLockReport = JsonConvert.SerializeObject(unconvertedBatteryStatusLockReport);
				HttpResponseMessage httpResponseMessageBatterySateReport;
				httpResponseMessageBatterySateReport = await ServerApi.ReportBatteryStatus(batteryStatusLockReport.LockId, containerBatteryStatusLockReport);

				// Only the status code is kept from the response; the response body is not read
				// anywhere in this method.
				httpResult = httpResponseMessageBatterySateReport.StatusCode;
			}
			else if (report is CommunicationFailedLockReport communicationFailedReport)
			{
				var unconvertedCFG = this.Mapper.MapFromModel<JsonCommunicationFailedReportRequest>(communicationFailedReport);
				unconvertedCFG.ClientIds = stringCollection;
				var container = JsonConvert.SerializeObject(unconvertedCFG);
				HttpResponseMessage httpResponseMessageCFG;
				// The abbreviated local names in this branch follow the same map, attach ids,
				// serialize, send sequence as the branches above.
				httpResponseMessageCFG = await ServerApi.ReportCommunicationFailed(communicationFailedReport.LockId, container);

				httpResult = httpResponseMessageCFG.StatusCode;
			}
			else if (report is PassthruUsedLockReport passthruUsedReport)
			{
				JsonPassthruUsedLockReportRequest unconvertedPassThru = this.Mapper.MapFromModel<JsonPassthruUsedLockReportRequest>(passthruUsedReport);
				unconvertedPassThru.ClientIds = stringCollection;
				string container = JsonConvert.SerializeObject(unconvertedPassThru);
				HttpResponseMessage httpResponseMessageUsedPassThru;
				// Online and offline passthru reports are separate types, each sent to its own
				// endpoint; both carry client ids.
				httpResponseMessageUsedPassThru = await ServerApi.ReportPassThruUsed(passthruUsedReport.LockId, container);

				httpResult = httpResponseMessageUsedPassThru.StatusCode;
			}
			else if (report is OfflinePassthruUsedLockReport offlinePassthruUsedReport)
			{
				JsonOfflinePassthruUsedLockReportRequest unconvertedOfflinePassthru = this.Mapper.MapFromModel<JsonOfflinePassthruUsedLockReportRequest>(offlinePassthruUsedReport);
				unconvertedOfflinePassthru.ClientIds = stringCollection;
				string container = JsonConvert.SerializeObject(unconvertedOfflinePassthru);
				HttpResponseMessage httpResponseMessageUsedPassThru;
				httpResponseMessageUsedPassThru = await ServerApi.ReportOfflinePassThruUsed(offlinePassthruUsedReport.LockId, container);

				httpResult = httpResponseMessageUsedPassThru.StatusCode;
			}
			else if (report is LockBlacklistInstalledVersionLockReport lockBlacklistInstalledVersionReport)
			{
				// DidUpdateLock picks the request body type and the endpoint (PutBlacklistUpdated or
				// PutBlacklistAlreadyUpdated). Blacklist bodies are mapped from the base report and
				// carry no client ids.
				if (lockBlacklistInstalledVersionReport.DidUpdateLock)
				{
					var unconvertedBlacklistUpdatedReport = this.Mapper.MapFromModel<JsonBlacklistReportUpdateRequest>(report);
					var container = JsonConvert.SerializeObject(unconvertedBlacklistUpdatedReport);

					HttpResponseMessage httpResponseMessageBlacklistUpdated;
					// Besides the lock id, the blacklist endpoints take the report's BlacklistId
					// as a second argument.
					httpResponseMessageBlacklistUpdated = await ServerApi.PutBlacklistUpdated(report.LockId, lockBlacklistInstalledVersionReport.BlacklistId, container);
					httpResult = httpResponseMessageBlacklistUpdated.StatusCode;
				}
				else
				{
					var unconvertedBlacklistAlreadyUpdatedReport = this.Mapper.MapFromModel<JsonBlacklistAlreadyUpdatedRequest>(report);
					var container = JsonConvert.SerializeObject(unconvertedBlacklistAlreadyUpdatedReport);

					HttpResponseMessage httpResponseMessageBlacklistUpdated;
					httpResponseMessageBlacklistUpdated = await ServerApi.PutBlacklistAlreadyUpdated(report.LockId, lockBlacklistInstalledVersionReport.BlacklistId, container);
					httpResult = httpResponseMessageBlacklistUpdated.StatusCode;
				}

			}
			else if (report is KeyFileVersionLockReport keyFileVersionReport)
			{
				// Unlike the blacklist branch, both outcomes here use the same request type and
				// both attach client ids. DidUpdateLock only decides whether ReportKeyFileUpdated
				// or ReportKeyFileAlreadyUpdated is called.
				if (keyFileVersionReport.DidUpdateLock)
				{
					var unconvertedUpdatedKeyFileReport = this.Mapper.MapFromModel<JsonKeyFileVersionReportRequest>(report);
					unconvertedUpdatedKeyFileReport.ClientIds = stringCollection;
					var container = JsonConvert.SerializeObject(unconvertedUpdatedKeyFileReport);

					HttpResponseMessage httpResponseMessageKeyFileUpdated;
					httpResponseMessageKeyFileUpdated = await ServerApi.ReportKeyFileUpdated(report.LockId, container);
					httpResult = httpResponseMessageKeyFileUpdated.StatusCode;
				}
				else
				{
					var unconvertedAlreadyUpdatedKeyFileReport = this.Mapper.MapFromModel<JsonKeyFileVersionReportRequest>(report);
					unconvertedAlreadyUpdatedKeyFileReport.ClientIds = stringCollection;
					var containerAlreadyUpdatedKeyFileReport = JsonConvert.SerializeObject(unconvertedAlreadyUpdatedKeyFileReport);

					HttpResponseMessage httpResponseMessageKeyFileAlreadyUpdated;
					httpResponseMessageKeyFileAlreadyUpdated = await ServerApi.ReportKeyFileAlreadyUpdated(report.LockId, containerAlreadyUpdatedKeyFileReport);
					httpResult = httpResponseMessageKeyFileAlreadyUpdated.StatusCode;
				}
			}
			else if (report is UploadCountersLockReport uploadCountersLockReport)
			{
				// None of the upload branches assign ClientIds, so their bodies carry only what
				// the mapper produced and the id list goes unused.
				var unconvertedContent = this.Mapper.MapFromModel<JsonUploadCountersRequest>(uploadCountersLockReport);
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportUploadCounters(uploadCountersLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is UploadSeedsLockReport uploadSeedsLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonUploadSeedsRequest>(uploadSeedsLockReport);
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportUploadSeeds(uploadSeedsLockReport.LockId, container);
				httpResult = response.StatusCode;

			}
			else if (report is UploadLockDataLockReport uploadLockData)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonUploadLockDataRequest>(uploadLockData);
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportUploadLockData(uploadLockData.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is UploadParametersLockReport uploadParameters)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonUploadParametersRequest>(uploadParameters);
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportUploadParameters(uploadParameters.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is UploadLogFileLockReport uploadLogFileLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonUploadLogFileReportRequest>(uploadLogFileLockReport);
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportUploadLogFile(uploadLogFileLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is IsBatteryPoweredLockReport isBatteryPoweredLockReport)
			{
				// The battery-powered and software version bodies are also sent without assigning
				// ClientIds.
				var unconvertedContent = this.Mapper.MapFromModel<JsonBatteryPoweredLockReportRequest>(isBatteryPoweredLockReport);
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportIsBatteryPowered(isBatteryPoweredLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is SoftwareVersionLockReport softwareVersionLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonLockSoftWareReportRequest>(softwareVersionLockReport);
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportSoftwareVersion(softwareVersionLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is TemperatureValueLockReport temperatureValueLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonTemperatureValueLockReportRequest>(temperatureValueLockReport);
				// Temperature reports do attach the client ids, unlike the upload and version
				// reports above.
				unconvertedContent.ClientIds = stringCollection;
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportTemperatureValue(temperatureValueLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is RequiresLiftedDoorHandleBeforeLockingLockReport requiresLiftedDoorHandleBeforeLockingLockReport)
			{
				// The door handle, sluggish door and latchbolt reports are sent without assigning
				// ClientIds.
				var unconvertedContent = this.Mapper.MapFromModel<JsonRequiresLiftedDoorHandleBeforeLockingLockReport>(requiresLiftedDoorHandleBeforeLockingLockReport);
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportRequiresLiftedDoorHandleBeforeLockingLockReport(requiresLiftedDoorHandleBeforeLockingLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is SluggishDoorLockReport sluggishDoorLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonSluggishDoorLockReport>(sluggishDoorLockReport);
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportSluggishDoorLockReport(sluggishDoorLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is LatchboltLockReport latchboltLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonLatchboltReport>(latchboltLockReport);
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportLatchboltLockReport(latchboltLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is SoftwareUpdateStartedLockReport softwareUpdateStartedLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonSoftwareUpdateStartedLockReport>(softwareUpdateStartedLockReport);
				// Each of the three software update branches (started, ended, aborted) attaches
				// the client ids.
				unconvertedContent.ClientIds = stringCollection;
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportSoftwareUpdateStartedLockReport(softwareUpdateStartedLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is SoftwareUpdateEndedLockReport softwareUpdateEndedLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonSoftwareUpdateEndedLockReport>(softwareUpdateEndedLockReport);
				unconvertedContent.ClientIds = stringCollection;
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportSoftwareUpdateEndedLockReport(softwareUpdateEndedLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is SoftwareUpdateAbortedLockReport softwareUpdateAbortedLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonSoftwareUpdateAbortedLockReport>(softwareUpdateAbortedLockReport);
				unconvertedContent.ClientIds = stringCollection;
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportSoftwareUpdateAbortedLockReport(softwareUpdateAbortedLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is B3FotaFirmwareAppliedLockReport b3FotaFirmwareAppliedLockReport)
			{
				JsonB3FotaFirmwareAppliedLockReportRequest unconvertedContent = this.Mapper.MapFromModel<JsonB3FotaFirmwareAppliedLockReportRequest>(b3FotaFirmwareAppliedLockReport);
				unconvertedContent.ClientIds = stringCollection;
				string container = JsonConvert.SerializeObject(unconvertedContent);
				HttpResponseMessage httpResponseMessageB3FotaFirmwareApplied;
				// The three B3Fota branches (firmware applied, session ended, supported) each
				// attach client ids before sending. Their response locals are named differently,
				// but each one only provides the status code.
				httpResponseMessageB3FotaFirmwareApplied = await ServerApi.ReportB3FotaFirmwareAppliedLockReport(b3FotaFirmwareAppliedLockReport.LockId, container);

				httpResult = httpResponseMessageB3FotaFirmwareApplied.StatusCode;
			}
			else if (report is B3FotaSessionEndedLockReport b3FotaSessionEndedLockReport)
			{
				JsonB3FotaSessionEndedLockReportRequest unconvertedContent = this.Mapper.MapFromModel<JsonB3FotaSessionEndedLockReportRequest>(b3FotaSessionEndedLockReport);
				unconvertedContent.ClientIds = stringCollection;
				string container = JsonConvert.SerializeObject(unconvertedContent);
				HttpResponseMessage httpResponseMessageUFinishPassThru;
				httpResponseMessageUFinishPassThru = await ServerApi.ReportB3FotaSessionEndedLockReport(b3FotaSessionEndedLockReport.LockId, container);

				httpResult = httpResponseMessageUFinishPassThru.StatusCode;
			}
			else if (report is B3FotaSupportedLockReport b3FotaSupportedLockReport)
			{
				JsonB3FotaSupportedLockReportRequest unconvertedContent = this.Mapper.MapFromModel<JsonB3FotaSupportedLockReportRequest>(b3FotaSupportedLockReport);
				unconvertedContent.ClientIds = stringCollection;
				string container = JsonConvert.SerializeObject(unconvertedContent);
				HttpResponseMessage httpResponseMessageUsedPassThru;
				httpResponseMessageUsedPassThru = await ServerApi.ReportB3FotaSupportedLockReport(b3FotaSupportedLockReport.LockId, container);

				httpResult = httpResponseMessageUsedPassThru.StatusCode;
			}
			else if (report is BootloaderVersionLockReport bootLoaderVersionReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonBootloaderVersionReportRequest>(bootLoaderVersionReport);
				var container = JsonConvert.SerializeObject(unconvertedContent);
				// The bootloader version body is sent without assigning ClientIds.
				response = await ServerApi.ReportBootloaderVersionReport(bootLoaderVersionReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is BatteryResistorSupportedLockReport batteryResistorSupportedLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonBatteryResistorSupportedLockReportRequest>(batteryResistorSupportedLockReport);
				// The battery resistor, energy cost measuring and firmware transfer branches
				// attach the client ids.
				unconvertedContent.ClientIds = stringCollection;
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportBatteryResistorSupportedLockReport(batteryResistorSupportedLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is MeasuringEnergyCostSupportedLockReport measuringEnergyCostSupportedLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonMeasuringEnergyCostSupportedLockReportRequest>(measuringEnergyCostSupportedLockReport);
				unconvertedContent.ClientIds = stringCollection;
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportMeasuringEnergyCostSupportedLockReport(measuringEnergyCostSupportedLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is FirmwareTransferLockReport firmwareTransferLockReport)
			{
				var unconvertedContent = this.Mapper.MapFromModel<JsonFirmwareTransferLockReportRequest>(firmwareTransferLockReport);
				unconvertedContent.ClientIds = stringCollection;
				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportFirmwareTransferLockReport(firmwareTransferLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else if (report is HardwareVersionLockReport hardwareVersionLockReport)
			{
				// Like the other version reports, the hardware version body is sent without
				// assigning ClientIds.
				var unconvertedContent = this.Mapper.MapFromModel<JsonHardwareVersionLockReportRequest>(hardwareVersionLockReport);

				var container = JsonConvert.SerializeObject(unconvertedContent);
				response = await ServerApi.ReportHardwareVersionLockReport(hardwareVersionLockReport.LockId, container);
				httpResult = response.StatusCode;
			}
			else
			{
				// Any report type without a branch above ends here before a request is sent, so a
				// new report class needs its own branch. The message starts with the runtime
				// type's full name, for example "SomeNamespace.SomeLockReport report type not
				// supported".
				throw new NotSupportedException(report.GetType().ToString() + " report type not supported");
			}

			// Which status codes count as success is decided entirely by VerifyHTTPStatusCode. A
			// rejected status gives false and a debug log line, not an exception, so a caller has
			// to check the result to know whether the report was delivered.
			if (VerifyHTTPStatusCode(httpResult))
			{
				Logger.Debug(DEBUG_TAG, "SubmitLockReport was successfull", "SubmitLockReport", 674);
				return true;
			}
			else
			{
				Logger.Debug(DEBUG_TAG, "SubmitLockReport was unsuccessfull --------------", "SubmitLockReport", 679);
				return false;
			}
		}
	}
}
