using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Lighthouse.Objects;

namespace DalviDex.AssistedLiving.DigitalKey.Lighthouse.Response
{
	/// <summary>
	/// This object maps json objects that contains an actual file from Lighthouse
	/// </summary>
	public class JsonFirmwareFileResponse
	{
		/// <summary>
		/// This is the actual file. Matching a firmware file in Lighthouse
		/// </summary>
		[JsonProperty("File")]
		public JsonFirmwareFile File { get; set; }
	}
}
