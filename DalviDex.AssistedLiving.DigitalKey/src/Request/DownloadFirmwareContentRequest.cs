/*
 * Downloads the content of one firmware file and attaches it to the firmware record already held
 * in the local model. Callers must set FirmwareFileId first. The precondition step adds an
 * internet check after the base checks. Processing looks up the stored record, fetches the file
 * through the LightHouse drive connector, stores the record with its content and returns it in the
 * response. A blank id, an unknown record and empty downloaded content each raise
 * FirmwareFileNotAvailable.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Request;
using Newtonsoft.Json.Linq;
using SharedCore.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Lighthouse.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class DownloadFirmwareContentRequest : AbstractLoggedInRequest<GetFirmwareResponse, IDigitalKeySupportedCore>
    {
        public string FirmwareFileId { get; set; } = string.Empty;

        protected override async Task VerifyPreconditions()
        {
            // The base checks run first, so their failures take precedence over the
            // missing-connection error.
            await base.VerifyPreconditions();
            if (!Core.ConnectionStatus.HasInternetConnection)
            {
                throw new SharedCoreException(SharedCoreErrorCode.MissingInternetConnection);
            }
        }

        protected override async Task<GetFirmwareResponse> ProcessRequest()
        {
            if (string.IsNullOrWhiteSpace(FirmwareFileId))
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareFileNotAvailable, "No firmware file id provided");
            }
            // The download only fills in an existing record, so an id with no local entry fails
            // here before any network call.
            FirmwareFile? existingFirmware = await Core.DigitalKeyManager.Model.GetFirmwareFileByUUID(FirmwareFileId);
            if (existingFirmware == null)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareFileNotAvailable, "Firmware is missing");
            }
            
            
            // Setup Cryptography
            Core.DigitalKeyManager.LightHouseDriveConnector.Setup();
            
            JsonFirmwareFileResponse? firmwareFileResponse = await Core.DigitalKeyManager.LightHouseDriveConnector.GetFirmwareFile(FirmwareFileId);
            // A null response, a null File and blank content are all treated alike as a failure.
            if (firmwareFileResponse?.File != null && !string.IsNullOrWhiteSpace(firmwareFileResponse.File.Content))
            {
                // The content is wrapped in a new object keyed by the firmware's UUID.
                existingFirmware.FileContent = new FirmwareFileContent
                {
                    ObjectId = existingFirmware.UUID,
                    Content = (firmwareFileResponse.File.Content)
                };
                // The flag is set before storing, so the persisted record reflects the downloaded
                // content.
                existingFirmware.HasDownloadedContent = true;
                await Core.DigitalKeyManager.Model.StoreFirmwareFile(existingFirmware);
            }
            else
            {
                // Nothing is stored on this path, so the local record keeps its earlier state.
                throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareFileNotAvailable, "Content is empty");
            }

            return new GetFirmwareResponse
            {
                FirmwareFile = existingFirmware
            };
        }
    }
}
