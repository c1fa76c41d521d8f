using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Settings;

namespace DalviDex.AssistedLiving.Request
{
/// <summary>
/// The abstract AbstractFilterableClientsRequest.
/// </summary>
/// <typeparam name="R">The 1st type parameter.</typeparam>
/// <typeparam name="C">The 2nd type parameter.</typeparam>
public abstract class AbstractFilterableClientsRequest<R, C> : AbstractLoggedInRequest<R, C>
  where R : AbstractResponse where C : IAssistedLivingSupportedCore
{
  private readonly string DEBUG_TAG = "AbstractFilterableClientsRequest";
  
  /// <summary>
  /// Gets or sets the client search filter.
  /// </summary>
  /// <value>The client search filter.</value>
  public string ClientSearchFilter { get; set; } = string.Empty;
  
  /// <summary>
  /// Narrows the list in place to clients whose full name contains the search text; a null, empty
  /// or whitespace filter leaves the list unchanged.
  /// </summary>
  protected void ApplyClientFilter<T> (List<T> clients) where T : Client
  {
    Logger.Info(DEBUG_TAG, 
            string.Format("Applying client filter for {0} clients", 
                clients.Count), "ApplyClientFilter");    
    // Apply the client search if the search text is not empty
    if (!string.IsNullOrWhiteSpace(this.ClientSearchFilter))
    {        
      // Matching ignores case by lowercasing both sides, so "ann" keeps a client named "Ann Lee";
      // a client whose Fullname is null would throw here.
      clients.RemoveAll (client =>
        !client.Fullname.ToLower().Contains(ClientSearchFilter.ToLower())
      );
    }
    
    Logger.Info(DEBUG_TAG, 
            string.Format("Applying client filter for {0} clients done", 
                                          clients.Count), "ApplyClientFilter");
  }
  
  /// <summary>
  /// Removes clients from the given collection that the user does not have active access to
  /// </summary>
  /// <returns>A task that completes when the clients have been filtered.</returns>
  /// <param name="clients">Clients.</param>
  protected async Task RemoveUnauthorizedClients<T> (List<T> clients) where T : Client
  {
    // The removal runs only when the RestrictedResourcesSupported setting is false; when it is
    // true every client is kept.
    if (!Core.Settings.GetCoreSetting<bool>(AssistedLivingSettingTypes.RestrictedResourcesSupported))
    {
      Logger.Info(DEBUG_TAG, 
              String.Format ("Removing unauthorized clients from {0} clients", clients.Count), "RemoveUnauthorizedClients");
      
      // Group membership is looked up for the current user, so access depends on the logged-in
      // identity checked in the preconditions.
      var userResourceGroups = await Core.AssistedLivingManager.Model.GetGroupsForResource (Core.AssistedLivingManager.Authorization.CurrentUserId);
      
      Logger.Info(DEBUG_TAG,
                  String.Format("Removing unauthorized Step 1 ResourceGroups {0} Done", userResourceGroups.Count),
                  "RemoveUnauthorizedClients");
      var userResourceGroupMappings = new GroupClientMappingCollection();
      
      foreach (var resourceGroup in userResourceGroups)
      {
        // Groups are fetched one after another, one awaited call per group; a user in no groups
        // gets no mappings and every client is removed.
        userResourceGroupMappings.AddRange(await Core.AssistedLivingManager.Model.GetClientGroupMappingsByGroup (resourceGroup.ObjectId));
      }
      
      Logger.Info(DEBUG_TAG,
                  String.Format("Removing unauthorized Step 2 mappings {0} Done", userResourceGroupMappings.Count),
                  "RemoveUnauthorizedClients");
      
      // A client mapped through several groups appears once here; the set gives constant-time
      // lookups in the loop below.
      var mappedClientIDs = new HashSet<string> (userResourceGroupMappings.Select (map => map.ClientId).Distinct());
      Logger.Info(DEBUG_TAG,
                  String.Format("Removing unauthorized Step 3 mappedClientIDs {0} Done", mappedClientIDs.Count),
                  "RemoveUnauthorizedClients");
      
      for (int i = 0; i < clients.Count; i++)
      {
        var client = clients.ElementAt (i);
        
        // Remove the client if they are not found the in the resource group mapped IDs
        if (!mappedClientIDs.Contains (client.ObjectId))
        {
          // Removing shifts later items down one place, so the index steps back to recheck the
          // item that moved into this slot.
          clients.RemoveAt (i);
          i--;
        }
      }
      Logger.Info(DEBUG_TAG,
                  "Removing unauthorized Step 4  Done",
                  "RemoveUnauthorizedClients");
      Logger.Info(DEBUG_TAG, 
              String.Format ("Unauthorized clients removed from {0} clients", clients.Count),
              "RemoveUnauthorizedClients");
    }
  }
}
}
