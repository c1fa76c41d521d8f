/*
 * Writes a GunhildLockSettings object to the lock over an authenticated session. Each key/value
 * pair from GetSettings is sent as its own SetSettings command, with the key cast to ushort.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using SharedCore.Analytics;
using DalviDex.AssistedLiving.DigitalKey.Authorization;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild
{
    internal sealed class WriteGunhildSettingsSession : AbstractAuthenticatedGunhildLockSession
    {
        private readonly string DEBUG_TAG;
        private readonly GunhildLockSettings gunhildLockSettings;

        public WriteGunhildSettingsSession(
            GunhildLockSettings gunhildLockSettings,
            BleCentralSessionTransport transport,
            DfuSessionTransport dfuTransport,
            DeviceInformationSessionTransport deviceInformationTransport,
            string lockId,
            IDigitalKeyAuthorization authorization,
            ISettingsManager settings,
            IAnalytics analytics,
            ModelManager model,
            DalviDex.Bluetooth.Interfaces.IBluetoothManager bluetoothManager)
            : base(transport, dfuTransport, deviceInformationTransport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            this.DEBUG_TAG = lockId + " - WriteGunhildSettingsSession";
            this.gunhildLockSettings = gunhildLockSettings;
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            Logger.Debug(DEBUG_TAG, "Executing authenticated session");

            var settings = this.gunhildLockSettings.GetSettings();

            // Writes are awaited one at a time. If one fails, the loop stops: earlier settings
            // stay written on the lock and later ones are never sent.
            foreach (var setting in settings)
            {
                await this.GunhildCommunicator.SetSettings((ushort)setting.Key, setting.Value);
            }
        }
    }
}
