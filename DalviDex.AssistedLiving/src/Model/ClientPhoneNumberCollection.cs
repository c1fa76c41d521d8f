/*
 * Typed collection of ClientPhoneNumber objects that adds nothing to its base.
 */
namespace DalviDex.AssistedLiving.Model
{
	public class ClientPhoneNumberCollection : SharedCore.Model.BaseObjectCollection<ClientPhoneNumber>
	{
	}
}
