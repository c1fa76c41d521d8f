/*
 * Runs a reference drive on a Tyra lock as an authenticated session. Only the authenticated step
 * acts: it shows the reference-drive progress text and then awaits the communicator's reference
 * drive. The constructor sets SkipLogout and otherwise passes its arguments to the base.
 */
using System.Collections.Generic;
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
    internal class TyraLockReferenceDriveSession : AbstractAuthenticatedTyraLockSession
    {
        private readonly string DEBUG_TAG;

        internal TyraLockReferenceDriveSession(AbstractTransport transport, List<string> clientIds, string lockId, IAssistedLivingAuthorization authorization, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager) : base(transport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            DEBUG_TAG = lockId + " - " + nameof(TyraLockReferenceDriveSession);
            Logger.Debug(DEBUG_TAG, "Created!");

            // Same flag as in the factory-reset session; it is set before any session step runs.
            SkipLogout = true;
        }

        protected override Task ExecutePreAuthenticatedSession()
        {
            return Task.CompletedTask;
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            // The text is posted first, so it stays visible while the drive is awaited.
            UpdateSessionStatus(SharedResource.TextReferenceDriveProgress, false);
            await Communicator.ReferenceDrive();
        }

        protected override Task ExecutePostAuthenticatedSession()
        {
            return Task.CompletedTask;
        }
    }
}
