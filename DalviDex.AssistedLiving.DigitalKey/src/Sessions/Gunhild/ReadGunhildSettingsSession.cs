/*
 * Reads the lock's settings over an authenticated session and parses them with
 * GunhildLockSettings.FromLockResponse. It then raises OnGunhildSettingsRead with the parsed
 * settings plus the firmware, bootloader and hardware revisions held by the device information
 * communicator. The event args are set once in their constructor and are read-only afterwards.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using SharedCore.Analytics;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild
{
    internal sealed class ReadGunhildSettingsEventArgs : EventArgs
    {
        internal ReadGunhildSettingsEventArgs(GunhildLockSettings settings, SoftwareVersion firmwareVersion, SoftwareVersion bootloaderVersion, string hardwareRevision)
        {
            this.Settings = settings;
            this.FirmwareVersion = firmwareVersion;
            this.BootloaderVersion = bootloaderVersion;
            this.HardwareRevision = hardwareRevision;
        }

        public GunhildLockSettings Settings { get; }
        public SoftwareVersion FirmwareVersion { get; }
        public SoftwareVersion BootloaderVersion { get; }
        public string HardwareRevision { get; }
    }

    internal sealed class ReadGunhildSettingsSession : AbstractAuthenticatedGunhildLockSession
    {
        private readonly string DEBUG_TAG;
        internal event EventHandler<ReadGunhildSettingsEventArgs> OnGunhildSettingsRead;

        public ReadGunhildSettingsSession(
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
            this.DEBUG_TAG = lockId + " - ReadGunhildSettingsSession";
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Subscribers are cleared only after base disposal and only on the disposing path.
            if (disposing)
            {
                this.OnGunhildSettingsRead = null;
            }
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            Logger.Debug(DEBUG_TAG, "Executing authenticated session");

            var response = await this.GunhildCommunicator.GetSettings();
            var gunhildSettings = GunhildLockSettings.FromLockResponse(response);
            var bootloaderVersion = this.DeviceInformationCommunicator.SoftwareRevision;
            // Firmware version is taken from the firmware revision, and the bootloader version
            // from the software revision.
            var firmwareVersion = this.DeviceInformationCommunicator.FirmwareRevision;
            var hardwareRevision = this.DeviceInformationCommunicator.HardwareRevision;
            // Handlers run synchronously, so an exception thrown by a subscriber fails this
            // session.
            this.OnGunhildSettingsRead?.Invoke(this, new ReadGunhildSettingsEventArgs(gunhildSettings, firmwareVersion, bootloaderVersion, hardwareRevision));
        }
    }
}
