/*
 * Holds one client's identity, address, contact and reference fields as plain settable properties.
 * Every string defaults to an empty string rather than null, so reading a field that was never set
 * yields "".
 */
namespace TellaRen.Response.DataObjects
{
    public class ExtendedClientInformationDTO
    {
        public int Id { get; set; }

        public string Firstname { get; set; } = string.Empty;

        public string Lastname { get; set; } = string.Empty;

        public string StreetAddress { get; set; } = string.Empty;

        public string ZipCode { get; set; } = string.Empty;

        public string City { get; set; } = string.Empty;

        public string SocialSecuritNumber { get; set; } = string.Empty;

        public string Phonenumber { get; set; } = string.Empty;

        public string Comment { get; set; } = string.Empty;

        public string ExternalID { get; set; } = string.Empty;

    }
}
