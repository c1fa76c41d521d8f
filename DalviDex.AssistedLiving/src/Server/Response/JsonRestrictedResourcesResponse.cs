/*
 * Response body listing restricted resources per organization, as
 * JsonOrganizationsRestrictedResource entries under the key Organizations.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Response
{
    public class JsonRestrictedResourcesResponse
    {
        #region Properties

        [JsonProperty("Organizations")]
        public List<JsonOrganizationsRestrictedResource> Organizations { get; set; } = new List<JsonOrganizationsRestrictedResource>();

        #endregion
    }
}
