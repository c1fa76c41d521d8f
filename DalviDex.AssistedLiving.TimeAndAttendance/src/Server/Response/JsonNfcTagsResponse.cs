/*
 * Holds the list of NFC tags the server returns under the JSON key NFCTags; it starts empty rather
 * than null.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Response  
{  
  public class JsonNfcTagsResponse  
  {  
    [JsonProperty("NFCTags")]  
    public List<JsonNfcTag> NFCTags { get; set; } = new List<JsonNfcTag>();  
  }  
}  
