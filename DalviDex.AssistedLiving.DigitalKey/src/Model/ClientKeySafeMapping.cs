/*
 * A mapping object that links one client id to one key safe id.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	public class ClientKeySafeMapping : MappingObject
	{
		internal string ClientId { get; set; } = string.Empty;
		internal string KeySafeId { get; set; } = string.Empty;
	}

	public class ClientKeySafeMappingCollection : MappingObjectCollection<ClientKeySafeMapping>
	{
	}
}
