using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using SharedCore.Exceptions;
using SharedCore.Request;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// This request download new firmwares, 
    /// remove already downloaded firmwares that are not available anymore and already downloaded firmwares without content that are not available anymore
    /// </summary>
    public class DownloadFirmwaresMetaDataRequest : AbstractActivatedLicenseRequest<GetFirmwaresResponse, IDigitalKeySupportedCore>
    {
        private const string DEBUG_TAG = "DownloadFirmwaresMetaDataRequest";

        protected async override Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            // Checked before any database change, so without a connection nothing stored is
            // removed.
            if (!Core.ConnectionStatus.HasInternetConnection)
            {
                throw new SharedCoreException(SharedCoreErrorCode.NO_INTERNET_CONNECTION);
            }
        }

        protected async override Task<GetFirmwaresResponse> ProcessRequest()
        {
            Logger.Debug(DEBUG_TAG, "Checking online for firmwares...");
            // Setup runs on every request before the drive is queried.
            Core.DigitalKeyManager.LightHouseDriveConnector.Setup();
            List<FirmwareFile> onlineFiles = await Core.DigitalKeyManager.LightHouseDriveConnector.GetFirmwareMetaDataByDriveLabels();
            Logger.Debug(DEBUG_TAG, "Downloaded " + onlineFiles.Count + " firmwares without content");

            // get all already downloaded firmwares
            FirmwareFileCollection oldFirmwares = await Core.DigitalKeyManager.Model.GetAllFirmwareFiles();
            // Intersect, Except and Contains below compare FirmwareFile instances by their own
            // Equals and GetHashCode, so which entries count as the same firmware depends on that
            // type.
            List<FirmwareFile> oldDownloadedFirmwares = oldFirmwares.FindAll(firemware => firemware.HasDownloadedContent);
            // Entries in this list hold only metadata; their content has not been fetched yet.
            List<FirmwareFile> oldFirmwaresToDownload = oldFirmwares.FindAll(firemware => !firemware.HasDownloadedContent);

            // which firmwares from online are already downloaded
            List<FirmwareFile> alreadyDownloadedFiles = onlineFiles.Intersect(oldDownloadedFirmwares).ToList();
            // Example: 5 online entries of which 2 are held with content gives "2 out of 5".
            Logger.Debug(DEBUG_TAG, alreadyDownloadedFiles.Count + " out of " + onlineFiles.Count + " firmwares are already downloaded with content");

            // already downloaded firmwares don't have to be downloaded again, remove them from the list
            onlineFiles.RemoveAll(firmware => alreadyDownloadedFiles.Contains(firmware));

            // download new firmwares
            List<FirmwareFile> newFirmwares = onlineFiles.Except(oldDownloadedFirmwares).ToList();
            // Except also drops duplicates, so each online entry is stored at most once per run.
            // Entries already held without content are still online and are stored again here.
            foreach (FirmwareFile newFirmware in newFirmwares)
            {
                await Core.DigitalKeyManager.Model.StoreFirmwareFile(newFirmware);
            }

            // firmwares with content, that exist in the database but no longer on the online server
            List<FirmwareFile> downloadedFirmwaresToRemove = oldDownloadedFirmwares.Except(alreadyDownloadedFiles).ToList();
            // Example: 4 held with content and 2 still online means 2 are removed here.
            foreach (FirmwareFile downloadedFirmwareToRemove in downloadedFirmwaresToRemove)
            {
                await Core.DigitalKeyManager.Model.RemoveFirmwareFileByUUID(downloadedFirmwareToRemove.UUID);
            }
            Logger.Debug(DEBUG_TAG, "Removed " + downloadedFirmwaresToRemove.Count + " already downloaded firmwares with content that are not available on the server anymore");

            // firmwares without content, that exist in the database but no longer on the online server
            List<FirmwareFile> metaDataFirmwaresToRemove = oldFirmwaresToDownload.Except(onlineFiles).ToList();
            // onlineFiles was trimmed earlier, but only entries held with content were taken out,
            // so comparing content-less entries against it gives the same result as the full
            // online list.
            foreach (FirmwareFile metaDataFirmwaresToRemove1 in metaDataFirmwaresToRemove)
            {
                await Core.DigitalKeyManager.Model.RemoveFirmwareFileByUUID(metaDataFirmwaresToRemove1.UUID);
            }
            Logger.Debug(DEBUG_TAG, "Removed " + metaDataFirmwaresToRemove.Count + " already downloaded firmwares without content that are not available on the server anymore");

            return new GetFirmwaresResponse();
        }
    }
}
