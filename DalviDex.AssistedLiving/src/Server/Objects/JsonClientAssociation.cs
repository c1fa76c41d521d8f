/*
 * Holds one organization id for a client association and has no mappers.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Objects
{
    public class JsonClientAssociation
    {
        [JsonProperty("OrganizationId")]
        public int OrganizationId { get; set; }
    }
}
