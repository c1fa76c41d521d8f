/*
 * Mapping record linking one object, by id and object type, to one holder, by id and holder type;
 * both ids start empty.
 */
using DalviDex.AssistedLiving.Model;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class RenritoObjectRenritoObjectHolderMapping : MappingObject
    {
        public RenritoObjectHolderType RenritoObjectHolderType { get; set; }

        public RenritoObjectType RenritoObjectType { get; set; }

        public string RenritoObjectHolderId { get; set; } = string.Empty;

        public string RenritoObjectId { get; set; } = string.Empty;
    }
}
