/*
 * Base for requests that create a report. ProcessRequest stamps the report passed to the
 * constructor with the current UTC time and a new GUID as ObjectId, then completes at once with an
 * empty CreateReportResponse.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Model.Mapper;
using SharedCore.Request;
using SharedCore.Time;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Server.Response;

namespace DalviDex.AssistedLiving.Request
{
    public abstract class AbstractCreateReportRequest<C> : AbstractActivatedLicenseRequest<CreateReportResponse, C> where C : IAssistedLivingSupportedCore
    {
        /// <summary>
        /// Subclasses share this instance and it is changed in place.
        /// </summary>
        protected readonly DalviDex.AssistedLiving.Model.Reports.Report report;

        /// <summary>
        /// Determines whether or not to sync immediately after create or not
        /// </summary>
        public bool ImmediateSync { get; set; } = true;

        protected AbstractCreateReportRequest(Model.Reports.Report report)
        {
            this.report = report;
        }

        protected override Task<CreateReportResponse> ProcessRequest()
        {
            // Every call overwrites Created and ObjectId, so processing the same report twice
            // gives it a new id.
            report.Created = TimeManager.GetTimeUTC();
            report.ObjectId = Guid.NewGuid().ToString();

            return Task.FromResult(new CreateReportResponse() { });
        }
    }
}
