using System.Collections.Generic;
using DalviDex.AssistedLiving.DigitalKey.Lighthouse.Objects;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Lighthouse.Response
{
	/// <summary>
	/// This object maps json objects that contain a list of files from Lighthouse
	/// </summary>
	public class JsonFirmwareListResponse
	{
		/// <summary>
		/// List of JsonFirmwareInfo to match firmware files in Lighthouse
		/// </summary>
		[JsonProperty("Files")]
		public List<JsonFirmwareInfo> Files { get; set; } = new List<JsonFirmwareInfo>();

	}
}
