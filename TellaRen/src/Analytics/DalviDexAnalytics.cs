/*
 * Supplies the shared analytics base class with an app version fixed at construction.
 */
using System;
using SharedCore.Analytics;

namespace TellaRen.Analytics
{
    public class DalviDexAnalytics : AbstractAppCenterAnalytics
    {
        public override String AppVersion { get; }

        public DalviDexAnalytics(String appVersion)
        {
            this.AppVersion = appVersion;
        }
    }
}
