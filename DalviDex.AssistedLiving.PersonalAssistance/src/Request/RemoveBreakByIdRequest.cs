/*
 * Deletes a single break by its id through the model; the model's result is discarded, so the
 * empty response gives no success indication.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.PersonalAssistance.Response;

namespace DalviDex.AssistedLiving.PersonalAssistance.Request
{
    public class RemoveBreakByIdRequest : RemoveBreakRequest
    {
        protected override async Task<RemoveBreakResponse> ProcessRequest()
        {
            _ = await Core.PersonalAssistanceManager.Model.RemoveBreakById(BreakId);

            return new RemoveBreakResponse();
        }

        public string BreakId { get; set; } = string.Empty;
    }
}
