/*
 * Collection of resource-to-device mapping rows, written to storage as a batch by
 * StoreOnlineResourceMappings.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Communication.Model
{
    internal class ResourceOnlineStatusMappingsCollection : MappingObjectCollection<ResourceOnlineStatusMappings>
    {
        public ResourceOnlineStatusMappingsCollection() : base()
        {
        }
    }
}
