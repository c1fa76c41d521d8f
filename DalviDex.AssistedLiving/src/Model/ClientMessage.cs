/*
 * A message in a client's thread that records who wrote it, when, and who has read it. Only this
 * assembly can replace ReadBy. GetWrittenByResource looks up the author by WrittenByResourceId on
 * every call and caches nothing.
 */
using SharedCore.Model;
using System;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.Model
{
	public class ClientMessage : IdentifiableObject
	{
		public DateTime WrittenAt { get; set; }
		public string ClientMessageThreadId { get; set; } = string.Empty;
		public string ClientId { get; set; } = string.Empty;
		public string WrittenByResourceId { get; set; } = string.Empty;
		public string Message { get; set; } = string.Empty;
		public ClientMessageReadByCollection ReadBy { get; internal set; } = new ClientMessageReadByCollection();

		#region Relations
		public Task<Resource> GetWrittenByResource(ModelManager modelManager)
		{
			return modelManager.GetResourceByObjectId(WrittenByResourceId);
		}
        #endregion
    }
}
