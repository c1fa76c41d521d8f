using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Model;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Settings;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Will return Locations depending on the account.
    /// </summary>
    public abstract class AbstractGetLocationsRequest : AbstractLoggedInRequest<GetLocationsResponse, IDigitalKeySupportedCore>
    {
        /// <summary>
        /// Filters the given collection in place, keeping only locations mapped to at least one
        /// group of the current user. Does nothing when restricted resources are supported (no groups are synced then).
        /// </summary>
        protected async Task RemoveUnauthorizedLocations(LocationCollection locations)
        {
            // Skip the filter if restricted resources are supported
            if (Core.Settings.GetCoreSetting<bool>(AssistedLivingSettingTypes.RestrictedResourcesSupported))
            {
                return;
            }

            // Mappings from all the user's groups are merged, so a location reached through
            // several groups still needs just one match.
            var groups = await Core.AssistedLivingManager.Model.GetGroupsForResource(Core.AssistedLivingManager.Authorization.CurrentUserId);
            var mappings = new GroupLocationMappingCollection();
            foreach (var g in groups)
            {
                mappings.AddRange(await Core.DigitalKeyManager.Model.GetLocationGroupMappingsByGroup(g.ObjectId));
            }

            // Removing shifts later items down, so i is stepped back to recheck the same index. A
            // user with no groups ends with an empty collection.
            for (int i = 0; i < locations.Count; i++)
            {
                var location = locations.ElementAt(i);
                if (mappings.Exists((GroupLocationMapping map) => map.LocationId == location.ObjectId) == false)
                {
                    locations.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
