/*
 * One phone number of a client with a secrecy flag and a type. Only this assembly can set its
 * ClientId link.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    public class ClientPhoneNumber : BaseObject
    {
        public bool IsSecret { get; set; }
        public ClientPhoneNumberType PhoneNumberType { get; set; }
        public string Number { get; set; } = string.Empty;

        #region Relations
        internal string ClientId { get; set; } = string.Empty;
        #endregion
    }
}
