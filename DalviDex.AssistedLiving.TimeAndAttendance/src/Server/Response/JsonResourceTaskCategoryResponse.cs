/*
 * Reads the JSON key TaskCategories into ResourceTaskCategories; the names differ, so the
 * attribute keeps them bound.
 */
using System.Collections.Generic;  
using Newtonsoft.Json;

using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Response  
{  
  class JsonResourceTaskCategoryResponse  
  {  
    [JsonProperty("TaskCategories")]  
    internal List<JsonResourceTaskCategory> ResourceTaskCategories { get; set; } = new List<JsonResourceTaskCategory>();  
  }  
}  
