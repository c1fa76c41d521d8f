/*
 * Client convenience list response whose Clients starts as an empty collection rather than null.
 */
using SharedCore.Response;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Response
{
    public class GetClientConvenienceListResponse : AbstractResponse
    {
        public ClientCollection Clients { get; set; } = new ClientCollection();
    }
}
