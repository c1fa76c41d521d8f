/*
 * Base for lock sessions that talk through an AugustLockCommunicator. Each instance builds its own
 * communicator and hands it to AbstractLockCommunicatorSession together with the lock id,
 * settings, analytics, model and Bluetooth manager. Subclasses then reach that communicator
 * through the typed Communicator property.
 */
using SharedCore.Analytics;
using SharedCore.Logging;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal abstract class AbstractAugustLockSession : AbstractLockCommunicatorSession
    {
        private readonly string DEBUG_TAG = nameof(AbstractAugustLockSession);

        /// <summary>
        /// A new AugustLockCommunicator is created for every session instance, so two sessions
        /// never share one communicator object.
        /// </summary>
        internal AbstractAugustLockSession(string lockId, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager) : base(lockId, settings, analytics, model, bluetoothManager, new AugustLockCommunicator())
        {
            Logger.Debug(DEBUG_TAG, "Created!");
        }

        // ****************************************************
        // Communicator
        // ****************************************************

        internal AugustLockCommunicator Communicator => GetCommunicator<AugustLockCommunicator>();
    }
}
