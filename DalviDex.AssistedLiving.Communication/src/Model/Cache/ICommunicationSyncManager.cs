/*
 * Exposes a single read-only report handler to users of this sync manager.
 */
using DalviDex.AssistedLiving.Model.Cache;

namespace DalviDex.AssistedLiving.Communication.Model.Cache
{
    public interface ICommunicationSyncManager
    {
        IReportHandler ReportHandler { get; }
    }
}
