/*
 * Client messages response; only this assembly can replace the collection, which starts out empty.
 */
using SharedCore.Response;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Response
{
    public class GetClientMessagesResponse : AbstractResponse
    {
        public ClientMessageCollection ClientMessages { get; internal set; } = new ClientMessageCollection();
    }
}
