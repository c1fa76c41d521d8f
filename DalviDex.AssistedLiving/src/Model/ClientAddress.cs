/*
 * Holds one address of a client with a secrecy flag, an address type and access details. ClientId
 * links it to its client and is internal, so only this assembly can set it.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    public class ClientAddress : BaseObject
    {
        public bool IsSecret { get; set; }
        public ClientAddressType AddressType { get; set; }
        public string MainAddress { get; set; } = string.Empty;
        public string CareOf { get; set; } = string.Empty;
        public string ZipCode { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string DoorCode { get; set; } = string.Empty;

        #region Relations
        internal string ClientId { get; set; } = string.Empty;
        #endregion
    }
}
