/*
 * Reads a lock's device information and publishes it as an event. Execute runs the base session.
 * Only when that returns true does it copy each value from DeviceInformationCommunicator into a
 * GunhildDeviceInformationEventArgs and raise DeviceInformationFound. The session always returns
 * true and reports itself as not cancellable.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using SharedCore.Analytics;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild
{
    /// <summary>
    /// Every property starts with a non-null default: an empty string, an empty array, a new
    /// SoftwareVersion or LockProtocolType.Unknown. Internal setters keep assignment inside this
    /// assembly.
    /// </summary>
    internal class GunhildDeviceInformationEventArgs : EventArgs
    {
        public string ManufacturerName { get; internal set; } = string.Empty;
        public SoftwareVersion SoftwareRevision { get; internal set; } = new SoftwareVersion();
        public string HardwareRevision { get; internal set; } = string.Empty;
        public SoftwareVersion FirmwareRevision { get; internal set; } = new SoftwareVersion();
        public string ModelNumber { get; internal set; } = string.Empty;
        public string SerialNumber { get; internal set; } = string.Empty;
        public byte[] VendorId { get; internal set; } = new byte[0];
        public byte[] VendorIdSource { get; internal set; } = new byte[0];
        public byte[] ProductId { get; internal set; } = new byte[0];
        public byte[] ProductVersion { get; internal set; } = new byte[0];

        public LockProtocolType ProtocolType { get; internal set; } = LockProtocolType.Unknown;
        public string ProtocolVersion { get; internal set; } = string.Empty;
    }

    internal sealed class GunhildReadDeviceInformationSession : AbstractGunhildLockSession
    {
        private readonly string DEBUG_TAG;
        internal event EventHandler<GunhildDeviceInformationEventArgs> DeviceInformationFound;

        internal GunhildReadDeviceInformationSession(
            BleCentralSessionTransport transport,
            DfuSessionTransport dfuTransport,
            DeviceInformationSessionTransport deviceInformationTransport,
            string lockId,
            ISettingsManager settings,
            IAnalytics analytics,
            ModelManager model,
            DalviDex.Bluetooth.Interfaces.IBluetoothManager bluetoothManager)
        : base(transport, dfuTransport, deviceInformationTransport, lockId, settings, analytics, model, bluetoothManager)
        {
            this.DEBUG_TAG = lockId + " - GunhildReadDeviceInformationSession";
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Always false, so a request to cancel this session is refused.
        /// </summary>
        public override bool IsCancellable()
        {
            return false;
        }

        /// <summary>
        /// Handlers run synchronously inside Execute, so an exception thrown by a subscriber
        /// propagates out of the session.
        /// </summary>
        protected override async Task<bool> Execute()
        {
            var result = await base.Execute();
            if (result)
            {
                var args = new GunhildDeviceInformationEventArgs
                {
                    ManufacturerName = this.DeviceInformationCommunicator.ManufacturerName,
                    ModelNumber = this.DeviceInformationCommunicator.ModelNumber,
                    SerialNumber = this.DeviceInformationCommunicator.SerialNumber,
                    SoftwareRevision = this.DeviceInformationCommunicator.SoftwareRevision,
                    HardwareRevision = this.DeviceInformationCommunicator.HardwareRevision,
                    FirmwareRevision = this.DeviceInformationCommunicator.FirmwareRevision,
                    VendorId = this.DeviceInformationCommunicator.VendorId,
                    VendorIdSource = this.DeviceInformationCommunicator.VendorIdSource,
                    ProductId = this.DeviceInformationCommunicator.ProductId,
                    ProductVersion = this.DeviceInformationCommunicator.ProductVersion,
                    ProtocolType = this.DeviceInformationCommunicator.ProtocolType,
                    ProtocolVersion = this.DeviceInformationCommunicator.ProtocolVersion,
                };
                this.DeviceInformationFound?.Invoke(this, args);
            }

            // Returns true even when the base returned false and no event was raised, so callers
            // cannot tell from the result whether information was found.
            return true;
        }
    }
}
