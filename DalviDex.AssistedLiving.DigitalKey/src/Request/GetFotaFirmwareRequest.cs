/*
 * Finds the newest downloaded FOTA firmware that can upgrade the lock named by LockId. A missing
 * lock ends the request early with an empty response. Otherwise the FOTA list loses
 * bootloader-bundled files for Tyra locks and is passed through
 * FirmwareHelpers.FilterLockCompliantFirmwares. It is then scanned for the highest valid version
 * that shares the lock's major number and is above its current version.
 */
using SharedCore.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Request;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class GetFotaFirmwareRequest : AbstractLoggedInRequest<GetFirmwareResponse, IDigitalKeySupportedCore>
    {
        public string LockId { get; set; } = string.Empty;
        private const string DEBUG_TAG = "GetFotaFirmwareRequest";

        protected override async Task<GetFirmwareResponse> ProcessRequest()
        {
            Logger.Debug(DEBUG_TAG, "Gathering a list of Fota firmwares...");
            GetFirmwareResponse response = new GetFirmwareResponse();
            Lock compatibleLock = await Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);

            if (compatibleLock == null)
            {
                return response;
            }

            List<FirmwareFile> availableCachedFirmwares = Core.DigitalKeyManager.FirmwareManager.DownloadedFirmwares.FindAll(firmware => firmware.IsFota);
            // For Tyra locks, bootloader-bundled files are removed; for any other protocol the
            // predicate is true and every file stays.
            availableCachedFirmwares = availableCachedFirmwares.FindAll(firmware => compatibleLock.Protocol == LockProtocolType.Tyra ? firmware.ContentType != FirmwareContentType.BootloaderBundledFirmware : true);
            availableCachedFirmwares = FirmwareHelpers.FilterLockCompliantFirmwares(availableCachedFirmwares, compatibleLock);

            Logger.Debug(DEBUG_TAG, $"Post-filtering, there are now {availableCachedFirmwares.Count} firmwares in left");

            Logger.Info(DEBUG_TAG, $"Got {availableCachedFirmwares.Count} Fota firmwares for lock {compatibleLock.SerialNumber} Current version: {compatibleLock.SoftwareVersion}");

            SharedCore.Model.SoftwareVersion selectedNewFwVersion = null;

            foreach (var availableCachedFirmware in availableCachedFirmwares)
            {
                Logger.Info(DEBUG_TAG, $"Checking if we shall use firmware: {availableCachedFirmware.Name}");
                var newVersion = FirmwareHelpers.ExtractFirmwareVersion(availableCachedFirmware);
                // Candidates must parse as valid, share the lock's major version and be higher
                // than the lock's version, so a cross-major jump such as 2.9 to 3.0 is never
                // offered here.
                if (newVersion.IsValid && compatibleLock.SoftwareVersion.Major == newVersion.Major && newVersion.IsHigher(compatibleLock.SoftwareVersion))
                {
                    // The file and its version are stored together, so each later candidate is
                    // compared against the best one kept so far.
                    if (selectedNewFwVersion == null || newVersion.IsHigher(selectedNewFwVersion))
                    {
                        response.FirmwareFile = availableCachedFirmware;
                        selectedNewFwVersion = newVersion;
                    }
                }
            }
            // FirmwareFile is still unset here when no candidate qualified.
            Logger.Info(DEBUG_TAG, $"Using FW: { response.FirmwareFile}");

            return response;
        }
    }
}
