using System;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    /// <summary>
    /// Activity planned for a client, with its planned services and comments loaded on demand.
    /// </summary>
    public class PlannedClientActivity : ClientActivity
    {

        private PlannedClientActivityCommentCollection plannedClientActivityComments = null;

        public TimeSpan? TravelTime { get; set; } = null;

        public bool IsCompleted { get; set; } = false;


        // Requests planned services from modelmanager, caches results until refresh flag is set true
        public override async Task<ServiceCollection> GetPlannedServices(ModelManager modelManager, bool doRefresh = false)
        {
            if (plannedServices == null || doRefresh)
            {
                plannedServices = await modelManager.GetPlannedServicesByPlannedClientActivityId(ObjectId);
            }

            return plannedServices;
        }

        /*
         * Sets the collection of planned sevices in this object. Only used during project merge,
         * to support client activities without planned activities being linked.
         */
        internal void SetPlannedServices(ServiceCollection services)
        {
            plannedServices = services;
        }

        // Requests planned client activity comments from modelmanager, caches results until refresh flag is set true
        public async Task<PlannedClientActivityCommentCollection> GetPlannedClientActivityComments(ModelManager modelManager, bool doRefresh = false)
        {
            if (plannedClientActivityComments == null || doRefresh)
            {
                plannedClientActivityComments = await modelManager.GetPlannedActivityCommentsByPlannedClientActivityId(ObjectId);
            }

            return plannedClientActivityComments;
        }

        /*
         * Sets the collection of planned client activity comments in this object. Only used during project merge,
         * to support client activities without planned activities being linked.
         */
        internal void SetPlannedClientActivityComments(PlannedClientActivityCommentCollection commentsCollection)
        {
            plannedClientActivityComments = commentsCollection;
        }

        public override void InvalidateCachedData()
        {
            base.InvalidateCachedData();

            // Both the services and the comment caches are cleared here.
            plannedServices = null;
            plannedClientActivityComments = null;
        }
    }
}
