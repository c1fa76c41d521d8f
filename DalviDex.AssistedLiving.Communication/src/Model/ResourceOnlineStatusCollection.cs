/*
 * Observable list of resource online statuses. CommunicationModelManager.GetAllOnlineResources
 * fills it with one entry per mapped resource.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Communication.Model
{
    public class ResourceOnlineStatusCollection: ConcurrentObservableList<ResourceOnlineStatus>
    {
        public ResourceOnlineStatusCollection() : base()
        {
        }
    }    
}
