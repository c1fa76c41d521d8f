/*
 * Exposes the values that DeviceInformationProtocol reads from the device-information
 * characteristics as internal properties. It also derives the lock protocol type and version from
 * the two product-version bytes. Each property goes back to the protocol on every access and
 * caches nothing.
 */
using System;

using SharedCore.Device;
using SharedCore.Helpers;
using SharedCore.Model;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Ble;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators {
    internal class DeviceInformationCommunicator : AbstractCommunicator<DeviceInformationProtocol> {
        public DeviceInformationCommunicator(DeviceInformationSessionTransport transport) : base(new DeviceInformationProtocol(transport)) {
        }

        internal String ManufacturerName => Protocol.ManufacturerName;

        internal String ModelNumber => Protocol.ModelNumber;

        internal String SerialNumber => Protocol.SerialNumber;

        internal String HardwareRevision => Protocol.HardwareRevision;

        internal SoftwareVersion FirmwareRevision => Protocol.FirmwareRevision;

        internal SoftwareVersion SoftwareRevision => Protocol.SoftwareRevision;

        internal Byte[] VendorIdSource => Protocol.VendorIdSource;

        internal Byte[] VendorId => Protocol.VendorId;

        internal Byte[] ProductId => Protocol.ProductId;

        internal Byte[] ProductVersion => Protocol.ProductVersion;

        /// <summary>
        /// Byte 1 of ProductVersion is turned into its decimal text and parsed as a
        /// LockProtocolType; byte 3 becomes "3". LockProtocolType.Unknown is passed as the fallback
        /// value.
        /// </summary>
        internal LockProtocolType ProtocolType => EnumUtils.ParseEnum(ProductVersion[1].ToString(), LockProtocolType.Unknown);

        internal String ProtocolVersion {
            get {
                // Byte 0 holds the major number in the high nibble and the minor number in the low
                // nibble: 0x12 gives "1.2", and 0x0A gives "0.10".
                var v = ProductVersion[0];
                var major = (v & 0xF0) >> 4;
                var minor = v & 0x0F;

                return $"{major}.{minor}";
            }
        }
    }
}
