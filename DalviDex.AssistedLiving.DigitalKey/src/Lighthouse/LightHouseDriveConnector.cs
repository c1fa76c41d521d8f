using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Configuration;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Lighthouse.Response;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using Xamarin.Forms;

namespace DalviDex.AssistedLiving.DigitalKey.Lighthouse
{
	/// <inheritdoc cref="AbstractServerConnection{ILightHouseDriveApi}" />
	class LightHouseDriveConnector : AbstractServerConnection<ILightHouseDriveApi>
	{
		/// <summary>
		/// This is the tag used for logging
		/// </summary>
		private const string DEBUG_TAG = "LightHouseDriveConnector";
		/// <summary>
		/// This string represents the PIC firmware category in Lighthouse
		/// </summary>
		private const string CATEGORY_PIC = "212BD74C-0C34-4AEC-BFF1-A44200A06625";
		/// <summary>
		/// This string represents the ARM firmware category in Lighthouse
		/// </summary>
		private const string CATEGORY_ARM = "8C9D434B-8DCB-4D13-9EB2-A47B00CDFA48";
		/// <summary>
		/// This string represents the critical firmware label to fetch
		/// </summary>
		private const string CRITICAL_FIRMWARE_LABEL = "important";
		/// <summary>
		/// This string represents the b3 fota firmware label to fetch
		/// </summary>
		private const string B3FOTA_FIRMWARE_LABEL = "b3fota";
		/// <summary>
		/// This string represents the fota firmware label to fetch
		/// </summary>
		private const string FOTA_FIRMWARE_LABEL = "background";

		/// <summary>
		/// This is the settings manager 
		/// </summary>
		private readonly ISettingsManager settingsManager;
		/// <summary>
		/// This is the configuration containing Lighthouse server info
		/// </summary>
		private readonly LighthouseDriveConfiguration lighthouseDriveConfig;

		/// <summary>
		/// This is the constructor for the LighthouseDrive connector
		/// </summary>
		internal LightHouseDriveConnector(ISettingsManager settings, LighthouseDriveConfiguration lighthouseDriveConfig)
			: base(DependencyService.Get<ILightHouseDriveApi>())
		{
			settingsManager = settings;
			this.lighthouseDriveConfig = lighthouseDriveConfig;
		}

		/// <summary>
		/// This method setups the LighthouseDrive api with the necessary data
		/// </summary>
		internal void Setup()
		{
			Logger.Debug(DEBUG_TAG, "Setting up LightHouseDriveConnector...");

			string jwtToken = settingsManager.GetCoreSetting<string>(SharedSettingTypes.AppToken);
			// Setup depends on a stored app token that decodes to a payload with an installation
			// id.
			RenritoCareJwt myJWT = RenritoCareJwt.Decode(jwtToken);

			ServerApi.Setup(
				settingsManager.GetCoreSetting<string>(DigitalKeySettingTypes.UrlToLightHouseDrive),
				myJWT.Payload.InstallationId,
				lighthouseDriveConfig.ApiKey
			);
			Logger.Debug(DEBUG_TAG, "LightHouseDriveConnector Setup Complete.");
		}

