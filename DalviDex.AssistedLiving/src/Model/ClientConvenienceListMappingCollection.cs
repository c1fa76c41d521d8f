/*
 * Typed collection of ClientConvenienceListMapping objects that adds nothing to its base.
 */
namespace DalviDex.AssistedLiving.Model
{
    public class ClientConvenienceListMappingCollection : SharedCore.Model.BaseObjectCollection<ClientConvenienceListMapping>
    {
    }
}
