/*
 * Typed collection of ClientMessageReadBy entries that adds nothing to its base.
 */
namespace DalviDex.AssistedLiving.Model
{
	public class ClientMessageReadByCollection : SharedCore.Model.MappingObjectCollection<ClientMessageReadBy>
	{
	}
}
