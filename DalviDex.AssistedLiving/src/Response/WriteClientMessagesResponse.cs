/*
 * Response for writing client messages, with nothing beyond AbstractResponse.
 */
using SharedCore.Response;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Response
{
    public class WriteClientMessagesResponse : AbstractResponse
    {
    }
}
