/*
 * Contract for report submission: SubmitReport takes a flag asking for an immediate sync attempt,
 * and SyncAllUnsubmittedReports sends those not yet submitted.
 */
using System.Threading.Tasks;

using DalviDex.AssistedLiving.Model.Reports;

namespace DalviDex.AssistedLiving.Model.Cache
{
    public interface IReportHandler
    {
        bool ReportSubmissionTaskActive { get; }
        Task SubmitReport(Reports.Report report, bool attemptImmediateSync);
        Task SyncAllUnsubmittedReports();
    }
}
