/*
 * Typed collection of GroupResourceMapping entries that adds nothing to its base.
 */
namespace DalviDex.AssistedLiving.Model
{
	public class GroupResourceMappingCollection : SharedCore.Model.MappingObjectCollection<GroupResourceMapping>
	{
	}
}
