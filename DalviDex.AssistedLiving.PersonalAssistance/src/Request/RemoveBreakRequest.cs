/*
 * Common base for break-removal requests, fixing RemoveBreakResponse as result and the
 * personal-assistance core as dependency.
 */
using DalviDex.AssistedLiving.PersonalAssistance.Response;

namespace DalviDex.AssistedLiving.PersonalAssistance.Request
{
    public abstract class RemoveBreakRequest : AssistedLiving.Request.AbstractLoggedInRequest<RemoveBreakResponse, IPersonalAssistanceSupportedCore>
    {
        protected RemoveBreakRequest() { }
    }
}
