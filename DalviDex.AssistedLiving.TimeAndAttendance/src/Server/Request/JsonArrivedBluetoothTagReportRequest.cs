/*
 * Carries an arrival report from a Bluetooth tag between the model and the JSON body posted to the
 * server. Four identifiers are copied straight across, and the report's creation time is converted
 * to and from an ISO 8601 UTC string. The tag's own id is not part of this body; SubmitReport
 * passes it separately in the URL.
 */
using Newtonsoft.Json;

using SharedCore.Helpers;  
using SharedCore.Model.Mapper;

using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;  
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request  
{  
  class JsonArrivedBluetoothTagReportRequest : IMappedModelObject  
  {  
    [JsonProperty("OrganizationId")]  
    internal string OrganizationId { get; set; } = string.Empty;  
    [JsonProperty("ResourceId")]  
    internal string ResourceId { get; set; } = string.Empty;  
    /// <summary>
    /// The phone id is sent under the JSON name DeviceId, so renaming the property changes nothing
    /// on the wire but changing this attribute does.
    /// </summary>
    [JsonProperty("DeviceId")]  
    internal string MobilePhoneId { get; set; } = string.Empty;  
    [JsonProperty("ClientId")]  
    internal string ClientId { get; set; } = string.Empty;  
    [JsonProperty("ArrivedAt")]  
    internal string ArrivedAt { get; set; } = string.Empty;  

    public bool MapFromModel(object modelObject)  
    {  
      if (modelObject is ArrivedBluetoothTagReport bluetoothReport)  
      {  
        OrganizationId = bluetoothReport.OrganizationId;  
        ResourceId = bluetoothReport.ResourceId;  
        MobilePhoneId = bluetoothReport.MobilePhoneId;  
        ClientId = bluetoothReport.ClientId;  
        ArrivedAt = DateTimeHandler.GetISO8601UTCString(bluetoothReport.Created);  

        return true;  
      }

      // Any other model type leaves every field untouched and reports failure.
      return false;  
    }  

    public bool MapToModel(object modelObject)  
    {  
      if (modelObject is ArrivedBluetoothTagReport bluetoothReport)  
      {  
        bluetoothReport.OrganizationId = OrganizationId;  
        bluetoothReport.ResourceId = ResourceId;  
        bluetoothReport.MobilePhoneId = MobilePhoneId;  
        bluetoothReport.ClientId = ClientId;  
        bluetoothReport.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(ArrivedAt);  

        return true;  
      }

      return false;  
    }
  }  
}  
