/*
 * Holds planned work shifts read from the JSON key PlannedWorkShifts, defaulting to an empty list
 * when the key is absent.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Response  
{  
  public class JsonPlannedWorkshiftsResponse  
  {  
    [JsonProperty("PlannedWorkShifts")]  
    public List<JsonPlannedWorkshift> PlannedWorkShifts { get; set; } = new List<JsonPlannedWorkshift>();  
  }  
}  
