/*
 * Connects the shared report handler base to this module's storage and server. Storing, deleting
 * and listing unsubmitted reports are handed to the model manager, and submitting a single report
 * is handed to the server connection. The connection status manager is used only by the base
 * constructor.
 */
using SharedCore.Logging;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model.Cache;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Server;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model.Cache
{

    class TimeAndAttendanceReportHandler : AbstractReportHandler
    {
        private const string DEBUG_TAG = "TimeAndAttendanceReportHandler";
        private readonly ModelManager timeAndAttendanceModelManager;
        private readonly ServerConnection serverConnection;

        public TimeAndAttendanceReportHandler(ModelManager modelManager, ServerConnection serverConnection, SharedCore.Server.IConnectionStatusManager connectionStatusManager) : base(connectionStatusManager)
        {
            timeAndAttendanceModelManager = modelManager;
            this.serverConnection = serverConnection;
        }

        protected override Task StoreReport(Report report)
        {
            return timeAndAttendanceModelManager.StoreReport(report);
        }

        protected override Task DeleteReport(Report report)
        {
            return timeAndAttendanceModelManager.RemoveReport(report);
        }

        protected override Task<ReportCollection<Report>> GetAllUnsubmittedReports()
        {
            return timeAndAttendanceModelManager.GetAllUnsubmittedReports();
        }

        /// <summary>
        /// Returns the server connection's result unchanged. If the submit call throws, the second
        /// log line is not written and the exception reaches the caller.
        /// </summary>
        protected override async Task<bool> SyncUnsubmittedReport(Report report)
        {
            Logger.Info(DEBUG_TAG, $"Submitting unsubmitted report {report}");
            var result = await serverConnection.SubmitReport(report);
            Logger.Info(DEBUG_TAG, $"Submitted report to backend {report}");

           return result;
        }
    }
}
