/*
 * Holds service categories from the JSON key ServiceCategories; JsonProperty makes the internal
 * property visible to Newtonsoft.
 */
using System.Collections.Generic;  
using Newtonsoft.Json;

using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Response  
{  
  class JsonServiceCategoriesResponse  
  {  
    [JsonProperty("ServiceCategories")]  
    internal List<JsonServiceCategory> ServiceCategories { get; set; } = new List<JsonServiceCategory>();  
  }  
}  
