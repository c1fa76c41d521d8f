/*
 * Reads the JSON key Tasks into ResourceTasks, which is an empty list until the response supplies
 * entries.
 */
using System.Collections.Generic;  
using Newtonsoft.Json;

using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Response  
{  
  class JsonResourceTaskResponse  
  {  
    [JsonProperty("Tasks")]  
    internal List<JsonResourceTask> ResourceTasks { get; set; } = new List<JsonResourceTask>();
  }  
}  
