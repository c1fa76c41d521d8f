/*
 * A mapping object that links one group id to one medicine cabinet id.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	public class GroupMedicineCabinetMapping : MappingObject
	{
		internal string GroupId { get; set; } = string.Empty;

		internal string MedicineCabinetId { get; set; } = string.Empty;
	}

	public class GroupMedicineCabinetMappingCollection : MappingObjectCollection<GroupMedicineCabinetMapping>
	{
	}
}
