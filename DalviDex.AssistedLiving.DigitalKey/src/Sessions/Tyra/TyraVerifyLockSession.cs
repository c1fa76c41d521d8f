/*
 * Provides a Tyra lock session that needs no authentication and does no lock work: its Execute
 * only logs and reports success. It derives from the unauthenticated base, so all of its other
 * behavior comes from that base.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Settings;
using SharedCore.Analytics;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    internal class TyraVerifyLockSession : AbstractTyraLockSession
    {
        private readonly string DEBUG_TAG;

        internal TyraVerifyLockSession(AbstractTransport transport, string lockId, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager) : base(transport, lockId, settings, analytics, model, bluetoothManager)
        {
            DEBUG_TAG = lockId + " - " + nameof(TyraVerifyLockSession);
            Logger.Debug(DEBUG_TAG, "Created!");
        }

        protected override Task<bool> Execute()
        {
            Logger.Debug(DEBUG_TAG, "Executing!");

            // The result is true without any exchange with the lock.
            return Task.FromResult(true);
        }
    }
}
