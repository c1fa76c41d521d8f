/*
 * Switches a Harald lock into boot mode ahead of an over-the-air firmware upgrade. Execute fetches
 * the lock object and refuses when no target software version was given or when
 * FirmwareHelpers.SupportsFirmwareUpgrade rejects the lock. It then raises RequireButtonPress and
 * sends SetBootMode, but only for the Classic transport; every other transport type ends in
 * FailedSettingBootMode. No login happens before the boot-mode command.
 */
using SharedCore.Helpers;
using DalviDex.Bluetooth.Transport;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Server;
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Model;
using DalviDex.Bluetooth.Interfaces;
using SharedCore.Settings;
using SharedCore.Analytics;
using SharedCore.Server;
using Resources = SharedResources.Resources;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Harald
{
    internal class HaraldBootModeSession : AbstractHaraldLockSession
    {
        /// <summary>
        /// Raised synchronously on the Classic path just before SetBootMode, so every handler runs
        /// before the command is sent.
        /// </summary>
        public event Action RequireButtonPress;

        private readonly string DEBUG_TAG;

        /// <summary>
        /// Transport type given by the caller; Execute handles only Classic.
        /// </summary>
        private readonly LockTransportType Type;
        /// <summary>
        /// Target version checked by SupportsFirmwareUpgrade; a null value makes Execute fail with
        /// FirmwareUpgradeNotSupported.
        /// </summary>
        private readonly SoftwareVersion Version;

        internal HaraldBootModeSession(AbstractTransport transport, string lockId, SoftwareVersion version, LockTransportType type, ISettingsManager settings, IAnalytics analytics, ModelManager model, ServerConnection server, IConnectionStatusManager connectionStatus, IBluetoothManager bluetoothManager) : base(transport, lockId, settings, analytics, model, server, connectionStatus, bluetoothManager)
        {
            DEBUG_TAG = $"{lockId} - HaraldBootModeSession";
            Logger.Debug(DEBUG_TAG, "Created!");

            Type = type;
            Version = version;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dropping all subscribers on dispose means the session no longer references them
                // once it is disposed.
                RequireButtonPress = null;
            }

            base.Dispose(disposing);
        }

        protected override async Task<bool> Execute()
        {
            Logger.Info(DEBUG_TAG, "Check if the lock support OTA?");

            UpdateSessionStatus(Resources.SharedResource.CheckFirmwareUpgradeSupport);

            var lockObject = await GetLockObject();

            // This null check and the helper check below raise the same error code and message, so
            // callers cannot tell the two apart from the exception.
            if(Version == null)
            {
                Logger.Info(DEBUG_TAG, "Opps -- lock does NOT support OTA upgrades!");
                throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareUpgradeNotSupported, "Lock does NOT support OTA firmware upgrades");
            }

            /* Verifying if the lock supports firmware upgrade. This checks if the lock is active and if says that the firmware should be upgraded.*/
            if (!FirmwareHelpers.SupportsFirmwareUpgrade(lockObject, bluetoothManager, Version))
            {
                Logger.Info(DEBUG_TAG, "Opps -- lock does NOT support OTA upgrades!");
                throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareUpgradeNotSupported, "Lock does NOT support OTA firmware upgrades");
            }

            UpdateSessionStatus(Resources.SharedResource.SettingBootMode);


            switch (Type)
            {
                case LockTransportType.Classic:

                    Logger.Info(DEBUG_TAG, "Setting boot mode -> Classic");

                    RequireButtonPress?.Invoke();
                    
                    await Communicator.SetBootMode();
                    
                    break;

                default:
                    throw new DigitalKeyException(DigitalKeyErrorCode.FailedSettingBootMode, $"Unsupported boot-mode transport for Harald protocol (type: {Type.ToString()})");
            }

            return true;
        }
    }
}
