/*
 * Base for every lock report, adding lock, organization, resource, mobile phone and location ids
 * to a report; each id starts empty.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class LockReport : Report
    {
        internal string LockId { get; set; } = string.Empty;

        internal string OrganizationId { get; set; } = string.Empty;

        internal string ResourceId { get; set; } = string.Empty;

        internal string MobilePhoneId { get; set; } = string.Empty;

        internal string LocationId { get; set; } = string.Empty;
    }
}
