/*
 * A mapping object that links a group id to the id of any object, tagged with that object's type.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	public class GroupRenritoObjectMapping: MappingObject
	{
		public string GroupId { get; set; } = string.Empty;

		public string RenritoObjectId { get; set; } = string.Empty;
		
		public RenritoObjectType RenritoObjectType { get; set; }
	}
	
	public class GroupRenritoObjectMappingCollection : MappingObjectCollection<GroupRenritoObjectMapping>
	{
	}
}
