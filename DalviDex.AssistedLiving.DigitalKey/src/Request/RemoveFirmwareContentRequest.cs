/*
 * Removes stored firmware content, found by FileUUID, through the digital-key model and returns an
 * empty response. FileUUID defaults to an empty string and is passed on unchanged if never set.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	public class RemoveFirmwareContentRequest : AbstractLoggedInRequest<RemoveFirmwareContentResponse, IDigitalKeySupportedCore>
	{
		
		public string FileUUID { get; set; } = string.Empty;
		
		protected override async Task<RemoveFirmwareContentResponse> ProcessRequest()
		{
			// Awaited first, so an exception from the model propagates instead of a response being
			// returned.
			await Core.DigitalKeyManager.Model.RemoveFirmwareContentByUUID(FileUUID);
			
			return new RemoveFirmwareContentResponse();
		}
	}
}
