/*
 * A mapping object that links one group id to one location id.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	public class GroupLocationMapping : MappingObject
	{
		internal string GroupId { get; set; } = string.Empty;

		internal string LocationId { get; set; } = string.Empty;
	}


	public class GroupLocationMappingCollection : MappingObjectCollection<GroupLocationMapping>
	{
	}
}
