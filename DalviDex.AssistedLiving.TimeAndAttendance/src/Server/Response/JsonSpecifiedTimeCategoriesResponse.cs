/*
 * Holds specified time categories from the JSON key of the same name; the class is public while
 * its list is internal.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Response  
{  
  public class JsonSpecifiedTimeCategoriesResponse  
  {  
    [JsonProperty("SpecifiedTimeCategories")]  
    internal List<JsonSpecifiedTimeCategory> SpecifiedTimeCategories { get; set; } = new List<JsonSpecifiedTimeCategory>();  
  }  
}  
