/*
 * Report payload for an NFC arrival, holding NFC, organization, resource, mobile phone and client
 * ids. These are internal properties that default to empty strings.
 */
using DalviDex.AssistedLiving.Model.Reports;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports
{
    class ArrivedNfcReport : Report
    {
        internal string NFCId { get; set; } = string.Empty;

        internal string OrganizationId { get; set; } = string.Empty;

        internal string ResourceId { get; set; } = string.Empty;

        internal string MobilePhoneId { get; set; } = string.Empty;

        internal string ClientId { get; set; } = string.Empty;
    }
}
