/*
 * Report payload for an NFC departure, with NFC, organization, resource, mobile phone and client
 * ids as public properties that default to empty strings.
 */
using DalviDex.AssistedLiving.Model.Reports;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports
{
    public class WentNfcReport : Report
    {
        public string NFCId { get; set; } = string.Empty;

        public string OrganizationId { get; set; } = string.Empty;

        public string ResourceId { get; set; } = string.Empty;

        public string MobilePhoneId { get; set; } = string.Empty;

        public string ClientId { get; set; } = string.Empty;
    }
}
