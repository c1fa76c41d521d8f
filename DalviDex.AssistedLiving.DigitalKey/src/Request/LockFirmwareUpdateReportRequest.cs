/*
 * Turns a lock firmware-update event into a lock report and submits it through a nested
 * CreateLockReportRequest. VerifyPreconditions runs the base checks and then rejects a blank
 * LockId. ProcessRequest picks the report subtype from ReportType and fills it from this request's
 * properties, the core's device setting, the current UTC time and the current authorization. It
 * then runs the nested request with the same token and core and returns an empty response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Time;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Request;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class LockFirmwareUpdateReportRequest : AbstractLoggedInRequest<LockFirmwareUpdateReportResponse, IDigitalKeySupportedCore>
    {
        public string LockId { get; set; } = string.Empty;
        public string LocationId { get; set; } = string.Empty;
        public List<string> ClientIds { get; set; } = new List<string>();
        public LockFirmwareUpdateReportType ReportType { get; set; }

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            if (string.IsNullOrWhiteSpace(LockId))
            {
                throw new SharedCoreException(SharedCoreErrorCode.InvalidProperty, $"{nameof(LockId)} is required for this request");
            }
        }

        protected override async Task<LockFirmwareUpdateReportResponse> ProcessRequest()
        {
            LockReport report;
            // Each enum value maps to one report subtype; any other value cast into the enum falls
            // to default and throws, so nothing is submitted.
            switch (ReportType)
            {
                case LockFirmwareUpdateReportType.Started:
                {
                    report = new SoftwareUpdateStartedLockReport();
                    break;
                }
                case LockFirmwareUpdateReportType.Ended:
                {
                    report = new SoftwareUpdateEndedLockReport();
                    break;
                }
                case LockFirmwareUpdateReportType.Aborted:
                {
                    report = new SoftwareUpdateAbortedLockReport();
                    break;
                }
                default: throw new AssistedLivingException("Unsupported report type");
            }

            report.LockId = LockId;
            // A missing device id is stored as an empty string rather than null.
            report.MobilePhoneId = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceId) ?? "";
            report.Created = TimeManager.GetTimeUTC();
            report.OrganizationId = Core.AssistedLivingManager.Authorization.CurrentOrganizationId;
            report.ResourceId = Core.AssistedLivingManager.Authorization.CurrentUserId;
            report.LocationId = LocationId;

            // The nested request reuses this request's token, and ClientIds becomes a new array,
            // so an empty list passes an empty array.
            var request = new CreateLockReportRequest(report, ClientIds.ToArray()) {Token = Token};
            request.SetExecutingCore(Core);
            // Any exception from the nested request propagates, so the empty response is returned
            // only after the report is submitted.
            await request.Process();

            return new LockFirmwareUpdateReportResponse();
        }

        public enum LockFirmwareUpdateReportType
        {
            Started,
            Ended,
            Aborted
        }
    }
}
