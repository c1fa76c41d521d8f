/*
 * Response for refreshing administration messages; adds nothing to AbstractResponse.
 */
using SharedCore.Response;

namespace DalviDex.AssistedLiving.Communication.Response
{
    public class RefreshAdministrationMessagesResponse : AbstractResponse
    {
    }
}
