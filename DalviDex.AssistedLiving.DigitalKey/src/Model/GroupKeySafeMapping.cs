/*
 * A mapping object that links one group id to one key safe id.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	public class GroupKeySafeMapping : MappingObject
	{
		internal string GroupId { get; set; } = string.Empty;
		internal string KeySafeId { get; set; } = string.Empty;
	}

	public class GroupKeySafeMappingCollection : MappingObjectCollection<GroupKeySafeMapping>
	{
	}
}
