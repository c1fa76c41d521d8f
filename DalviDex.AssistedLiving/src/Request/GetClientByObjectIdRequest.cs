namespace DalviDex.AssistedLiving.Request
{
    using System.Threading.Tasks;
    using DalviDex.AssistedLiving.Model;
    using DalviDex.AssistedLiving.Response;
    using SharedCore;

    /// <summary>
    /// Get a client by the ObjectId property
    /// </summary>
    public class GetClientByObjectIdRequest : AbstractGetClientsRequest<GetClientsResponse, IAssistedLivingSupportedCore>
    {
        /// <summary>
        /// Property for ObjectId to get the Client by
        /// </summary>
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// Main request method
        /// </summary>
        /// <returns>Relevant response object</returns>
        protected override async Task<GetClientsResponse> ProcessRequest()
        {
            // Only the local model is queried, with no server call.
            var client = await this.Core.AssistedLivingManager.Model.GetClientByObjectId(this.ClientId);
            if (client != null)
            {
                // A found client is wrapped in a one-item collection, so both branches return the
                // same shape.
                return new GetClientsResponse() { Clients = new ClientCollection() { client } };
            }
            else
            {
                // A missing client gives an empty collection, never null, so callers can check the
                // count instead of handling null.
                return new GetClientsResponse() { Clients = new ClientCollection() };
            }
        }
    }
}
