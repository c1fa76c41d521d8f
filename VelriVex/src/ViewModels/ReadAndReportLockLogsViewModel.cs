/*
 * Specializes the problem-report screen for one lock by pointing the base report flow at two
 * gatherers. Each gatherer first runs the optional caller-supplied gatherer and then queries the
 * lock through the core with the stored token. GatherLockInformation turns the lock's
 * device-information response into one named key/value record, and GatherLockLogFiles downloads
 * the lock's logs and attaches the resulting file. Both show progress around their core request
 * and hide it in a finally block. Reading information logs and swallows errors, while reading logs
 * logs and rethrows them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Logging;
using SharedCore.Logging.Azure;
using SharedResources.Resources;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using TellaRen.Exceptions;
using SharedCore.Helpers;

namespace VelriVex.ViewModels
{
	internal sealed class ReadAndReportLockLogsViewModel : ReportAProblemViewModel
	{
		private const string DEBUG_TAG = "ReadAndReportLockLogsViewModel";

		#region dependency fields

		/// <summary>
		/// Optional caller gatherers; when null, only the lock's own data is collected.
		/// </summary>
		private readonly Func<Task<IEnumerable<AdditionalFile>>> gatherAdditionalFiles;

		private readonly Func<Task<IEnumerable<AdditionalInformation>>> gatherAdditionalInformation;
		/// <summary>
		/// The lock that both the information and the log requests target.
		/// </summary>
		private readonly string lockId;

		#endregion
		
		public ReadAndReportLockLogsViewModel(INavigationService navigation, SharedCore.Core core, string coreToken, string lockId,
			Func<Task<IEnumerable<AdditionalInformation>>> gatherAdditionalInformation = null,
			Func<Task<IEnumerable<AdditionalFile>>> gatherAdditionalFiles = null) : base(navigation, core, coreToken)
		{
			this.lockId = lockId;
			this.gatherAdditionalFiles = gatherAdditionalFiles;
			this.gatherAdditionalInformation = gatherAdditionalInformation;
			// The base gatherer hooks are set to this class's methods, which call the saved caller
			// delegates themselves, so caller data is added to rather than replaced.
			GatherAdditionalFiles = GatherLockLogFiles;
			GatherAdditionalInformation = GatherLockInformation;
			HasRequiredEntrys = false;
			AllowChangeCategory = false;

			// Preselects the digital-key category by matching its localized text; FindIndex yields
			// -1 when no entry matches.
			CategoryIndex = AvailableCategories.FindIndex(cat => cat == SharedResource.TextReportAProblemCategoryDigitalKey);

			SendButtonText = SharedResource.TextReportAProblemReadLogsAndSend;
			this.changesMade = false;
		}

		#region reading methods

		private async Task<IEnumerable<AdditionalInformation>> GatherLockInformation()
		{
			List<AdditionalInformation> additionalInformations = new ();

			// Caller entries are added before the lock request, so they are still returned if the
			// lock cannot be read.
			if (gatherAdditionalInformation != null)
            {
				additionalInformations.AddRange(await this.gatherAdditionalInformation());
            }
			
			LockGunhildReadDeviceInformationRequest lockGunhildReadDeviceInformationRequest = new(lockId);
			lockGunhildReadDeviceInformationRequest.Token = coreToken;
			try
			{
				// The second argument is false here and true in GatherLockLogFiles, which is the
				// method that also handles ProgressCanceled.
				await this.navigation.ShowProgress("Reading lock information", false, true, null);
				LockGunhildReadDeviceInformationResponse response = await core.ProcessRequest<LockGunhildReadDeviceInformationRequest, LockGunhildReadDeviceInformationResponse>(lockGunhildReadDeviceInformationRequest);
				
				// Create device information report
				AdditionalInformation lockDeviceInformation = new("LockDeviceInformation");
				lockDeviceInformation.Information.Add("ManufacturerName", response.ManufacturerName);
				lockDeviceInformation.Information.Add("ModelNumber", response.ModelNumber);
				lockDeviceInformation.Information.Add("SerialNumber", response.SerialNumber);
				lockDeviceInformation.Information.Add("FirmwareRevision", response.FirmwareRevision.ToString());
				lockDeviceInformation.Information.Add("SoftwareRevision", response.SoftwareRevision.ToString());
				lockDeviceInformation.Information.Add("HardwareRevision", response.HardwareRevision);
				// The byte-array identifiers are rendered through ByteHelper with a 0x prefix,
				// while the revisions and protocol type use ToString.
				lockDeviceInformation.Information.Add("ProductId", "0x" + ByteHelper.ByteArrayToString(response.ProductId));
				lockDeviceInformation.Information.Add("ProductVersion", "0x" + ByteHelper.ByteArrayToString(response.ProductVersion));
				lockDeviceInformation.Information.Add("VendorId", "0x" + ByteHelper.ByteArrayToString(response.VendorId));
				lockDeviceInformation.Information.Add("VendorIdSource", "0x" + ByteHelper.ByteArrayToString(response.VendorIdSource));
				lockDeviceInformation.Information.Add("ProtocolType", response.ProtocolType.ToString());
				lockDeviceInformation.Information.Add("ProtocolVersion", response.ProtocolVersion);

				additionalInformations.Add(lockDeviceInformation);
			}
			catch (TellaRenException tellaRenException)
			{
				// Errors are logged and not rethrown, so the method returns whatever was gathered,
				// which may be only the caller's entries or an empty list.
				Logger.Error(DEBUG_TAG, $"TellaRenException when reading logs. Ex: {tellaRenException}", tellaRenException);
			}
			catch (Exception exception)
			{
				Logger.Error(DEBUG_TAG, $"Exception when reading logs. Ex: {exception}", exception);
			}
			finally
			{
				// Runs on every path, so the progress display never outlives the request.
				await navigation.HideProgress();
			}

			return additionalInformations;
		}

		private async Task<IEnumerable<AdditionalFile>> GatherLockLogFiles()
		{
			List<AdditionalFile> additionalFiles = new ();

			// Caller files come first in the list, ahead of the downloaded log file.
			if (gatherAdditionalFiles != null)
            {
				additionalFiles.AddRange(await gatherAdditionalFiles());
            }

			LockGunhildReadLogsRequest lockGunhildReadLogsRequest = new(lockId);
			lockGunhildReadLogsRequest.Token = coreToken;

			// A named local function gives one delegate instance that can be both added and
			// removed, and it cancels only this request.
			Task CancelReadLogs()
			{
				lockGunhildReadLogsRequest.Cancel();
				return Task.CompletedTask;
			}

			try
			{
				await this.navigation.ShowProgress(SharedResource.TextDownloadingLogs, true, true, null);
				// Subscribed after the progress display is shown and before the request starts.
				this.navigation.ProgressCanceled += CancelReadLogs;
				
				LockGunhildReadLogsResponse response = await core.ProcessRequest<LockGunhildReadLogsRequest, LockGunhildReadLogsResponse>(lockGunhildReadLogsRequest);
				// The attachment takes the full downloaded path and uses only its file-name part
				// as the name.
				additionalFiles.Add(new AdditionalFile(response.FilePath, Path.GetFileName(response.FilePath), true));
			}
			catch (TellaRenException tellaRenException)
			{
				Logger.Error(DEBUG_TAG, $"TellaRenException when reading logs. Ex: {tellaRenException}", tellaRenException);
				// Rethrown, unlike in GatherLockInformation, so a failed download reaches whoever
				// invoked the gatherer.
				throw;
			}
			catch (Exception exception)
			{
				Logger.Error(DEBUG_TAG, $"Exception when reading logs. Ex: {exception}", exception);
				throw;
			}
			finally
			{
				// Unsubscribed before the progress is hidden, so a later cancel cannot reach this
				// finished request.
				this.navigation.ProgressCanceled -= CancelReadLogs;
				await this.navigation.HideProgress();
			}

			return additionalFiles;
		}

		#endregion
	}
}
