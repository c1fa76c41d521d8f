/*
 * Loads the locks tied to one key safe from the digital key model and wraps them in a
 * GetLocksResponse; KeySafeId defaults to an empty string.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class GetLocksByKeySafeRequest : AbstractGetLocksRequest
    {
        public string KeySafeId { get; set; } = String.Empty;

        protected override async Task<GetLocksResponse> ProcessRequest()
        {
            return new GetLocksResponse()
            {
                Locks = await Core.DigitalKeyManager.Model.GetLocksByKeysafeId(KeySafeId)
            };
        }
    }
}
