/*
 * Response for removing a client message, with nothing beyond AbstractResponse.
 */
using SharedCore.Response;

namespace DalviDex.AssistedLiving.Response
{
    public class RemoveClientMessageResponse : AbstractResponse
    {
    }
}
