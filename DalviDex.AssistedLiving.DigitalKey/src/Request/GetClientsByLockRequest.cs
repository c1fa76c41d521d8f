/*
 * Narrows the generic holder lookup to locks. The constructor fixes Type to Lock, and
 * ProcessRequest copies LockId into RenritoObjectId before delegating to the base query.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class GetClientsByLockRequest : GetClientsByRenritoObjectRequest
    {
        public string LockId { get; set; } = string.Empty;

        public GetClientsByLockRequest()
        {
            Type = RenritoObjectType.Lock;
        }

        protected override Task<GetClientsResponse> ProcessRequest()
        {
            // The copy happens at processing time, so a LockId set after construction is still
            // used.
            RenritoObjectId = LockId;
            return base.ProcessRequest();
        }
    }
}
