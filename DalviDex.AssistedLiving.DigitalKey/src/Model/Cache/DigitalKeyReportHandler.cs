/*
 * Adapts the digital key model manager to the shared report handler. Storing, deleting and listing
 * unsubmitted reports go straight to the model manager, while syncing sends a report through the
 * server connection. The base handler receives the connection status manager, and its own flow
 * decides when these overrides run. Only lock reports can be synced; any other report type throws
 * a DigitalKeyException.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Server;
using SharedCore.Logging;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Model.Cache;
using SharedCore.Server;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Cache
{
    class DigitalKeyReportHandler : AbstractReportHandler
    {
        private const string LOG_TAG = "RenritoPhoneSharedCore";

        private readonly ServerConnection serverConnection;
        private readonly ModelManager digitalKeyModelManager;

        public DigitalKeyReportHandler(ModelManager modelManager, ServerConnection serverConnection, 
                                       IConnectionStatusManager connectionStatusManager) : base(connectionStatusManager)
        {
            digitalKeyModelManager = modelManager;
            this.serverConnection = serverConnection;   
        }

        protected override Task StoreReport(Report report)
        {
            return digitalKeyModelManager.StoreReport(report);
        }

        protected override Task DeleteReport(Report report)
        {
            return digitalKeyModelManager.RemoveReport(report);
        }

        protected override Task<ReportCollection<Report>> GetAllUnsubmittedReports()
        {
            return digitalKeyModelManager.GetAllUnsubmittedReports();
        }

        protected override async Task<bool> SyncUnsubmittedReport(Report report)
        {
            Logger.Info(LOG_TAG, $"Submitting unsubmitted report {report}");

            if (report is LockReport lockReport)
            {
                // The client ids linked to this report are looked up by its ObjectId and submitted
                // with it, and their count is logged afterwards.
                LockReportClientCollection lockReportClients = await digitalKeyModelManager.GetLockReportClientsForReport(lockReport.ObjectId);
                bool success = await serverConnection.SubmitLockReport(lockReport, lockReportClients);
                Logger.Info(LOG_TAG, $"Submitted lock report to backend {lockReport} with {lockReportClients.Count} clientIds", "SyncUnsubmittedReport");
                // The server's success flag is returned unchanged, so a false result goes back to
                // the caller as a value rather than as an exception.
                return success;
            }

            throw new DigitalKeyException(@"Unsupported report type.");
        }
    }
}
