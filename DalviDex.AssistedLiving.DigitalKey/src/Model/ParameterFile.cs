/*
 * Holds a named, versioned list of lock parameters as an identifiable object; Name starts empty
 * and Parameters starts as an empty list, not null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class ParameterFile : IdentifiableObject
    {
        internal const string HARALD_PARAMETERS = @"harald";

        internal const string TYRA_PARAMETERS = @"tyra";

        internal int Version { get; set; }

        internal string Name { get; set; } = string.Empty;

        internal List<LockParameter> Parameters { get; set; } = new List<LockParameter>();
    }
}
