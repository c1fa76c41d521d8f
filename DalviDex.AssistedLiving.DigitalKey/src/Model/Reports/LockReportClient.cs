/*
 * Pairs a lock report id with a client id; these pairs are submitted along with the report when it
 * syncs.
 */
using SharedCore.Helpers;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class LockReportClient : BaseObject
    {
        internal string LockReportId { get; set; } = string.Empty;

        internal string ClientId { get; set; } = string.Empty;
    }
}
