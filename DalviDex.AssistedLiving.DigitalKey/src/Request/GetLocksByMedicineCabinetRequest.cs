/*
 * Loads the locks tied to one medicine cabinet from the digital key model and wraps them in a
 * GetLocksResponse; MedicineCabinetId defaults to an empty string.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class GetLocksByMedicineCabinetRequest : AbstractGetLocksRequest
    {
        public string MedicineCabinetId { get; set; } = String.Empty;

        protected override async Task<GetLocksResponse> ProcessRequest()
        {
            return new GetLocksResponse()
            {
                Locks = await Core.DigitalKeyManager.Model.GetLocksByMedicineCabinetId(MedicineCabinetId)
            };
        }
    }
}
