/*
 * Connects AbstractReportHandler to the communication module. Reports are saved and removed
 * through CommunicationModelManager and uploaded through CommunicationServerConnector. Only
 * AdministrationMessageReadByReport entries are gathered as unsubmitted, so only that report type
 * takes part in this handler's sync.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Server;
using DalviDex.AssistedLiving.Communication.Server;
using DalviDex.AssistedLiving.Model.Cache;
using DalviDex.AssistedLiving.Model.Reports;

namespace DalviDex.AssistedLiving.Communication.Model.Cache
{
    public class ReportHandler : AbstractReportHandler
    {
        private const string DEBUG_TAG = nameof(ReportHandler);

        private readonly CommunicationModelManager modelManager;
        private readonly CommunicationServerConnector serverConnector;

        public ReportHandler(CommunicationModelManager modelManager, CommunicationServerConnector serverConnector, IConnectionStatusManager connectionStatusManager) : base(connectionStatusManager)
        {
            this.modelManager = modelManager;
            this.serverConnector = serverConnector;
        }
        
        protected override async Task DeleteReport(Report report)
        {
            // RemoveReport throws for any report that is not an AdministrationMessageReadByReport.
            await modelManager.RemoveReport(report);
        }

        protected override async Task<ReportCollection<Report>> GetAllUnsubmittedReports()
        {
            var allUnsynchronizedReports = new ReportCollection<Report>();
            allUnsynchronizedReports.AddRange(await modelManager.GetAllUnsynchronizedAdministrationMessageReadByReports());
            
            // Sorts ascending by Created, so the oldest report comes first. For example, reports
            // created at 10:00 and 09:00 are returned as 09:00, then 10:00.
            allUnsynchronizedReports.Sort((r1, r2) => r1.Created.CompareTo(r2.Created));

            return allUnsynchronizedReports;
        }

        protected override Task StoreReport(Report report)
        {
            // As with deletion, any report type other than AdministrationMessageReadByReport
            // throws SharedCoreException.
            return modelManager.StoreReport(report);
        }

        protected override async Task<bool> SyncUnsubmittedReport(Report report)
        {
            // With a null report, report?.ToString() is null and the concatenation logs just the
            // prefix text.
            Logger.Info(DEBUG_TAG, "Submitting unsubmitted report " + report?.ToString());
            var result = await serverConnector.SubmitReport(report);
            Logger.Info(DEBUG_TAG, "Submitted report to backend " + report?.ToString());
            // The server's bool result is passed through unchanged to the base handler.
            return result;
        }
    }
}
