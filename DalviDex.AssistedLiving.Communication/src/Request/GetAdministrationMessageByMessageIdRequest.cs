/*
 * Loads one administration message for a logged-in caller. It passes ResourceId and MessageId to
 * the communication model manager reached through Core, awaits the result and wraps it in a new
 * response object.
 */
using SharedCore.Request;
using SharedCore.Response;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Communication.Response;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Server.Request;

namespace DalviDex.AssistedLiving.Communication.Request
{
    public class GetAdministrationMessageByMessageIdRequest : AbstractLoggedInRequest<GetAdministrationMessageByMessageIdResponse, IAssistedLivingCommunicationSupportedCore>
    {
        #region Exposed Methods
        /// <summary>
        /// Both ids default to empty strings, so an id the caller never set reaches the model
        /// manager as an empty string rather than null.
        /// </summary>
        protected override async Task<GetAdministrationMessageByMessageIdResponse> ProcessRequest()
        {
            return new GetAdministrationMessageByMessageIdResponse()
            {
                Message = await this.Core.CommunicationManager.CommunicationModelManager.GetAdministrationMessageByMessageId(this.ResourceId, this.MessageId)
            };
        }
        #endregion

        #region Properties
        public string ResourceId { get; set; } = String.Empty;
        public string MessageId { get; set; } = String.Empty;
        #endregion
    }
}
