/*
 * Records, by id, that one resource has read one client message.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    public class ClientMessageReadBy : MappingObject
    {
        public string ResourceId { get; set; } = string.Empty;
        public string ClientMessageId { get; set; } = string.Empty;
    }
}
