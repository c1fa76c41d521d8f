/*
 * Verifies a Harald lock session using only what the base session does around Execute, since this
 * class adds no lock communication of its own. Its Execute logs once and reports success at once,
 * so the result depends entirely on the base class handling of the session.
 */
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Logging;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Transport;
using SharedCore.Server;
using DalviDex.AssistedLiving.DigitalKey.Server;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Harald
{
    internal class HaraldVerifyLockSession : AbstractHaraldLockSession
    {
        private readonly string DEBUG_TAG;

        internal HaraldVerifyLockSession(
            AbstractTransport transport,
            string lockId,
            ISettingsManager settings,
            IAnalytics analytics,
            ModelManager model,
            ServerConnection server,
            IConnectionStatusManager connectionStatus,
            IBluetoothManager bluetoothManager)
            : base(transport, lockId, settings, analytics, model, server, connectionStatus, bluetoothManager)
        {
            DEBUG_TAG = lockId + " - HaraldVerifyLockSession";
            Logger.Debug(DEBUG_TAG, "Created!");
        }

        /// <inheritdoc />
        protected override Task<bool> Execute()
        {
            Logger.Debug(DEBUG_TAG, "Executing!");
            // Returns an already completed task holding true, so nothing is awaited and no lock
            // command is sent here.
            return Task.FromResult(true);
        }
    }
}
