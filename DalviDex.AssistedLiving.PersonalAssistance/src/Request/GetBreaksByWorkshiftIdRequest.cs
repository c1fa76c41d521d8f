/*
 * Fetches the breaks stored under one workshift id from the personal assistance model and wraps
 * them in a GetBreaksResponse.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.PersonalAssistance.Response;

namespace DalviDex.AssistedLiving.PersonalAssistance.Request
{
    public class GetBreaksByWorkshiftIdRequest : GetBreaksRequest
    {
        protected override async Task<GetBreaksResponse> ProcessRequest()
        {
            var workBreaks = await Core.PersonalAssistanceManager.Model.GetBreaksByWorkshiftId(WorkshiftId);

            return new GetBreaksResponse
            {
                WorkBreaks = workBreaks
            };
        }

        /// <summary>
        /// Defaults to empty rather than null; nothing here rejects an empty id.
        /// </summary>
        public string WorkshiftId { get; set; } = string.Empty;
    }
}
