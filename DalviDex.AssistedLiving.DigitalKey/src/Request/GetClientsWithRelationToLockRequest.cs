/*
 * Lists the clients related to the lock named by LockId. It applies the same authorization, filter
 * and name sort as the other client requests, then collapses repeated clients before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Model;
using SharedCore.Request;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class GetClientsWithRelationToLockRequest : AbstractGetClientsRequest<GetClientsResponse, IDigitalKeySupportedCore>
    {
        protected override async Task<GetClientsResponse> ProcessRequest()
        {
            // 1
            var clients = await Core.DigitalKeyManager.Model.GetClientsForLock(LockId);

            // 2
            await RemoveUnauthorizedClients(clients);
            ApplyClientFilter(clients);
            clients.Sort((b1, b2) => string.Compare(b1.Fullname, b2.Fullname, StringComparison.CurrentCulture));

            var response = new GetClientsResponse
            {
                Clients = new ClientCollection()
            };
            // DistinctBy keeps the first entry for each ObjectId in the sorted order. For example,
            // two entries with ObjectId 7 become one, and the survivors stay in name order.
            response.Clients.AddRange(clients.DistinctBy(x => x.ObjectId));

            return response;
        }

        /// <summary>
        /// Defaults to empty, so an unset id is passed to GetClientsForLock as an empty string.
        /// </summary>
        public string LockId { get; set; } = string.Empty;
    }
}
