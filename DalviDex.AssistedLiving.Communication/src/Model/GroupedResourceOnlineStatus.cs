/*
 * An observable list of online statuses that gives OnlineStatusComparer to its base, so entries
 * compare by SortOrder and then by name for resources.
 */
using SharedCore.Model;
using DalviDex.AssistedLiving.Communication.Model.Comparers;

namespace DalviDex.AssistedLiving.Communication.Model
{
    public class GroupedResourceOnlineStatus : ConcurrentObservableList<OnlineStatus>
    {
        public GroupedResourceOnlineStatus() : base(new OnlineStatusComparer())
        {
        }        
    }
    
}
