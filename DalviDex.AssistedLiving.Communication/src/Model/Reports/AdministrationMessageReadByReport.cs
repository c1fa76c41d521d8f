/*
 * Report tied to a message id and a resource id. It is stored and uploaded as the read-by report.
 */
using DalviDex.AssistedLiving.Model.Reports;

namespace DalviDex.AssistedLiving.Communication.Model.Reports
{
    public class AdministrationMessageReadByReport : Report
    {
        public string MessageId { get; set; } = string.Empty;

        public string ResourceId { get; set; } = string.Empty;
    }
}
