/*
 * Response body that wraps JsonOrganization entries. The list is internal, but its JsonProperty
 * attribute still gets it serialized.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Response
{
    public class OrganizationsResponse
    {
        [JsonProperty("Organizations")]
        internal List<JsonOrganization> Organizations { get; set; } = new List<JsonOrganization>();
    }
}
