/*
 * Phone dialer request whose number is taken from a client phone number and reduced to
 * phone-number form.
 */
using SharedCore.Helpers;
using SharedCore.Request;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Request
{
    public class StartClientPhoneDialerRequest : StartPhoneDialerRequest
    {
        public ClientPhoneNumber ClientPhoneNumber { get; set; } = new ClientPhoneNumber();

        public override string Phonenumber
        {
            get
            {
                // This property is read-only and derived on every read, so callers assign
                // ClientPhoneNumber rather than Phonenumber.
                return ClientPhoneNumber.Number.ToPhonenumberOnly();
            }
        }
    }
}
