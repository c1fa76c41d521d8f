using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Lighthouse.Objects
{
	/// <summary>
	/// This object maps json objects that contain firmwares from lighthouse
	/// </summary>
	public class JsonFirmwareInfo
	{
		/// <summary>
		/// This is the Firmware ID in Lighthouse. Notice the firmware model calls this UUID internally
		/// </summary>
		[JsonProperty("Id")]
		public string Id { get; set; } = string.Empty;

		/// <summary>
		/// This is the name of the firmware in Lighthouse.
		/// </summary>
		[JsonProperty("Name")]
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// This is the firmware description field in Lighthouse.
		/// </summary>
		[JsonProperty("Description")]
		public string Description { get; set; } = string.Empty;
	}
}
