/*
 * Reads the Bluetooth device-information characteristics held by a
 * DeviceInformationSessionTransport and turns their raw values into strings, software versions or
 * byte slices. Text characteristics are decoded as UTF-8, and the firmware and software revisions
 * are parsed with SoftwareVersion.Build. The PnP ID characteristic is cut into its fields at fixed
 * offsets. When a characteristic is missing, the getters return an empty string, a default
 * SoftwareVersion or zero-filled bytes instead of failing. Every getter reads the characteristic's
 * current Value from the transport on each access.
 */
using System;

using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Ble {
    internal class DeviceInformationProtocol : AbstractTransportProtocol<DeviceInformationSessionTransport> {
        public DeviceInformationProtocol(DeviceInformationSessionTransport transport) : base (transport) {
        }

        public String ManufacturerName {
            get {
                // This null check and UTF-8 decoding pattern repeats for the model number, serial
                // number and hardware revision below; an empty Value decodes to an empty string as
                // well.
                if (Transport.ManufacturerNameCharacteristic == null) {
                    return String.Empty;
                }

                var rawValue = Transport.ManufacturerNameCharacteristic.Value;
                return System.Text.Encoding.UTF8.GetString(rawValue);
            }
        }

        public String ModelNumber {
            get {
                if (Transport.ModelNumberCharacteristic == null) {
                    return String.Empty;
                }

                var rawValue = Transport.ModelNumberCharacteristic.Value;
                return System.Text.Encoding.UTF8.GetString(rawValue);
            }
        }

        public String SerialNumber {
            get {
                if (Transport.SerialNumberCharacteristic == null) {
                    return String.Empty;
                }

                var rawValue = Transport.SerialNumberCharacteristic.Value;
                return System.Text.Encoding.UTF8.GetString(rawValue);
            }
        }

        public String HardwareRevision {
            get {
                if (Transport.HardwareRevisionCharacteristic == null) {
                    return String.Empty;
                }

                var rawValue = Transport.HardwareRevisionCharacteristic.Value;
                return System.Text.Encoding.UTF8.GetString(rawValue);
            }
        }

        public SharedCore.Model.SoftwareVersion FirmwareRevision {
            get {
                // Without the characteristic, a default-constructed SoftwareVersion is returned;
                // otherwise the UTF-8 text is handed to SoftwareVersion.Build for parsing.
                if (Transport.FirmwareRevisionCharacteristic == null) {
                    return new SharedCore.Model.SoftwareVersion();
                }

                var rawValue = Transport.FirmwareRevisionCharacteristic.Value;
                return SharedCore.Model.SoftwareVersion.Build(System.Text.Encoding.UTF8.GetString(rawValue));
            }
        }

        public SharedCore.Model.SoftwareVersion SoftwareRevision {
            get {
                if (Transport.SoftwareRevisionCharacteristic == null) {
                    return new SharedCore.Model.SoftwareVersion();
                }

                var rawValue = Transport.SoftwareRevisionCharacteristic.Value;
                return SharedCore.Model.SoftwareVersion.Build(System.Text.Encoding.UTF8.GetString(rawValue));
            }
        }

        public Byte[] VendorIdSource {
            get {
                // The four PnP getters use this layout: byte 0 is the vendor ID source, bytes 1-2
                // the vendor ID, bytes 3-4 the product ID and bytes 5-6 the product version, seven
                // bytes in all. A missing characteristic returns the zero-filled buffer unchanged,
                // while a Value too short for the slice makes Array.Copy throw.
                var value = new byte[1];

                if (Transport.PnPIdCharacteristic != null) {
                    var tmp = Transport.PnPIdCharacteristic.Value;
                    Array.Copy(tmp, 0, value, 0, value.Length);
                }

                return value;
            }
        }

        public Byte[] VendorId {
            get {
                // Bytes 1 and 2 are copied in the order they are stored, with no byte-order
                // conversion, so callers must apply the byte order themselves.
                var value = new byte[2];

                if (Transport.PnPIdCharacteristic != null) {
                    var tmp = Transport.PnPIdCharacteristic.Value;
                    Array.Copy(tmp, 1, value, 0, value.Length);
                }

                return value;
            }
        }

        public Byte[] ProductId {
            get {
                var value = new byte[2];

                if (Transport.PnPIdCharacteristic != null) {
                    var tmp = Transport.PnPIdCharacteristic.Value;
                    Array.Copy(tmp, 3, value, 0, value.Length);
                }

                return value;
            }
        }

        public Byte[] ProductVersion {
            get {
                // DeviceInformationCommunicator reads byte 0 of this slice as the protocol version
                // nibbles and byte 1 as the protocol type.
                var value = new byte[2];

                if (Transport.PnPIdCharacteristic != null) {
                    var tmp = Transport.PnPIdCharacteristic.Value;
                    Array.Copy(tmp, 5, value, 0, value.Length);
                }

                return value;
            }
        }

        protected override void ReceivedTransportData(byte[] data) {
            throw new NotImplementedException();
        }
    }
}
