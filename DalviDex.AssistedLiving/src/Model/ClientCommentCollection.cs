/*
 * Typed collection of ClientComment objects that adds nothing to its base.
 */
namespace DalviDex.AssistedLiving.Model
{
	public class ClientCommentCollection : SharedCore.Model.BaseObjectCollection<ClientComment>
	{
	}
}
