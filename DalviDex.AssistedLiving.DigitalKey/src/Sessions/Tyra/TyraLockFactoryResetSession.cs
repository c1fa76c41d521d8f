/*
 * Runs a factory reset of a Tyra lock as an authenticated session. The pre- and post-authenticated
 * steps do nothing. The authenticated step shows the factory-reset progress text and then awaits
 * the communicator's reset command, and the constructor sets the base class's SkipLogout flag.
 */
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;
using SharedResources.Resources;
using SharedCore.Settings;
using SharedCore.Analytics;
using System.Threading.Tasks;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    internal class TyraLockFactoryResetSession : AbstractAuthenticatedTyraLockSession
    {
        private readonly string DEBUG_TAG;

        internal TyraLockFactoryResetSession(AbstractTransport transport, string lockId, IAssistedLivingAuthorization authorization, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager) : base(transport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            DEBUG_TAG = lockId + " - " + nameof(TyraLockFactoryResetSession);
            Logger.Debug(DEBUG_TAG, "Created!");

            // Set in the constructor, so the flag is in place before any session step runs.
            SkipLogout = true;
        }

        protected override Task ExecutePreAuthenticatedSession()
        {
            return Task.CompletedTask;
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            // The status is updated before the awaited command, so it is visible for the whole
            // reset.
            UpdateSessionStatus(SharedResource.TextFactoryResetInProgress, false);
            await Communicator.FactoryReset();
        }

        protected override Task ExecutePostAuthenticatedSession()
        {
            return Task.CompletedTask;
        }
    }
}
