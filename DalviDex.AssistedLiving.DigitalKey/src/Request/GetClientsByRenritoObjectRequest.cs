/*
 * Base for requests that list the clients holding one object. A subclass sets Type and
 * RenritoObjectId before this ProcessRequest runs. It then queries the holders of that id and type
 * as Client items, removes unauthorized ones, applies the filter and sorts by full name.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public abstract class GetClientsByRenritoObjectRequest : AbstractGetClientsRequest<GetClientsResponse, IDigitalKeySupportedCore>
    {
        protected string RenritoObjectId { get; set; } = string.Empty;
        /// <summary>
        /// Keeps the enum's default value unless a subclass sets it, as GetClientsByLockRequest
        /// does in its constructor.
        /// </summary>
        protected RenritoObjectType Type { get; set; }

        protected override async Task<GetClientsResponse> ProcessRequest()
        {
            // 2
            var clients = new ClientCollection();
            // The query result is added to a new ClientCollection, so the removal, filtering and
            // in-place sort below act on this collection.
            clients.AddRange(await Core.DigitalKeyManager.Model
                .GetRenritoObjectHoldersForRenritoObject<Client, ClientCollection>(RenritoObjectId, Type));

            // 3
            await RemoveUnauthorizedClients(clients);
            ApplyClientFilter(clients);
            clients.Sort((b1, b2) => string.Compare(b1.Fullname, b2.Fullname, StringComparison.CurrentCulture));

            return new GetClientsResponse
            {
                Clients = clients
            };
        }
    }
}
