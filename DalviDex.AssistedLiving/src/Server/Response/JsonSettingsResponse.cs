/*
 * Response body that wraps one JsonSettings object. Settings has no initializer, so it stays null
 * until assigned.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Response
{
    internal class JsonSettingsResponse
    {
        #region Properties

        [JsonProperty("Settings")]
        internal JsonSettings Settings { get; set; }

        #endregion
    }
}
