/*
 * Creates a lock report. After the base checks, it requires an authorized session and a non-blank
 * lock id. It lets the base request run first, then stamps the report with the device id, the
 * current organization and the current user. It stores one client link per given client id and
 * hands the report to the report handler together with the ImmediateSync flag.
 */
using System;
using System.Threading.Tasks;

using SharedCore.Request;
using SharedCore.Exceptions;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class CreateLockReportRequest : AbstractCreateReportRequest<IDigitalKeySupportedCore>
    {
        private readonly LockReport lockReport;

        /// <summary>
        /// Client ids to link to the report. Null means no LockReportClient is stored, and
        /// duplicates are not filtered, so each occurrence gets its own link.
        /// </summary>
        private readonly string[] clientIds;

        public CreateLockReportRequest(LockReport lockReport,
            string[] clientIds) :
            base(lockReport)
        {
            this.lockReport = lockReport;
            this.clientIds = clientIds;
        }

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            // Runs only after the base checks pass, and fails with NotAuthorized before the
            // report's lock id is examined.
            if (!Core.AssistedLivingManager.Authorization.IsAuthorized)
            {
                throw new SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.NotAuthorized);
            }

            // A null, empty or whitespace-only LockId such as " " is rejected here with the
            // generic Unknown error code.
            if (string.IsNullOrWhiteSpace(lockReport.LockId))
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.Unknown, "Invalid lock report (missing lockId?)");
            }
        }

        protected override async Task<CreateReportResponse> ProcessRequest()
        {
            CreateReportResponse response =
                await base.ProcessRequest();

            // Set fields required for object creation only after base call to 
            // handle identifiers properly
            lockReport.MobilePhoneId = Core.Settings.GetCoreSetting<string>(
                SharedCore.Settings.SharedSettingTypes.DeviceId);
            lockReport.OrganizationId =
                Core.DigitalKeyManager.Authorization.CurrentOrganizationId;
            lockReport.ResourceId =
                Core.DigitalKeyManager.Authorization.CurrentUserId;

            // Each link reads the report's ObjectId at this point, after the base call has run.
            if (clientIds != null)
            {
                foreach (string clientId in clientIds)
                {
                    await Core.DigitalKeyManager.Model.StoreLockReportClient(
                        new LockReportClient()
                        {
                            ClientId = clientId,
                            LockReportId = lockReport.ObjectId
                        });
                }
            }

            // Submission comes last, so the report already carries the ids set above and its
            // client links are already stored when it is handed over.
            await Core.DigitalKeyManager.cacheManager.ReportHandler.SubmitReport(
                    lockReport, ImmediateSync);

            return response;
        }
    }
}
