/*
 * Pairs a message id with a receiver resource id; both strings default to empty.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Communication.Model
{
    public class AdministrationMessageReceiverMapping : MappingObject
    {
        public string MessageId { get; set; } = string.Empty;

        public string ResourceId { get; set; } = string.Empty;
    }
}
