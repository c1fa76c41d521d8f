using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Lighthouse.Objects
{
	/// <summary>
	/// This object maps json objects that contain actual file info from lightouse
	/// </summary>
	public class JsonFirmwareFile
	{
		/// <summary>
		/// This is the actual file content itself
		/// </summary>
		[JsonProperty("Content")]
		public string Content { get; set; } = string.Empty;

		/// <summary>
		/// This is the content type
		/// </summary>
		[JsonProperty("ContentType")]
		public string ContentType { get; set; } = string.Empty;

		/// <summary>
		/// This is the content length
		/// </summary>
		[JsonProperty("ContentLength")]
		public string ContentLength { get; set; } = string.Empty;
	}

}
