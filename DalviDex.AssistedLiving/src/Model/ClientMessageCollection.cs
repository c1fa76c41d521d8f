/*
 * Typed collection of ClientMessage objects that adds nothing to its base.
 */
namespace DalviDex.AssistedLiving.Model
{
	public class ClientMessageCollection : SharedCore.Model.IdentifiableObjectCollection<ClientMessage>
	{
	}
}
