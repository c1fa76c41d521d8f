/*
 * Maps the JSON key PlannedClientActivities onto ClientActivities, the planned activities of one
 * client, starting as an empty list.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;  
namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Response  
{  
  public class JsonPlannedClientActivitiesForClientResponse  
  {  
    [JsonProperty("PlannedClientActivities")]  
    public List<JsonPlannedClientActivities> ClientActivities { get; set; } = new List<JsonPlannedClientActivities>();  
  }  
}  
