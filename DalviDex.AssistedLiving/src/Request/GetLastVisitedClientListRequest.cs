/*
 * Builds the last-visited client list by looking up each stored client id through the model, then
 * applies the client filter before returning it.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Request;

using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.Request
{
	public class GetLastVisitedClientListRequest : AbstractGetClientConvenienceListRequest<GetClientConvenienceListResponse, IAssistedLivingSupportedCore>
	{
		public GetLastVisitedClientListRequest () : base ()
		{
			Type = ClientConvenienceListType.LastVisited;
		}

		protected override async Task<GetClientConvenienceListResponse> ProcessRequest ()
		{
			var clientIdsList = await GetClientIdsConvenienceList ();
			var clients = new ClientCollection ();

			// Ids are looked up one at a time in list order. An id with no matching client is
			// skipped, so the result can be shorter than the id list.
			foreach (var clientId in clientIdsList) {
				var client = await Core.AssistedLivingManager.Model.GetClientByObjectId (clientId);

				if (client != null) {
					clients.Add (client);
				}
			}

			// No sorting happens in this method, unlike GetClientsRequest.
			ApplyClientFilter (clients);

			return new GetClientConvenienceListResponse () {
				Clients = clients
			};
		}
	}
}
