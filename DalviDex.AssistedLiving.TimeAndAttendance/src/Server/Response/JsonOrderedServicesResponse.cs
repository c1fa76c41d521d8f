/*
 * Reads the JSON key Services into ordered services; JsonProperty lets Newtonsoft fill the
 * internal property.
 */
using System.Collections.Generic;  
using Newtonsoft.Json;

using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Response  
{  
  class JsonOrderedServicesResponse  
  {  
    [JsonProperty("Services")]  
    internal List<JsonOrderedService> Services { get; set; } = new List<JsonOrderedService>();  
  }  
}  
