/*
 * Loads the stored messages for the client named by ClientId and returns them in a response,
 * passing an unset ClientId through as an empty string.
 */
using System.Threading.Tasks;
using SharedCore.Request;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.Request
{
	public class GetClientMessagesRequest : AbstractLoggedInRequest<GetClientMessagesResponse>
	{
		public string ClientId { get; set; } = string.Empty;
        
		protected override async Task<GetClientMessagesResponse> ProcessRequest()
		{
			var messages = await Core.AssistedLivingManager.Model.GetClientMessagesByClientId(ClientId);
			return new GetClientMessagesResponse { ClientMessages = messages };
		}
	}
}
