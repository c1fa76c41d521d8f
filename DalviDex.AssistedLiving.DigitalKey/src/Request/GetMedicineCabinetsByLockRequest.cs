/*
 * Logged-in request that asks the digital key model for the medicine cabinets linked to LockId and
 * returns them unchanged in a GetMedicineCabinetsResponse; LockId defaults to an empty string.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Request;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class GetMedicineCabinetsByLockRequest : AbstractLoggedInRequest<GetMedicineCabinetsResponse, IDigitalKeySupportedCore>
    {
        public string LockId { get; set; } = string.Empty;
        protected override async Task<GetMedicineCabinetsResponse> ProcessRequest()
        {
            var medicineCabinets = await Core.DigitalKeyManager.Model.GetMedicineCabinetsByLockId(LockId);

            return new GetMedicineCabinetsResponse()
            {
                MedicineCabinets = medicineCabinets
            };
        }
    }
}
