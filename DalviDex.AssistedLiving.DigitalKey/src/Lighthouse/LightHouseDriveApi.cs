using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using SharedCore.Server;
using SharedCore.Server.Interfaces;
using Xamarin.Forms;

namespace DalviDex.AssistedLiving.DigitalKey.Lighthouse
{
	/// <inheritdoc cref="ILightHouseDriveApi"/>
	public class LightHouseDriveApi : ILightHouseDriveApi
	{
		private readonly RestClient restClient;

		/// <summary>
		/// The base url of where the lighthouse server is located.
		/// </summary>
		private string serverUrl = string.Empty;

		/// <summary>
		/// The installation Id for this iPad. Acquired on registration.
		/// </summary>
		private string installationId = string.Empty;

		/// <summary>
		/// The lighthouse API key used as the variable key for resource calls.
		/// </summary>
		private string lighthouseDriveApiKey = string.Empty;

		/// <summary>
		/// This is the name passed on for User-Agent header for all outbound requests.
		/// </summary>
		public string UserAgent { get; set; } = string.Format("Renrito-Care/1.0; ({0})", Device.RuntimePlatform);

		/// <summary>
		/// This is the constructor for the lighthouse drive api
		/// </summary>
		public LightHouseDriveApi()
		{
			// The RestClient is created once and shared by all requests from this instance.
			restClient = new RestClient(false);
		}

		/// <inheritdoc cref="ILightHouseDriveApi"/>
		public void Setup(string serverUrl, string installationId, string lighthouseDriveApiKey)
		{
			this.serverUrl = serverUrl;
			this.installationId = installationId;
			this.lighthouseDriveApiKey = lighthouseDriveApiKey;
		}

		/// <summary>
		/// Get request headers for the Rest api call.
		/// </summary>
		/// <returns>List of Key/Value pairs of request headers.</returns>
		private List<KeyValuePair<string, string>> GetHeaders()
		{
			// Both headers are read at call time, so a request sent before Setup carries empty api
			// key and installation id values.
			List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
			{
				new KeyValuePair<string, string>("apikey", this.lighthouseDriveApiKey),
				new KeyValuePair<string, string>("Installation-Id", this.installationId)
			};
			return headers;
		}

		/// <inheritdoc cref="ILightHouseDriveApi.GetFirmwareFile"/>
		public Task<HttpResponseMessage> GetFirmwareFile(string firmwareFileId)
		{
			// The file id is passed where the list call passes its query string, so it is appended
			// to the server url as a path or query part; 60 is the same timeout value both calls
			// use.
			return restClient.DoRequest(this.serverUrl, HttpMethod.Get, string.Empty, firmwareFileId, GetHeaders(), true, 60);
		}
		/// <inheritdoc cref="ILightHouseDriveApi.GetFirmwareList"/>
		public Task<HttpResponseMessage> GetFirmwareList(string parameters)
		{
			// Parameters must already start with "?", for example
			// "?categoryId=X&LabelName=a&LabelName=b", because they are appended to the server url
			// as given.
			return restClient.DoRequest(this.serverUrl, HttpMethod.Get, string.Empty, parameters, GetHeaders(), true, 60);
		}

		/// <inheritdoc cref="ILightHouseDriveApi.GetHeartbeat"/>
		public Task<HttpResponseMessage> GetHeartbeat()
		{
			// No request is sent here; the default response is returned, so a heartbeat always
			// looks successful to callers checking IsSuccessStatusCode.
			return Task.FromResult<HttpResponseMessage>(new HttpResponseMessage());
		}

	}
}
