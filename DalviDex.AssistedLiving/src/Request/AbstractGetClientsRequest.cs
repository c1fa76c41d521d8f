using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Settings;

namespace DalviDex.AssistedLiving.Request
{
/// <summary>
/// The abstract AbstractGetClientsRequest.
/// </summary>
/// <typeparam name="R">The 1st type parameter.</typeparam>
/// <typeparam name="C">The 2nd type parameter.</typeparam>
public abstract class AbstractGetClientsRequest<R, C> : AbstractFilterableClientsRequest<R, C>
  where R : AbstractResponse where C : IAssistedLivingSupportedCore
{  
}
}
