/*
 * Deletes every break linked to one workshift through the model and returns an empty
 * RemoveBreakResponse; the model's return value is discarded.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.PersonalAssistance.Response;

namespace DalviDex.AssistedLiving.PersonalAssistance.Request
{
    public class RemoveAllBreaksByWorkshiftIdRequest : RemoveBreakRequest
    {
        protected override async Task<RemoveBreakResponse> ProcessRequest()
        {
            _ = await Core.PersonalAssistanceManager.Model.RemoveBreaksByWorkshiftId(WorkshiftId);

            return new RemoveBreakResponse();
        }

        public string WorkshiftId { get; set; } = string.Empty;
    }
}
