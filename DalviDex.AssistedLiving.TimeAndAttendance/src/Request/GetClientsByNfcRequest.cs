using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    /// <summary>
    /// Finds the client whose NFC tag has the scanned identifier. The response is empty when no
    /// stored tag matches, or when the user may not see that client.
    /// </summary>
    public class GetClientsByNfcRequest : AbstractGetClientsRequest<GetClientsResponse, ITimeAndAttendanceSupportedCore>
    {
        private const string DEBUG_TAG = nameof(GetClientsByNfcRequest);

        public string NFCIdentifier { get; set; } = string.Empty;

        protected override async Task<GetClientsResponse> ProcessRequest()
        {
            var response = new GetClientsResponse() { Clients = new ClientCollection() };

            var nfcTag = await Core.TimeAndAttendance.Model.GetNFCTagByIdentifier(NFCIdentifier);
            if (nfcTag == null || string.IsNullOrEmpty(nfcTag.ClientId))
            {
                Logger.Info(DEBUG_TAG, "No NFC tag stored for the scanned identifier");
                return response;
            }

            var client = await Core.AssistedLivingManager.Model.GetClientByObjectId(nfcTag.ClientId);
            if (client != null)
            {
                response.Clients.Add(client);
            }

            await RemoveUnauthorizedClients(response.Clients);

            return response;
        }
    }
}
