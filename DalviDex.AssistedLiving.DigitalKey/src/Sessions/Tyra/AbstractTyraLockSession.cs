/*
 * Base for Tyra lock sessions. It wraps the given transport in a new TyraLockCommunicator, hands
 * that to the base session, and exposes it again through the typed Communicator property.
 */
using SharedCore.Analytics;
using DalviDex.Bluetooth.Transport;
using SharedCore.Settings;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    internal abstract class AbstractTyraLockSession :
        AbstractLockCommunicatorSession
    {
        private readonly string DEBUG_TAG;

        internal AbstractTyraLockSession(
            AbstractTransport transport,
            string lockId,
            ISettingsManager settings,
            IAnalytics analytics,
            ModelManager model,
            IBluetoothManager bluetoothManager) :
            base(
                lockId,
                settings,
                analytics,
                model,
                bluetoothManager,
                new TyraLockCommunicator(transport))
        {
            DEBUG_TAG = lockId + " - AbstractTyraLockSession";
            Logger.Debug(DEBUG_TAG, "Created!");
        }

        /// <summary>
        /// Returns the communicator created in the constructor as its Tyra type.
        /// </summary>
        internal TyraLockCommunicator Communicator => GetCommunicator<TyraLockCommunicator>();
    }
}
