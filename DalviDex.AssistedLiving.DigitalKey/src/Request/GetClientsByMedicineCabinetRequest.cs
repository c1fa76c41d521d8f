/*
 * Fetches the clients linked to one medicine cabinet, passes the list through the inherited
 * helpers, sorts it by full name and returns it in a response.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Request;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class GetClientsByMedicineCabinetRequest : AbstractGetClientsRequest<GetClientsResponse, IDigitalKeySupportedCore>
    {
        protected override async Task<GetClientsResponse> ProcessRequest()
        {
            // 1
            var clients = await Core.DigitalKeyManager.Model.GetClientsForMedicineCabinet(MedicineCabinetId);

            // 2
            await RemoveUnauthorizedClients(clients);
            ApplyClientFilter(clients);
            // The comparison uses the current culture, so name order can differ between locales.
            clients.Sort((b1, b2) => string.Compare(b1.Fullname, b2.Fullname, StringComparison.CurrentCulture));

            return new GetClientsResponse
            {
                Clients = clients
            };
        }

        /// <summary>
        /// Defaults to empty rather than null, so an unset id still reaches the lookup.
        /// </summary>
        public string MedicineCabinetId { get; set; } = string.Empty;
    }
}
