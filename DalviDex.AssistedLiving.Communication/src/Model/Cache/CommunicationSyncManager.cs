/*
 * Wires communication caching into the assisted-living sync manager. It builds the ReportHandler
 * that stores and uploads read-by reports. It also hooks the full cache clear so that the
 * communication tables and their refresh timestamps are wiped along with the shared cache.
 */
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server;
using DalviDex.AssistedLiving.Communication.Server;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Cache;

namespace DalviDex.AssistedLiving.Communication.Model.Cache
{
    class CommunicationSyncManager : ICommunicationSyncManager
    {
        private readonly CommunicationModelManager modelManager;

        internal CommunicationSyncManager(IAssistedLivingSyncManager assistedLivingSyncManager, CommunicationModelManager modelManager, CommunicationServerConnector serverConnector, IConnectionStatusManager connectionStatus)
        {
            this.modelManager = modelManager;
            ReportHandler = new ReportHandler(modelManager, serverConnector, connectionStatus);

            assistedLivingSyncManager.OnFullCacheClear += AssistedLivingSyncManager_OnFullCacheClear;
        }

        public IReportHandler ReportHandler { get; }

        private async Task AssistedLivingSyncManager_OnFullCacheClear()
        {
            // ClearDatabase resets three refresh timestamps to DateTime.MinValue before it clears
            // the communication tables.
            await modelManager.ClearDatabase();
        }
    }
}
