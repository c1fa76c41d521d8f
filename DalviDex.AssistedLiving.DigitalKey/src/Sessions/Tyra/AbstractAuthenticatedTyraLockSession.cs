/*
 * Base for Tyra lock sessions that must log in and authenticate before doing their work. Execute
 * runs a fixed order. It loads the lock from the model and brings the lock's blacklist up to the
 * model's version. It then runs the pre-authentication hook, logs in, answers the lock's
 * access-item challenge, and reads the lock's properties and information. Next comes the
 * authenticated hook, then logout and the post-authentication hook unless SkipLogout is set.
 * Subclasses supply the three hooks and can use the properties and information read here.
 */
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Helpers;
using DalviDex.Bluetooth.Transport;
using SharedCore.Settings;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using System;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using SharedResources.Resources;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    internal abstract class AbstractAuthenticatedTyraLockSession :
        AbstractTyraLockSession
    {
        private readonly string DEBUG_TAG;

        protected readonly DalviDex.AssistedLiving.Authorization.IAssistedLivingAuthorization resourceAuthorization;

        internal AbstractAuthenticatedTyraLockSession(
            AbstractTransport transport,
            string lockId,
            DalviDex.AssistedLiving.Authorization.IAssistedLivingAuthorization authentication,
            ISettingsManager settings,
            IAnalytics analytics,
            ModelManager model,
            IBluetoothManager bluetoothManager) :
            base(transport, lockId, settings, analytics, model, bluetoothManager)
        {
            DEBUG_TAG = lockId + " - AbstractAuthenticatedTyraLockSession";
            Logger.Debug(DEBUG_TAG, "Created!");
            resourceAuthorization = authentication;
            SkipLogout = false;
        }

        protected bool SkipLogout { get; set; }

        internal LockProperties LockProperties { get; private set; }

        internal Model.LockInformation LockInformation { get; set; }

        protected abstract Task ExecutePreAuthenticatedSession();

        protected override async Task<bool> Execute()
        {
            Logger.Debug(DEBUG_TAG, "Executing!");

            var lockObject = await GetLockObject();

            // Without a lock object there are no access items to log in with, so the session stops
            // with MissingLock.
            if (lockObject == null)
            {
                throw new DigitalKeyException(
                    DigitalKeyErrorCode.MissingLock,
                    "Missing lock object for id : " + RenritoObjectId);
            }

            var lockBlacklistObject = await modelManager.GetLockBlacklistForLock(RenritoObjectId);

            // A missing blacklist in the model is not an error; the blacklist step is simply
            // skipped.
            if (lockBlacklistObject == null)
            {
                Logger.Debug(DEBUG_TAG, "No blacklist defined in local model for lock: " + RenritoObjectId);
            }
            else
            {
                UpdateSessionStatus(SharedResource.UpdatingBlocklist, false);
                var lockBlacklistVersion = await Communicator.GetBlacklistVersion();
                var didUpdateBlacklist = false;
                Logger.Debug(DEBUG_TAG, "Lock's blacklist version: " + lockBlacklistVersion);
                // Only an older lock version triggers an upload, and an equal or newer one is left
                // alone. For example, lock version 3 with model version 5 uploads the content and
                // re-reads the version, which must then be exactly 5.
                if (lockBlacklistVersion < lockBlacklistObject.Version)
                {
                    Logger.Debug(
                        DEBUG_TAG,
                        $"Lock model blacklist version {lockBlacklistObject.Version} cause for an update of lock id: {RenritoObjectId}");
                    await Communicator.UpdateBlacklist(lockBlacklistObject.Content);
                    didUpdateBlacklist = true;
                    lockBlacklistVersion = await Communicator.GetBlacklistVersion();
                    Logger.Debug(DEBUG_TAG, "After update, lock report blacklist version " + lockBlacklistVersion);
                    if (lockBlacklistVersion != lockBlacklistObject.Version)
                    {
                        throw new DigitalKeyException(
                            DigitalKeyErrorCode.InstallBlacklistFailed,
                            $"Updated blacklist version ({lockBlacklistVersion}) does NOT match expected model value ({lockBlacklistObject.Version})");
                    }
                }

                // A report is created whether or not an upload happened. It records the version
                // now on the lock and whether it was changed.
                this.CreateLockReport(new LockBlacklistInstalledVersionLockReport
                {
                    LockId = RenritoObjectId,
                    InstalledVersion = lockBlacklistVersion,
                    DidUpdateLock = didUpdateBlacklist,
                    BlacklistId = lockBlacklistObject.ObjectId
                });
            }

            // This hook runs before login, after the blacklist step.
            await ExecutePreAuthenticatedSession();

            UpdateSessionStatus(SharedResource.Authenticating, false);
            // login
            var myUserId = Convert.ToInt32(resourceAuthorization.CurrentUserId);
            // Both ids are sent to the lock as integers, so a device id setting that is not
            // numeric makes Convert.ToInt32 throw a FormatException.
            var deviceId = Convert.ToInt32(
                settingsManager.GetCoreSetting<string>(SharedSettingTypes.DeviceId));

            var accessItems = await modelManager.GetAllAccessItemForLock(lockObject.ObjectId);
            // The lock is told how many access items this device holds and answers with the index
            // of the one it wants proven. The index is masked in the logs.
            var accessIndex = await Communicator.Login(myUserId, deviceId, accessItems.Count);
            Logger.Debug(
                DEBUG_TAG,
                "Login complete -- challenged by access item index " + accessIndex.ToString().MaskWithStars());
            // authenticate
            var access = accessItems.FirstOrDefault(a => a.AccessItemIndex == accessIndex);
            // The challenged index must match one of the local access items, or authentication
            // cannot go on.
            if (access == null)
            {
                Logger.Debug(DEBUG_TAG, "Missing access item for challenged index: " + accessIndex.ToString().MaskWithStars());
                throw new DalviDex.AssistedLiving.DigitalKey.Exceptions.DigitalKeyException(
                    AssistedLiving.DigitalKey.Exceptions.DigitalKeyErrorCode.MissingAccess);
            }

            await Communicator.Authenticate(access.Content);

            // Load general lock data using the above authenticated session
            var propertiesBytes = await Communicator.GetProperties();
            // Properties are read before information because the information parser takes the
            // parsed properties as input.
            LockProperties = new LockProperties(propertiesBytes, lockObject);

            var informationBytes = await Communicator.GetInformation();
            LockInformation = new Model.LockInformation(informationBytes, LockProperties, lockObject);

            // Subscribers learn the properties before the authenticated hook runs.
            OnExtractedLockProperties(LockProperties);

            Logger.Debug(DEBUG_TAG, "Extracted Lock properties: " + LockProperties);
            await ExecuteAuthenticatedSession();

            // When SkipLogout is set, no logout command is sent and the post-authentication hook
            // does not run.
            if (!SkipLogout)
            {
                await Communicator.Logout();
                await ExecutePostAuthenticatedSession();
            }

            return true;
        }

        protected abstract Task ExecuteAuthenticatedSession();

        protected abstract Task ExecutePostAuthenticatedSession();
    }
}
