/*
 * Wraps the note types list; with no JsonProperty attribute, the JSON key is the property name
 * NoteTypes.
 */
using System.Collections.Generic;  
using Newtonsoft.Json;

using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Response  
{  
  class JsonNoteTypesResponse  
  {  
    public List<JsonNoteType> NoteTypes { get; set; } = new List<JsonNoteType>();  
  }  
}  
