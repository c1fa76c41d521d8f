/*
 * A Bluetooth tag object that reports the BluetoothTag object type, and that keeps its transport,
 * client id and discovered identifier.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	public class BluetoothTag: RenritoObject
	{
		public LockTransportType Transport { get; set; }
		
		public string ClientId { get; set; } = string.Empty;

		internal string DiscoveredIdentifier { get; set; } = string.Empty;
		
		public override RenritoObjectType GetRenritoObjectType()
		{
			return RenritoObjectType.BluetoothTag;
		}
	}

	public class BluetoothTagCollection : RenritoObjectCollection<BluetoothTag>
	{
	}
}
