/*
 * Pairs a message id with the id of a resource recorded as having read it; both default to empty.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Communication.Model
{
    public class AdministrationMessageReadByMapping : MappingObject
    {
        public string MessageId { get; set; } = string.Empty;

        public string ResourceId { get; set; } = string.Empty;
    }
}
