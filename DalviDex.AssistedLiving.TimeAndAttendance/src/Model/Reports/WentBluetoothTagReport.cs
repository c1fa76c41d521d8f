/*
 * Report payload for a Bluetooth tag departure, with tag, organization, resource, mobile phone and
 * client ids as public properties that default to empty strings.
 */
using DalviDex.AssistedLiving.Model.Reports;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports
{
    class WentBluetoothTagReport : Report
    {
        public string BluetoothTagId { get; set; } = string.Empty;

        public string OrganizationId { get; set; } = string.Empty;

        public string ResourceId { get; set; } = string.Empty;

        public string MobilePhoneId { get; set; } = string.Empty;

        public string ClientId { get; set; } = string.Empty;
    }
}
