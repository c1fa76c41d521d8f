/*
 * Loads the locks tied to one location from the digital key model and wraps them in a
 * GetLocksResponse; LocationId defaults to an empty string.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class GetLocksByLocationRequest : AbstractGetLocksRequest
    {
        public string LocationId { get; set; } = String.Empty;

        protected override async Task<GetLocksResponse> ProcessRequest()
        {
            return new GetLocksResponse()
            {
                Locks = await Core.DigitalKeyManager.Model.GetLocksByLocationId(LocationId)
            };
        }
    }
}
