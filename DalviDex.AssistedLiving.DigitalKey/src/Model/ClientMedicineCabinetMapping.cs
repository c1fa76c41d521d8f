/*
 * A mapping object that links one client id to one medicine cabinet id.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	public class ClientMedicineCabinetMapping : MappingObject
	{
		internal string ClientId { get; set; } = string.Empty;

		internal string MedicineCabinetId { get; set; } = string.Empty;
	}


	public class ClientMedicineCabinetMappingCollection : MappingObjectCollection<ClientMedicineCabinetMapping>
	{
	}
}
