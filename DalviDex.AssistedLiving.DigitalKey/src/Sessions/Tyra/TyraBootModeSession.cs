/*
 * Checks whether a Tyra lock can take a firmware upgrade and, if it can, puts the lock into the
 * boot mode that matches the transport type. The base class runs the session phases, and only the
 * authenticated phase does any work here. That phase reads the lock properties, extracts the
 * version and loads the stored lock object, then asks FirmwareHelpers whether upgrades are
 * supported. Only after that does it send the boot-mode command. Logout is skipped from the start,
 * and cleanup is always forced to brute-force mode.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Settings;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    class TyraBootModeSession : AbstractAuthenticatedTyraLockSession
    {
        #region Properties

        /// <summary>
        /// Prefixed with the lock id so log lines from sessions for different locks can be told
        /// apart.
        /// </summary>
        private readonly string DEBUG_TAG;

        private readonly LockTransportType Type;

        private readonly List<string> ClientId;

        #endregion Properties

        #region Constructor

        internal TyraBootModeSession(AbstractTransport transport, List<string> clientId, string lockId, LockTransportType type, IAssistedLivingAuthorization authorization, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager)
            : base(transport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            DEBUG_TAG = lockId + " - " + nameof(TyraBootModeSession);

            Logger.Debug(DEBUG_TAG, "Created!");

            Type     = type;
            ClientId = clientId;
            // Set in the constructor, so the logout step is skipped on every run of this session
            // and not only after a failure.
            SkipLogout = true;
        }

        #endregion Constructor

        #region AbstractSession implementation

        protected override Task ExecutePreAuthenticatedSession() => Task.CompletedTask;

        protected override async Task ExecuteAuthenticatedSession()
        {
            Logger.Info(DEBUG_TAG, "Check if the lock support OTA?");
            UpdateSessionStatus(SharedResource.CheckFirmwareUpgradeSupport);
            var properties = await Communicator.GetProperties();
            var lockVersionObject = TyraBlobHelpers.ExtractLockVersionFromPropertiesData(properties);
            Logger.Info(DEBUG_TAG, $"SW ver :{lockVersionObject}");
            var lockObject = await GetLockObject();
            // An unsupported lock throws here, before any boot-mode command is sent, so the lock
            // state is left unchanged.
            if (!FirmwareHelpers.SupportsFirmwareUpgrade(lockObject, bluetoothManager, lockVersionObject))
            {
                Logger.Warn(DEBUG_TAG, "Opps -- lock does NOT support OTA upgrades!");

                throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareUpgradeNotSupported, "Lock does NOT support OTA firmware upgrades");
            }

            UpdateSessionStatus(SharedResource.SettingBootMode);
            // Classic maps to the Classic boot mode and BLE to LE; any other transport type throws
            // FailedSettingBootMode.
            switch (Type)
            {
                case LockTransportType.Classic:
                    Logger.Info(DEBUG_TAG, "Setting boot mode -> Classic");
                    await Communicator.SetBootMode(TyraBootmode.Classic);
                    break;
                case LockTransportType.BLE:
                    Logger.Info(DEBUG_TAG, "Setting boot mode -> LE");
                    await Communicator.SetBootMode(TyraBootmode.LE);
                    break;
                default:
                    throw new DigitalKeyException(DigitalKeyErrorCode.FailedSettingBootMode, $"Unsupported boot-mode transport for Tyra protocol (type: {Type})");
            }
        }

        protected override Task ExecutePostAuthenticatedSession() => Task.CompletedTask;

        /// <summary>
        /// Ignores the behaviour the caller passes and always forwards BruteForce to the base
        /// cleanup.
        /// </summary>
        protected override Task<bool> Cleanup(SessionCleanupBehaviour behaviour = SessionCleanupBehaviour.Gracefully) => base.Cleanup(SessionCleanupBehaviour.BruteForce);

        #endregion AbstractSession implementation
    }
}
