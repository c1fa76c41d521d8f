/*
 * Fetches the client IDs on one convenience list for the currently authorized user from the
 * assisted living model. The kind of list comes from the protected Type property, which a subclass
 * sets before calling the fetch. The class also inherits the logged-in precondition check and the
 * client search and authorization filters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Response;
using SharedCore.Logging;
using SharedCore.Exceptions;
using Logger = SharedCore.Logging.Logger;
using DalviDex.AssistedLiving.Authorization;
using System.Runtime.CompilerServices;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Settings;

[assembly: InternalsVisibleTo("DalviDex.AssistedLiving.Tests")]
[assembly: InternalsVisibleTo("RalteVia.Tests")]

namespace DalviDex.AssistedLiving.Request
{
/// <summary>
/// The abstract AbstractGetClientConvenienceListRequest.
/// </summary>
/// <typeparam name="R">The 1st type parameter.</typeparam>
/// <typeparam name="C">The 2nd type parameter.</typeparam>
public abstract class AbstractGetClientConvenienceListRequest<R,C> : AbstractFilterableClientsRequest<R, C>
  where R : AbstractResponse where C : IAssistedLivingSupportedCore
  
{  
  /// <summary>
  /// Passed unchanged to the model query, so its value decides which convenience list is returned.
  /// </summary>
  protected ClientConvenienceListType Type { get; set; }
  
  protected async Task<List<string>> GetClientIdsConvenienceList ()
  {
    var clientRosterList = await Core.AssistedLivingManager.Model.GetClientIDsConvenienceList(Core.AssistedLivingManager.Authorization.CurrentUserId, Type);
    
    return clientRosterList;
  }
}
}