		/// <summary>
		/// This method sends request to Lighthouse to fetch firmwares that match the label settings given.
		/// </summary>
		internal async Task<List<FirmwareFile>> GetFirmwareMetaDataByDriveLabels()
		{
			List<FirmwareFile> allFirmwareFiles = new List<FirmwareFile>();

			// The setting holds a JSON string array; a JSON null is mapped to an empty array
			// below, so the lists are then requested by category alone.
			string[] driveLabels = JsonConvert.DeserializeObject<string[]>(settingsManager.GetCoreSetting<string>(DigitalKeySettingTypes.LighthouseDriveLabels));

			if (driveLabels == null)
			{
				driveLabels = new string[0];
			}
			var responseArmFileList = await ListArmFirmwares(driveLabels);

			if (responseArmFileList != null)
			{
				foreach (var firmwareInfo in responseArmFileList.Files)
				{
					// Ids already collected are skipped, so a file returned twice is listed once
					// and keeps the architecture of its first match, ARM before PIC.
					if (!allFirmwareFiles.Exists(firmware => firmware.UUID == firmwareInfo.Id))
					{
						FirmwareContentType firmwareContentType = FirmwareHelpers.ExtractFirmwareContentType(firmwareInfo.Name);
						// Only metadata is gathered here; content stays empty until the file is
						// fetched.
						FirmwareFile newFwFile = new FirmwareFile(firmwareInfo.Id, firmwareInfo.Name, firmwareInfo.Description, FirmwareArchitectureType.Arm, string.Empty, firmwareContentType);
						allFirmwareFiles.Add(newFwFile);
					}
				}
			}
			var responsePicFileList = await ListPicFirmwares(driveLabels);

			if (responsePicFileList != null)
			{
				foreach (var firmwareInfo in responsePicFileList.Files)
				{
					if (!allFirmwareFiles.Exists(firmware => firmware.UUID == firmwareInfo.Id))
					{
						FirmwareContentType firmwareContentType = FirmwareHelpers.ExtractFirmwareContentType(firmwareInfo.Name);
						FirmwareFile newFwFile = new FirmwareFile(firmwareInfo.Id, firmwareInfo.Name, firmwareInfo.Description, FirmwareArchitectureType.Pic, string.Empty, firmwareContentType);
						allFirmwareFiles.Add(newFwFile);
					}
				}
			}
			return allFirmwareFiles;
		}

		/// <summary>
		/// This method sends request to Lighthouse to fetch critical firmwares
		/// </summary>
		internal async Task<List<FirmwareFile>> GetAllCriticalFirmwares()
		{
			List<FirmwareFile> allFirmwareFiles = new List<FirmwareFile>();
			var responseArmFileList = await ListArmFirmwares(new string[] { CRITICAL_FIRMWARE_LABEL });
			var responsePicFileList = await ListPicFirmwares(new string[] { CRITICAL_FIRMWARE_LABEL });

			if (responseArmFileList != null)
			{
				foreach (var firmwareInfo in responseArmFileList.Files)
				{
					// One request per file, sent in sequence, so the total time grows with the
					// number of listed files.
					var fileResponse = await GetFirmwareFile(firmwareInfo.Id);
					if(fileResponse != null)
					{
						FirmwareContentType firmwareContentType = FirmwareHelpers.ExtractFirmwareContentType(firmwareInfo.Name);
						// Content falls back to empty when the response has no File, so a critical
						// entry can exist without a payload.
						FirmwareFile newFwFile = new FirmwareFile(firmwareInfo.Id, firmwareInfo.Name, firmwareInfo.Description, FirmwareArchitectureType.Arm, fileResponse.File?.Content ?? string.Empty, firmwareContentType, true);
						allFirmwareFiles.Add(newFwFile);
					}
				}
			}

			if (responsePicFileList != null)
			{
				foreach (var firmwareInfo in responsePicFileList.Files)
				{
					var fileResponse = await GetFirmwareFile(firmwareInfo.Id);
					if(fileResponse != null)
					{
						FirmwareContentType firmwareContentType = FirmwareHelpers.ExtractFirmwareContentType(firmwareInfo.Name);
						FirmwareFile newFwFile = new FirmwareFile(firmwareInfo.Id, firmwareInfo.Name, firmwareInfo.Description, FirmwareArchitectureType.Pic, fileResponse.File?.Content ?? string.Empty, firmwareContentType, true);
						allFirmwareFiles.Add(newFwFile);
					}
				}
			}
			return allFirmwareFiles;
		}

