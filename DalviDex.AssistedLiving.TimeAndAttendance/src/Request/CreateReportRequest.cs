/*
 * Runs the base report creation first, then submits the same report through the report handler
 * with the ImmediateSync flag, and returns the response from the base step.
 */
using System;
using System.Threading.Tasks;

using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class CreateReportRequest : AbstractCreateReportRequest<ITimeAndAttendanceSupportedCore>
    {
        public CreateReportRequest(Report report) : base(report) { }

        protected override async Task<CreateReportResponse> ProcessRequest()
        {
            var reportResponse = await base.ProcessRequest();
            // Submission waits for the base step; if it throws, the caller gets the exception
            // instead of the response.
            await Core.TimeAndAttendance.cacheManager.ReportHandler.SubmitReport(report, ImmediateSync);
            return reportResponse;
        }
    }
}
