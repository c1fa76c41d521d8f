/*
 * Loads clients from the model, either all of them or those matching a trimmed search filter, then
 * removes unauthorized ones and returns the rest sorted by full name.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Request;

using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.Request
{
	public class GetClientsRequest : AbstractGetClientsRequest<GetClientsResponse, IAssistedLivingSupportedCore>
	{
		private readonly string DEBUG_TAG = "GetClientsRequest";

		protected override async Task<GetClientsResponse> ProcessRequest ()
		{
			ClientCollection clients;

			// A null or empty filter loads every client. A filter of only spaces is not empty, so
			// it reaches GetClientByFilter as an empty string after Trim.
			if (string.IsNullOrEmpty (ClientSearchFilter)) {
				clients = await Core.AssistedLivingManager.Model.GetAllClients ();
			} else {
				clients = await Core.AssistedLivingManager.Model.GetClientByFilter (ClientSearchFilter.Trim ());
			}

			Logger.Info (DEBUG_TAG, $"Got {clients.Count} clients from DB");

			// This step is awaited before sorting, so only the collection it leaves is ordered.
			await RemoveUnauthorizedClients (clients);

			Logger.Info (DEBUG_TAG, $"Sorting {clients.Count} clients");

			// The order follows Fullname under the current culture, so the same names can sort
			// differently on devices with different culture settings.
			clients.Sort ((b1, b2) => string.Compare (b1.Fullname, b2.Fullname, System.StringComparison.CurrentCulture));

			Logger.Info (DEBUG_TAG, $"Sorting {clients.Count} clients done");


			return new GetClientsResponse () {
				Clients = clients
			};
		}
	}
}
