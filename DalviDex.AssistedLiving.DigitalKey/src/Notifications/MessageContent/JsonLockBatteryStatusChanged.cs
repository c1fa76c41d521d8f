/*
 * The JSON body of a push message that names the lock whose battery status changed.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Notifications.MessageContent
{
	internal class JsonLockBatteryStatusChanged
	{
		[JsonProperty("LockId")]
		public string LockId { get; set; } = string.Empty;
	}
}
