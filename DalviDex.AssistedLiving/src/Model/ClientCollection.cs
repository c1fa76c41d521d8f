/*
 * Typed collection of Client objects that adds nothing to its base.
 */
namespace DalviDex.AssistedLiving.Model
{
	public class ClientCollection : RenritoObjectHolderCollection<Client>
	{
	}
}
