using System;
namespace DalviDex.AssistedLiving.Model.Reports
{
    /// <summary>
    /// Submitted everytime a page with client information have been viewed
    /// </summary>
    internal class ClientInformaionViewedReport : Report
    {
        /// <summary>
        /// Setters are internal, so these reports can only be filled in inside this assembly.
        /// </summary>
        public String ResourceId { get; internal set; } = String.Empty;
        public String ClientId { get; internal set; } = String.Empty;
        public String PagePath { get; internal set; } = String.Empty;
        public String DeviceId { get; internal set; } = String.Empty;
        public String OrganizationId { get; internal set; } = String.Empty;
    }
}
