/*
 * Response body listing validation failures. With no JsonProperty, the list is serialized under
 * its property name, ValidationFailures.
 */
using System.Collections.Generic;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Response
{
    public class JsonValidationFailuresResponse
    {
        #region Properties

        public List<JsonValidationFailure> ValidationFailures { get; set; } = new List<JsonValidationFailure>();

        #endregion
    }
}
