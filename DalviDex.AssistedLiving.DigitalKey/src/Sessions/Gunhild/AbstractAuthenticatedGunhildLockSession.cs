using System;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Logging;
using SharedCore.Settings;
using SharedResources.Resources;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Authorization;
using System.Threading;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using SharedCore.Helpers;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild
{
    /// <summary>
    /// Abstract class to be worked from for a Gunhild lock group session.
    /// </summary>
    abstract class AbstractAuthenticatedGunhildLockSession : AbstractGunhildLockSession
    {

        private readonly string DEBUG_TAG;

        /// <summary>
        /// Instance of the resource authorization.
        /// </summary>
        protected readonly IDigitalKeyAuthorization resourceAuthorization;

        /// <summary>
        /// Skip the logout sequence after the authenticated session.
        /// </summary>
        protected bool SkipLogout { get; set; }

        /// <summary>
        /// Event triggered when the session is complete, containing the information related to the lock.
        /// </summary>
        internal EventHandler<LockInformationEventArgs> OnLockInformationExtracted;

        /// <summary>
        /// Storage object to keep information extracted during the session.
        /// </summary>
        protected readonly LockInformationEventArgs extractedLockInformation = new LockInformationEventArgs();

        /// <summary>
        /// The constructor can be used to initialize sessions that only needs to ensure an authenticated connection.
        /// </summary>
        /// <param name="transport"> ble transport to the lock. </param>
        /// <param name="dfuTransport">The DFU transport used to communicate with the lock.</param>
        /// <param name="deviceInformationTransport"> device information transport to the lock. </param>
        /// <param name="lockId"> lock object identifier to do the session on. </param>
        /// <param name="authentication"> Digital Key authentication to be use during the session. </param>
        /// <param name="settings"> Setting manager within the app. </param>
        /// <param name="analytics"> Analytics workmanager within the app. </param>
        /// <param name="model"> Digital Key model manager instance. </param>
        /// <param name="bluetoothManager"> Bluetooth manager required for interaction with BluetoothLE. </param>
        protected AbstractAuthenticatedGunhildLockSession(
            BleCentralSessionTransport transport,
            DfuSessionTransport dfuTransport,
            DeviceInformationSessionTransport deviceInformationTransport,
            string lockId,
            IDigitalKeyAuthorization authentication,
            ISettingsManager settings,
            IAnalytics analytics,
            ModelManager model,
            IBluetoothManager bluetoothManager)
            : base(transport, dfuTransport, deviceInformationTransport, lockId, settings, analytics, model, bluetoothManager)
        {
            resourceAuthorization = authentication;
            DEBUG_TAG = lockId + " - AbstractAuthenticatedGunhildLockSession";
            SkipLogout = false;
        }

        /// <summary>
        /// Called after authentication with the remote lock.
        /// </summary>
        protected abstract Task ExecuteAuthenticatedSession();

        /// <summary>
        /// Authenticates against the lock and runs the authenticated session.
        /// </summary>
        protected override async Task<bool> Execute()
        {
            Logger.Debug(DEBUG_TAG, "Executing!");

            // The lock record must exist locally before anything is sent; without it there are no
            // access items to answer the challenge with, so the session fails with MissingLock.
            Model.Lock lockObject = await GetLockObject();
            if (lockObject == null)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.MissingLock, "Missing lock object for id : " + RenritoObjectId);
            }

            // Version checks run before login, so mismatched firmware, bootloader or hardware is
            // reported and stored even if authentication later fails.
            await ExecutePreAuthenticatedSession();

            // Gather information required for authorization challenge
            UpdateSessionStatus(SharedResource.Authenticating);
            // Both ids go to the lock as integers; a non-numeric user id or device id setting
            // throws here, before any login traffic.
            int userId = Convert.ToInt32(resourceAuthorization.CurrentUserId);
            int phoneId = Convert.ToInt32(settingsManager.GetCoreSetting<string>(SharedSettingTypes.DeviceId));
            AccessItemCollection availableAccessItems = await modelManager.GetAllAccessItemForLock(lockObject.ObjectId);
            // The lock picks which of the available access items it wants; only the count is sent,
            // so the local collection must cover every index the lock may choose.
            int accessItemIndex = await GunhildCommunicator.Login(userId, phoneId, availableAccessItems.Count);
            Logger.Debug(DEBUG_TAG, "Login complete -- challenged by access item index " + accessItemIndex.ToString().MaskWithStars());

            // Get the challenged access item
            AccessItem challengedAccessItem =
                availableAccessItems.FirstOrDefault(a => a.AccessItemIndex == accessItemIndex);
            // An index with no matching local access item means this phone lacks the credential
            // the lock asked for; the session stops instead of authenticating with a wrong item.
            if (challengedAccessItem == null)
            {
                Logger.Debug(DEBUG_TAG, "Missing access item for challenged index: " + accessItemIndex.ToString().MaskWithStars());
                throw new DigitalKeyException(DigitalKeyErrorCode.MissingAccess);
            }
            await GunhildCommunicator.Authenticate(challengedAccessItem.Content);
            await ExecuteAuthenticatedSession();

            // Release connection to the lock
            if (!SkipLogout)
            {
                await GunhildCommunicator.Logout();
            }

            // Runs only if everything above succeeded, so OnLockInformationExtracted is never
            // raised for a failed session.
            await ExecutePostAuthenticatedSession();

            return true;
        }

        /// <summary>
        /// Run pre-session code.
        /// </summary>
        protected virtual async Task ExecutePreAuthenticatedSession()
        {
            Logger.Info(
                DEBUG_TAG,
                $"Connected to {DeviceInformationCommunicator.SerialNumber} Model: {DeviceInformationCommunicator.ModelNumber} HW: {DeviceInformationCommunicator.HardwareRevision} running firmware: {DeviceInformationCommunicator.FirmwareRevision}");

            bool lockUpdated = false;

            Model.Lock lockObject = await GetLockObject();

            // Firmware version, must check before login
            extractedLockInformation.FirmwareVersion = DeviceInformationCommunicator.FirmwareRevision;
            var versionFirmware = DeviceInformationCommunicator.FirmwareRevision;
            // Only a difference creates a report and a store; repeated sessions on an unchanged
            // lock write nothing.
            if (!versionFirmware.Equals(lockObject.SoftwareVersion))
            {
                Logger.Info(
                    DEBUG_TAG,
                    $"Firmware version diff detected (database claim: {lockObject.SoftwareVersion}, lock claim: {versionFirmware}). Update lockObject and creating Report for Backend.");
                this.CreateLockReport(new SoftwareVersionLockReport()
                {
                    SoftwareVersionMajor = versionFirmware.Major,
                    SoftwareVersionMinor = versionFirmware.Minor,
                    SoftwareVersionRevision = versionFirmware.Revision
                });

                // Fields are copied into the existing version object rather than replacing it, so
                // the lock record keeps its own instance.
                lockObject.SoftwareVersion.Major = versionFirmware.Major;
                lockObject.SoftwareVersion.Minor = versionFirmware.Minor;
                lockObject.SoftwareVersion.Revision = versionFirmware.Revision;
                lockUpdated = true;
            }

            // Bootloader version, must check before login
            var versionBootloader = DeviceInformationCommunicator.SoftwareRevision;
            // A null bootloader revision from the lock is treated as no difference, so nothing is
            // reported or overwritten in that case.
            if (versionBootloader?.Equals(lockObject.BootloaderVersion) == false)
            {
                Logger.Info(
                    DEBUG_TAG,
                    $"Bootloader version diff detected (database claim: {lockObject.BootloaderVersion}, lock claim: {versionBootloader}). Update lockObject and creating Report for Backend.");
                this.CreateLockReport(new BootloaderVersionLockReport()
                {
                    Major = versionBootloader.Major,
                    Minor = versionBootloader.Minor,
                    Revision = versionBootloader.Revision
                });

                lockObject.BootloaderVersion.Major = versionBootloader.Major;
                lockObject.BootloaderVersion.Minor = versionBootloader.Minor;
                lockObject.BootloaderVersion.Revision = versionBootloader.Revision;
                lockUpdated = true;
            }

            // Hardware version, must check before login
            string versionHardware = DeviceInformationCommunicator.HardwareRevision;
            if (!versionHardware.Equals(lockObject.HardwareVersion))
            {
                Logger.Info(
                    DEBUG_TAG,
                    $"Hardware version diff detected (database claim: {lockObject.HardwareVersion}, lock claim: {versionHardware}). Update lockObject and creating Report for Backend.");
                this.CreateLockReport(new HardwareVersionLockReport()
                {
                    HardwareVersion = versionHardware
                });
                lockObject.HardwareVersion = versionHardware;
                lockUpdated = true;
            }

            // One store covers all three checks, so a lock with several differences is written
            // once.
            if (lockUpdated)
            {
                await modelManager.StoreLock(lockObject);
            }
        }

        /// <summary>
        /// Run post-session code.
        /// </summary>
        protected virtual Task ExecutePostAuthenticatedSession()
        {
            // Raised with whatever the pre-session step collected; with no subscribers nothing
            // happens.
            OnLockInformationExtracted?.Invoke(this, extractedLockInformation);

            return Task.CompletedTask;
        }

    }
}
