/*
 * Wraps the administration messages the server returns under ResourceMessages; if the array is
 * omitted, the list stays empty instead of null.
 */
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Communication.Server.Objects;

namespace DalviDex.AssistedLiving.Communication.Server.Response
{
    internal class JsonAdministrationMessageResponse : JsonBaseObject
    {
        #region Properties
        [JsonProperty("ResourceMessages")]
        public List<JsonAdministrationMessage> Messages { get; set; } = new List<JsonAdministrationMessage>();
        #endregion
    }
}
