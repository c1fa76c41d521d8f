/*
 * A planned workshift with a name, description and completion flag. Its planned client and
 * resource activities are loaded from the ModelManager by this shift's ObjectId on first request,
 * or when doRefresh is true, and then cached.
 */
using System;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PlannedWorkshift : Workshift
    {
        public bool IsCompleted { get; set; } = false;

        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Nothing in this class clears these fields. Callers pass doRefresh to pick up changes
        /// stored since the first load.
        /// </summary>
        private PlannedClientActivityCollection plannedClientActivities = null;
        private PlannedResourceActivityCollection plannedResourceActivities = null;

        public async Task<PlannedClientActivityCollection> GetPlannedClientActivities(ModelManager modelManager, bool doRefresh = false)
        {
            if (plannedClientActivities == null || doRefresh)
            {
                plannedClientActivities = await modelManager.GetPlannedClientActivitiesByPlannedWorkshiftId(ObjectId);
            }

            return plannedClientActivities;
        }

        public async Task<PlannedResourceActivityCollection> GetPlannedResourceActivities(ModelManager modelManager, bool doRefresh = false)
        {
            if (plannedResourceActivities == null || doRefresh)
            {
                plannedResourceActivities = await modelManager.GetPlannedResourceActivitiesByPlannedWorkshiftId(ObjectId);
            }

            return plannedResourceActivities;
        }
    }
}
