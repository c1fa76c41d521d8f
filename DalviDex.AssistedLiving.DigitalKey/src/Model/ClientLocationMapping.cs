/*
 * A mapping object that links one client id to one location id.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	public class ClientLocationMapping: MappingObject
	{
		internal string ClientId { get; set; } = string.Empty;

		internal string LocationId { get; set; } = string.Empty;
	}
	
	public class ClientLocationMappingCollection : MappingObjectCollection<ClientLocationMapping>
	{
	}
}
