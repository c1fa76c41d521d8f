/*
 * Wraps a single planned work shift from the JSON key PlannedWorkShift; it stays null when the key
 * is missing.
 */
using Newtonsoft.Json;

using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Response  
{  
  public class JsonPlannedWorkshiftResponse  
  {  
    [JsonProperty("PlannedWorkShift")]  
    internal JsonPlannedWorkshift PlannedWorkShift { get; set; }  
  }  
}  
