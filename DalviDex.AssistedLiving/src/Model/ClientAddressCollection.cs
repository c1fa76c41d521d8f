/*
 * Typed collection of ClientAddress objects that adds nothing to its base.
 */
namespace DalviDex.AssistedLiving.Model
{
	public class ClientAddressCollection : SharedCore.Model.BaseObjectCollection<ClientAddress>
	{
	}
}
