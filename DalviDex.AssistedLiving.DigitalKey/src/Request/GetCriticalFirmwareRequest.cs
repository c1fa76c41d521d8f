/*
 * Finds the newest downloaded critical firmware that can upgrade the lock named by LockId. The
 * lock is fetched from the model, and if none is found the response is returned with no
 * FirmwareFile. Otherwise the critical list is narrowed by protocol and by
 * FirmwareHelpers.FilterLockCompliantFirmwares. It is then scanned for the highest valid version
 * that keeps the lock's major number and is above its current version.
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
    public class GetCriticalFirmwareRequest : AbstractLoggedInRequest<GetFirmwareResponse, IDigitalKeySupportedCore>
    {
        public string LockId { get; set; } = string.Empty;
        private const string DEBUG_TAG = "GetCriticalFirmwareRequest";

        protected override async Task<GetFirmwareResponse> ProcessRequest()
        {
            Logger.Debug(DEBUG_TAG, "Gathering a list of critical firmwares...");
            GetFirmwareResponse response = new GetFirmwareResponse();
            // Critical firmwares are gathered before the lock is known, but the list is only used
            // when the lookup below succeeds.
            List<FirmwareFile> availableCachedFirmwares = Core.DigitalKeyManager.FirmwareManager.DownloadedFirmwares.FindAll(firmware => firmware.IsCritical);

            Lock compatibleLock = await Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);

            if (compatibleLock != null)
            {
                //Special filtering criteria for Bootloader bundled firmwares

                if (compatibleLock.Protocol == LockProtocolType.Tyra)
                {
                    availableCachedFirmwares = availableCachedFirmwares.FindAll(firmware => firmware.ContentType == FirmwareContentType.BootloaderBundledFirmware);
                }

                availableCachedFirmwares = FirmwareHelpers.FilterLockCompliantFirmwares(availableCachedFirmwares, compatibleLock);

                Logger.Info(DEBUG_TAG, $"Got {availableCachedFirmwares.Count} critical firmwares for lock {compatibleLock.SerialNumber} Current version: {compatibleLock.SoftwareVersion}");

                // Holds the best version chosen so far; null means nothing has qualified yet, and
                // in that case the response keeps no file.
                SharedCore.Model.SoftwareVersion selectedNewFwVersion = null;

                foreach (var availableCachedFirmware in availableCachedFirmwares)
                {
                    Logger.Info(DEBUG_TAG, $"Checking if we shall use firmware: {availableCachedFirmware.Name}");
                    var newVersion = FirmwareHelpers.ExtractFirmwareVersion(availableCachedFirmware);
                    // Example: for a lock at 3.1 with candidates 3.2, 3.4 and 4.0, 4.0 fails the
                    // major check, 3.2 is taken first, and then 3.4 replaces it as higher.
                    if (newVersion.IsValid && compatibleLock.SoftwareVersion.Major == newVersion.Major && newVersion.IsHigher(compatibleLock.SoftwareVersion))
                    {
                        if (selectedNewFwVersion == null || newVersion.IsHigher(selectedNewFwVersion))
                        {
                            response.FirmwareFile = availableCachedFirmware;
                            selectedNewFwVersion = newVersion;
                        }
                    }
                }
            }


            return response;
        }
    }
}
