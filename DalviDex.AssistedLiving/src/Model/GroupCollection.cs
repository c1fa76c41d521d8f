/*
 * Typed collection of Group objects that adds nothing to its base.
 */
namespace DalviDex.AssistedLiving.Model
{
	public class GroupCollection : SharedCore.Model.IdentifiableObjectCollection<Group>
	{
	}
}
