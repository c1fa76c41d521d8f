/*
 * One stored row that links a resource to an online device for one app. GetAllOnlineResources
 * groups these rows by ResourceId.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Communication.Model
{
    internal class ResourceOnlineStatusMappings : MappingObject
    {
        internal string OnlineDeviceId { get; set; } = string.Empty;

        internal string ResourceId { get; set; } = string.Empty;

        internal AppType AppType { get; set; }
    }
}
