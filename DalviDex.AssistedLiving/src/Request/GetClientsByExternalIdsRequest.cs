/*
 * Finds the clients whose ExternalId appears in ExternalIds by loading every client from the model
 * and filtering them in memory, then returns the matches in a GetClientsResponse. An empty
 * ExternalIds list gives an empty collection.
 */
namespace DalviDex.AssistedLiving.Request
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DalviDex.AssistedLiving.Model;
    using DalviDex.AssistedLiving.Response;
    using SharedCore;
    using SharedCore.Logging;

    /// <summary>
    /// Request to get the client with an external it
    /// </summary>
    public class GetClientsByExternalIdsRequest : AbstractGetClientsRequest<GetClientsResponse, IAssistedLivingSupportedCore>
    {
        /// <summary>
        /// Debug tag for logger
        /// </summary>
        private readonly string DEBUG_TAG = "GetClientsByExternalIdsRequest";

        /// <summary>
        /// ExternalIds
        /// </summary>
        public List<string> ExternalIds { get; set; } = new List<string>();

        /// <summary>
        /// Main request method
        /// </summary>
        /// <returns>Relevant response object</returns>
        protected override async Task<GetClientsResponse> ProcessRequest()
        {
            Logger.Info(this.DEBUG_TAG, $"Attempting to find {this.ExternalIds.Count} client by ids");
            var response = new GetClientsResponse() { Clients = new ClientCollection() };

            var clients = await this.Core.AssistedLivingManager.Model.GetAllClients();
            // Contains scans the id list once per client, so the cost grows with clients times
            // ids. Ids with no matching client are simply absent from the result, and a repeated
            // id does not repeat a client, because each client is tested only once.
            var found = clients.FindAll(x => this.ExternalIds.Contains(x.ExternalId));

            response.Clients.AddRange(found);

            Logger.Info(this.DEBUG_TAG, $"Found {found.Count}/{this.ExternalIds.Count} Clients with ExternalId, Total Clients: {clients.Count}");

            return response;
        }
    }
}
