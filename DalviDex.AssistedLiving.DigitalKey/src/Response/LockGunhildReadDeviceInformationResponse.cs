/*
 * Holds the device information values read from a Gunhild lock. Each property starts as an empty
 * string, an empty byte array, a new SoftwareVersion or Unknown, so a field that was never set is
 * not null.
 */
using DalviDex.AssistedLiving.DigitalKey.Model;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds the device information (DIS) read from a Gunhild lock.
    /// </summary>
    public class LockGunhildReadDeviceInformationResponse : AbstractLockSessionResponse
    {
        public string ManufacturerName { get; set; } = string.Empty;
        public SoftwareVersion SoftwareRevision { get; set; } = new SoftwareVersion();
        public string HardwareRevision { get; set; } = string.Empty;
        public SoftwareVersion FirmwareRevision { get; set; } = new SoftwareVersion();
        public string ModelNumber { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        /// <summary>
        /// The four byte-array fields stay empty arrays until a value is assigned.
        /// </summary>
        public byte[] VendorId { get; set; } = new byte[0];
        public byte[] VendorIdSource { get; set; } = new byte[0];
        public byte[] ProductId { get; set; } = new byte[0];
        public byte[] ProductVersion { get; set; } = new byte[0];
        /// <summary>
        /// Stays Unknown until a protocol type is assigned.
        /// </summary>
        public LockProtocolType ProtocolType { get; set; } = LockProtocolType.Unknown;
        public string ProtocolVersion { get; set; } = string.Empty;
    }
}
