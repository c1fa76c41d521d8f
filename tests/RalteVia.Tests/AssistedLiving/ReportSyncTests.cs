/*
 * Checks that a failed load inside AbstractReportHandler.SyncAllUnsubmittedReports does not leave
 * the handler unable to sync again. A subclass throws on its first load and returns an empty
 * collection after that. The second sync must complete and reach the load.
 */
using System.IO;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model.Cache;
using DalviDex.AssistedLiving.Model.Reports;
using Xunit;

namespace RalteVia.Tests.AssistedLiving
{
    public class ReportSyncTests
    {
        [Fact]
        public async Task ASyncThatFailedToLoadTheReportsDoesNotStopTheNextSync()
        {
            var handler = new ReportStoreFailingOnce();
            await Assert.ThrowsAsync<IOException>(handler.SyncAllUnsubmittedReports);

            await handler.SyncAllUnsubmittedReports();
            // Loads is 2 only if the second call got as far as loading: the first call threw at
            // load 1, and the second loaded (count 2) and found no reports.
            Assert.Equal(2, handler.Loads);
        }

        /// <summary>
        /// A report store whose first load fails, as a busy database does; it holds no reports.
        /// </summary>
        private class ReportStoreFailingOnce : AbstractReportHandler
        {
            public ReportStoreFailingOnce() : base(null)
            {
            }

            public int Loads { get; private set; }

            protected override Task<ReportCollection<Report>> GetAllUnsubmittedReports() =>
                ++Loads == 1 ? throw new IOException("database is locked") : Task.FromResult(new ReportCollection<Report>());

            protected override Task<bool> SyncUnsubmittedReport(Report report) => Task.FromResult(true);

            protected override Task StoreReport(Report report) => Task.CompletedTask;

            protected override Task DeleteReport(Report report) => Task.CompletedTask;
        }
    }
}
