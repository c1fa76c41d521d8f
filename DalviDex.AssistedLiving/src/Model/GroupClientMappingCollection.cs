/*
 * Typed collection of GroupClientMapping entries that adds nothing to its base.
 */
namespace DalviDex.AssistedLiving.Model
{
	public class GroupClientMappingCollection : SharedCore.Model.MappingObjectCollection<GroupClientMapping>
	{
	}
}
