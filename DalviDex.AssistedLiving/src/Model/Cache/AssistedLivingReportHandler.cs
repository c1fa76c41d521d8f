/*
 * Plugs the abstract report handler into the app: storing, removing and listing pending reports go
 * to ModelManager, and sending goes to ServerConnection.SubmitReport. The connection status
 * manager passes straight to the base class, and the handler keeps no other state.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Server;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.Model.Cache
{
    internal class AssistedLivingReportHandler : AbstractReportHandler
    {
        private readonly ModelManager assistedLivingModelManager;
        private readonly ServerConnection serverConnection;

        public AssistedLivingReportHandler(ModelManager modelManager, ServerConnection serverConnection, IConnectionStatusManager connectionStatusManager) : base(connectionStatusManager)
        {
            this.assistedLivingModelManager = modelManager;
            this.serverConnection = serverConnection;
        }

        protected override Task StoreReport(Report report)
        {
            return assistedLivingModelManager.StoreReport(report);
        }

        protected override Task DeleteReport(Report report)
        {
            return assistedLivingModelManager.RemoveReport(report);
        }

        protected override Task<ReportCollection<Report>> GetAllUnsubmittedReports()
        {
            return assistedLivingModelManager.GetAllUnsubmittedReports();
        }

        protected override async Task<bool> SyncUnsubmittedReport(Report report)
        {
            Logger.Info("RenritoPhoneSharedCore", "Submitting unsubmitted report " + report);
            // Exceptions from the server call propagate to the base loop, which keeps or deletes
            // the report by error code; the log line below runs only when no exception is thrown.
            bool result = await serverConnection.SubmitReport(report);
            Logger.Info("RenritoPhoneSharedCore", "Submitted report to backend " + report);
            return result;
        }
    }
}
