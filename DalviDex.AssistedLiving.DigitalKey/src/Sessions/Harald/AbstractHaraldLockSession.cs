/*
 * Binds a lock session to one HaraldLockCommunicator, built on the given transport and passed to
 * the base session as its only communicator. The Communicator property retrieves that instance by
 * type. The server connection and connection status manager are kept for subclasses that contact
 * the backend.
 */
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Harald;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Server;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;
using SharedCore.Logging;
using SharedCore.Settings;
using SharedCore.Analytics;
using SharedCore.Server;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Harald
{
    internal abstract class AbstractHaraldLockSession : AbstractLockCommunicatorSession
    {
        protected readonly IConnectionStatusManager connectionStatusManager;
        protected readonly ServerConnection serverConnection;

        private readonly string DEBUG_TAG = "AbstractHaraldLockSession";

        internal AbstractHaraldLockSession(AbstractTransport transport, string lockId, ISettingsManager settings, IAnalytics analytics, ModelManager model, ServerConnection server, IConnectionStatusManager connectionStatus, IBluetoothManager bluetoothManager) : base(lockId, settings, analytics, model, bluetoothManager, new ICommunicator<IProtocol>[] { new HaraldLockCommunicator(transport, settings) })
        {
            Logger.Debug(DEBUG_TAG, "Created!");

            this.connectionStatusManager = connectionStatus;
            this.serverConnection = server;
        }
        /// <summary>
        /// Looks up the communicator by type on each access instead of storing it; it resolves to
        /// the single instance created in the constructor.
        /// </summary>
        internal HaraldLockCommunicator Communicator { get => GetCommunicator<HaraldLockCommunicator>(); }
    }
}
