/*
 * Refreshes the device's stored lock firmwares. If downloading is enabled, it fetches the critical
 * and B3Fota firmware lists online and then clears the stored firmwares of each enabled kind.
 * After that it reloads the firmware manager and stores each downloaded file. Errors in the
 * download or removal step are logged and not rethrown, so the reload always runs. If the download
 * threw, the list of files to store is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Settings.Model;
using SharedResources.Resources;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Request;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class SetupFirmwaresRequest : AbstractLoggedInRequest<SetupFirmwaresResponse, IDigitalKeySupportedCore>
    {
        private const String DEBUG_TAG = "SetupFirmwaresRequest";
        /// <summary>
        /// Defaults to true. When false, nothing is downloaded or removed, and only the reload
        /// runs.
        /// </summary>
        public Boolean DownloadFirmwares { get; set; } = true;

        protected override async Task<SetupFirmwaresResponse> ProcessRequest()
        {
            var onlineFirmwares = new List<FirmwareFile>();
            try
            {
                if (DownloadFirmwares)
                {
                    onlineFirmwares.AddRange(await DownloadFotaAndCriticalFirmwares());
                    // Removal runs only after the download returned without throwing. A failed
                    // download, such as one with no internet, therefore leaves the previously
                    // stored firmwares untouched.
                    await RemoveOldFotaAndCriticalFirmwares();
                }
                else
                {
                    Logger.Info(DEBUG_TAG, "Didn't download firmwares due to DownloadFirmwares = False");
                }
            }
            catch (SharedCoreException e) when (e.GetEnumErrorCode() == SharedCoreErrorCode.NoServerContactError)
            {
                Logger.Warn(DEBUG_TAG, "Failed to download firmwares due to no server contact");
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Unhandled exception when downloading critical and fota firmwares. Ex: {e}", e);
            }

            // Runs whether the try block succeeded, was skipped or failed.
            await Core.DigitalKeyManager.FirmwareManager.LoadFirmwares();
            foreach (var firmware in onlineFirmwares)
            {
                await Core.DigitalKeyManager.Model.StoreFirmwareFile(firmware);
            }

            return new SetupFirmwaresResponse();
        }

        private async Task<List<FirmwareFile>> DownloadFotaAndCriticalFirmwares()
        {
            // Throwing this particular error code makes ProcessRequest log a warning rather than
            // an error.
            if (!Core.ConnectionStatus.HasInternetConnection)
                throw new SharedCoreException(SharedCoreErrorCode.NoServerContactError);

            Core.DigitalKeyManager.LightHouseDriveConnector.Setup();

            var fotaFirmwares = new List<FirmwareFile>();
            var criticalFirmwares = new List<FirmwareFile>();
            // Critical firmwares are fetched if either permission flag is set.
            // RemoveOldFotaAndCriticalFirmwares uses the same condition when it clears them.
            if (Core.DigitalKeyManager.Authorization.Permissions.EnableCriticalFirmwareUpgradeHarald ||
                Core.DigitalKeyManager.Authorization.Permissions.EnableCriticalFirmwareUpgradeTyra)
            {
                UpdateStatus(SharedResource.TextDownloadingLockUpgrades);
                Logger.Info(DEBUG_TAG, "Checking online for Critical firmwares...");
                criticalFirmwares.AddRange(await Core.DigitalKeyManager.LightHouseDriveConnector
                    .GetAllCriticalFirmwares());
                Logger.Info(DEBUG_TAG, $"Downloaded {criticalFirmwares.Count} firmwares marked as Critical");
            }

            if (Core.Settings.GetCoreSetting<Boolean>(DigitalKeySettingTypes.B3fotaEnabled))
            {
                UpdateStatus(SharedResource.TextDownloadingLockUpgrades);
                Logger.Info(DEBUG_TAG, "Checking online for B3Fota firmwares...");
                fotaFirmwares.AddRange(await Core.DigitalKeyManager.LightHouseDriveConnector
                    .GetAllB3FotaFirmwares());
                Logger.Info(DEBUG_TAG, $"Downloaded {fotaFirmwares.Count} firmwares marked as B3Fota");
            }

            // Intersect is deferred and uses FirmwareFile equality. It is re-evaluated on each
            // enumeration below, and it drops duplicates. Example: fota {A,B} and critical {B,C}
            // give {B}.
            var intersection = fotaFirmwares.Intersect(criticalFirmwares);
            foreach (var firmware in intersection)
            {
                firmware.IsCritical = true;
                firmware.IsFota = true;
            }

            // The order is the shared files first, then critical-only, then fota-only. For the
            // example above the result is [B, C, A], with B flagged as both kinds.
            var allDownloadedFirmwares = new List<FirmwareFile>();
            allDownloadedFirmwares.AddRange(intersection);
            // Except also collapses duplicates within the source list.
            allDownloadedFirmwares.AddRange(criticalFirmwares.Except(intersection));
            allDownloadedFirmwares.AddRange(fotaFirmwares.Except(intersection));

            return allDownloadedFirmwares;
        }

        private async Task RemoveOldFotaAndCriticalFirmwares()
        {
            // Only the kinds that were just downloaded are cleared, matching the conditions in
            // DownloadFotaAndCriticalFirmwares.
            if (Core.DigitalKeyManager.Authorization.Permissions.EnableCriticalFirmwareUpgradeHarald ||
                Core.DigitalKeyManager.Authorization.Permissions.EnableCriticalFirmwareUpgradeTyra)
            {
                await Core.DigitalKeyManager.Model.RemoveFirmwaresMarkedAsCritical();
            }
            if (Core.Settings.GetCoreSetting<Boolean>(DigitalKeySettingTypes.B3fotaEnabled))
            {
                await Core.DigitalKeyManager.Model.RemoveFirmwaresMarkedAsB3Fota();
            }
        }
    }
}