		/// <summary>
		/// This method sends request to Lighthouse to fetch all firmwares with labels related to B3FOTA
		/// </summary>
		internal async Task<List<FirmwareFile>> GetAllB3FotaFirmwares()
		{
			List<FirmwareFile> allFirmwareFiles = new List<FirmwareFile>();
			// Both labels are sent in one request, so the result holds files matching either label
			// as the server applies them.
			var responseArmFileList = await ListArmFirmwares(new string[] { B3FOTA_FIRMWARE_LABEL , FOTA_FIRMWARE_LABEL});
			var responsePicFileList = await ListPicFirmwares(new string[] { B3FOTA_FIRMWARE_LABEL, FOTA_FIRMWARE_LABEL });

			if (responseArmFileList != null)
			{
				foreach (var firmwareInfo in responseArmFileList.Files)
				{
					var fileResponse = await GetFirmwareFile(firmwareInfo.Id);
					if(fileResponse != null)
					{
						FirmwareContentType firmwareContentType = FirmwareHelpers.ExtractFirmwareContentType(firmwareInfo.Name);
						// Flagged as over-the-air instead of critical; a file carrying both labels
						// can appear here and among the critical firmwares.
						FirmwareFile newFwFile = new FirmwareFile(firmwareInfo.Id, firmwareInfo.Name, firmwareInfo.Description, FirmwareArchitectureType.Arm, fileResponse.File?.Content ?? string.Empty, firmwareContentType, false, true);
						allFirmwareFiles.Add(newFwFile);
					}
				}
			}

			if (responsePicFileList != null)
			{
				foreach (var firmwareInfo in responsePicFileList.Files)
				{
					var fileResponse = await GetFirmwareFile(firmwareInfo.Id);
					if(fileResponse != null)
					{
						FirmwareContentType firmwareContentType = FirmwareHelpers.ExtractFirmwareContentType(firmwareInfo.Name);
						FirmwareFile newFwFile = new FirmwareFile(firmwareInfo.Id, firmwareInfo.Name, firmwareInfo.Description, FirmwareArchitectureType.Pic, fileResponse.File?.Content ?? string.Empty, firmwareContentType, false, true);
						allFirmwareFiles.Add(newFwFile);
					}
				}
			}
			return allFirmwareFiles;
		}

		/// <summary>
		/// This method sends GetFile request to Lighthouse to fetch file with given uuid
		/// </summary>
		internal async Task<JsonFirmwareFileResponse> GetFirmwareFile(string fileId)
		{
			JsonFirmwareFileResponse lighthouseResponse = null;
			HttpResponseMessage response = await ServerApi.GetFirmwareFile(fileId);

			// Any non-success status returns null instead of throwing; callers skip that file.
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync();
				lighthouseResponse = JsonHelper.DeserializeObject<JsonFirmwareFileResponse>(content);
			}
			return lighthouseResponse;
		}

		/// <summary>
		/// This method sends FileList request to Lighthouse for ARM firmwares according to the defined driveLabels
		/// </summary>
		private Task<JsonFirmwareListResponse> ListArmFirmwares(string[] firmwareLabels)
		{
			return GetFirmwareList(CATEGORY_ARM, firmwareLabels);
		}

		/// <summary>
		/// This method sends FileList request to Lighthouse for PIC firmwares according to the defined driveLabels
		/// </summary>
		private Task<JsonFirmwareListResponse> ListPicFirmwares(string[] firmwareLabels)
		{
			return GetFirmwareList(CATEGORY_PIC, firmwareLabels);
		}

		/// <summary>
		/// This method sends FileList request to Lighthouse for the firmwares in given category and with the defined labels
		/// </summary>
		private async Task<JsonFirmwareListResponse> GetFirmwareList(string category, string[] firmwareLabels)
		{
			JsonFirmwareListResponse lighthouseResponse = new JsonFirmwareListResponse();
			// Add labels in query
			string labels = string.Empty;
			foreach (var firmwareLabel in firmwareLabels)
			{
				// Each label adds its own LabelName parameter; labels a and b give
				// "&LabelName=a&LabelName=b". Labels are not URL-encoded, so a label containing &
				// or = would break the query.
				labels = $"{labels}&LabelName={firmwareLabel}";
			}
			string categoryQuery = $"?categoryId={category}";
			// Send GET request to Lighthouse

			HttpResponseMessage response = await ServerApi.GetFirmwareList(categoryQuery + labels);

			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync();
				lighthouseResponse = JsonHelper.DeserializeObject<JsonFirmwareListResponse>(content);
			}
			// A failed request or an empty or unparsable body still yields an empty list instead
			// of null, so callers never need to handle a null list.
			if (lighthouseResponse == null)
			{
				lighthouseResponse = new JsonFirmwareListResponse();
			}
			// Files that fail the compliance check are dropped here, so every caller only ever
			// sees compliant firmware. A list response with "Files": null would throw at this
			// point.
			lighthouseResponse.Files = lighthouseResponse.Files.Where(firmwareFile => FirmwareHelpers.IsCompliantFirmware(firmwareFile.Name)).ToList();
			return lighthouseResponse;
		}
	}
}
