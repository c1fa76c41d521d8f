/*
 * A report describing the app on a device: version, app type, operating system name and version,
 * and an update time, with strings defaulting to empty.
 */
using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model.Reports
{
    public class AppVersionReport : Report
    {
        public DateTime UpdatedAt { get; set; }
        public String DeviceId { get; set; } = String.Empty;
        public String Version { get; set; } = String.Empty;
        public AppType AppType { get; set; }
        public String OperatingSystemName { get; set; } = String.Empty;
        public String OperatingSystemVersion { get; set; } = String.Empty;
    }
}
