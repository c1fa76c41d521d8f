namespace DalviDex.AssistedLiving.Request
{
    using System.Threading.Tasks;
    using DalviDex.AssistedLiving.Model.Reports;
    using DalviDex.AssistedLiving.Response;
    using SharedCore;
    using SharedCore.Exceptions;

    /// <summary>
    /// Request to create a report
    /// </summary>
    public class CreateReportRequest : AbstractCreateReportRequest<IAssistedLivingSupportedCore>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="report">Report</param>
        public CreateReportRequest(Report report)
            : base(report)
        {
        }

        /// <summary>
        /// Main request method
        /// </summary>
        /// <returns>Response object of type <see cref="CreateReportResponse"/></returns>
        protected override async Task<CreateReportResponse> ProcessRequest()
        {
            // Base processing runs before submission, and its response is the one returned to the
            // caller.
            var response = await base.ProcessRequest();

            // ImmediateSync is passed on, so the report handler decides whether to sync now. An
            // exception here propagates, and the base response is not returned.
            await this.Core.AssistedLivingManager.cacheManager.ReportHandler.SubmitReport(this.report, ImmediateSync);

            return response;
        }
    }
}
