/*
 * Records that the logged-in user has read an administration message. It first stores a read-by
 * mapping of the message id and current user id through the communication model manager. It then
 * submits an AdministrationMessageReadByReport to the cache's report handler. Because both steps
 * are awaited in order, a failure while storing leaves the report unsent.
 */
using SharedCore.Time;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Communication.Model.Reports;
using DalviDex.AssistedLiving.Communication.Response;
using DalviDex.AssistedLiving.Request;

namespace DalviDex.AssistedLiving.Communication.Request
{
    public class ReportAdministrationMessageReadByRequest : AbstractLoggedInRequest<ReportAdministrationMessageReadByResponse, IAssistedLivingCommunicationSupportedCore>
    {
        public string MessageId { get; set; } = string.Empty;

        protected override async Task<ReportAdministrationMessageReadByResponse> ProcessRequest()
        {
            // Both steps below go through the communication manager, so without one the request
            // fails with CoreNotSupported.
            if (Core.CommunicationManager == null)
            {
                throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.CoreNotSupported);
            }

            var messageReadBy = new AdministrationMessageReadByMapping()
            {
                MessageId = MessageId,
                ResourceId = Core.AssistedLivingManager.Authorization.CurrentUserId
            };

            await Core.CommunicationManager.CommunicationModelManager.StoreAdministrationMessageReadByMapping(messageReadBy);


            // Each report gets a fresh GUID as its ObjectId and the current UTC time from
            // TimeManager, so repeated reads of one message produce distinct reports.
            var readByReport = new AdministrationMessageReadByReport()
            {
                Created = TimeManager.GetTimeUTC(),
                ObjectId = Guid.NewGuid().ToString(),
                ResourceId = Core.AssistedLivingManager.Authorization.CurrentUserId,
                MessageId = MessageId
            };

            await Core.CommunicationManager.Cache.ReportHandler.SubmitReport(readByReport, true);

            // The response is created with no properties set; reaching this line without an
            // exception is what signals success.
            return new ReportAdministrationMessageReadByResponse();
        }

    }


}
