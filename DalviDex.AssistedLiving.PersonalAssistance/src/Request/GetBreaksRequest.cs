/*
 * Shared base for break queries, binding their response type and the personal-assistance core to
 * the logged-in request pipeline.
 */
using DalviDex.AssistedLiving.PersonalAssistance.Response;

namespace DalviDex.AssistedLiving.PersonalAssistance.Request
{
    public abstract class GetBreaksRequest : AssistedLiving.Request.AbstractLoggedInRequest<GetBreaksResponse, IPersonalAssistanceSupportedCore>
    {
        protected GetBreaksRequest() { }
    }
}
