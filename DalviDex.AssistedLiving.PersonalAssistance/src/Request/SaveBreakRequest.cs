/*
 * Creates or updates one break, stores it through the model and returns the stored break's object
 * id. An empty BreakId creates a new break with a fresh 32-hex-digit Guid id tied to WorkshiftId;
 * otherwise the existing break is loaded and must exist.
 */
using SharedCore.Model;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Response;

namespace DalviDex.AssistedLiving.PersonalAssistance.Request
{
    public class SaveBreakRequest : AssistedLiving.Request.AbstractLoggedInRequest<SaveBreakResponse, IPersonalAssistanceSupportedCore>
    {
        protected override async Task<SaveBreakResponse> ProcessRequest()
        {
            Break workBreak;

            if (string.IsNullOrEmpty(BreakId))
            {
                workBreak = new Break { ObjectId = Guid.NewGuid().ToString("N") };
                // WorkshiftId is set only for new breaks; an existing break keeps its own
                // workshift link even if the request names another.
                workBreak.WorkshiftId = WorkshiftId;
            }
            else
            {
                workBreak = await Core.PersonalAssistanceManager.Model.GetBreakById(BreakId);

                if (workBreak == null)
                    throw new AssistedLiving.Exceptions.AssistedLivingException("missing break");
            }

            // Times are stored in UTC; a null start or end keeps the existing value, or the new
            // break's default.
            workBreak.StartTime = StartTime.HasValue ? StartTime.Value.ToUniversalTime() : workBreak.StartTime;
            workBreak.EndTime = EndTime.HasValue ? EndTime.Value.ToUniversalTime() : workBreak.EndTime;

            _ = await Core.PersonalAssistanceManager.Model.StoreBreak(workBreak);

            return new SaveBreakResponse { ObjectId = workBreak.ObjectId };
        }

        protected override Task VerifyPreconditions()
        {
            // Checked even for updates, where WorkshiftId is otherwise unused.
            if (string.IsNullOrEmpty(WorkshiftId))
                throw new AssistedLiving.Exceptions.AssistedLivingException("Break must be linked to a Workshift!");

            return base.VerifyPreconditions();
        }

        public string BreakId { get; set; } = string.Empty;

        public string WorkshiftId { get; set; } = string.Empty;

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }
    }
}
