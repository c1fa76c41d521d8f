/*
 * Reads the list under the JSON key Services; the property is internal and bound through
 * JsonProperty.
 */
using System.Collections.Generic;  
using Newtonsoft.Json;

using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Response  
{  
  class JsonServicesResponse  
  {  
    [JsonProperty("Services")]  
    internal List<JsonService> Services { get; set; } = new List<JsonService>();  
  }  
}  
