/*
 * Returns the key safes linked to the lock named by LockId, read straight from the digital key
 * model with no filtering.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Request;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class GetKeySafesByLockRequest : AbstractLoggedInRequest<GetKeySafesResponse, IDigitalKeySupportedCore>
    {
        public string LockId { get; set; } = string.Empty;

        protected override async Task<GetKeySafesResponse> ProcessRequest()
        {
            // The model lookup is awaited inside the initializer, so the response is built only
            // after the key safes arrive.
            GetKeySafesResponse response = new GetKeySafesResponse
            {
                KeySafes = await Core.DigitalKeyManager.Model.GetKeySafesForLock(LockId)
            };

            return response;
        }
    }
}
