/*
 * Sends one attendance report to the server. The report's concrete type picks the endpoint and the
 * request class, the mapped request is serialized to JSON and posted with the tag id in the URL,
 * and the resulting HTTP status decides the boolean result. Only four report types are handled;
 * any other throws.
 */
using System;  
using System.Threading.Tasks;

using SharedCore.Server;
using SharedCore.Logging;

using DalviDex.AssistedLiving.Server;  
using DalviDex.AssistedLiving.Model.Reports;  
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Request;

using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server  
{  
  public partial class ServerConnection : AbstractAssistedLivingServerConnector<ITimeAndAttendanceApi>  
  {  
    public async Task<bool> SubmitReport(Report report)  
    {  
      System.Net.HttpStatusCode status;  
      if (report is ArrivedNfcReport)  
      {  
        ArrivedNfcReport nfcReport = report as ArrivedNfcReport;  
        var nfcId = nfcReport.NFCId;  
        // The tag id is read from the report here because it becomes part of the request URL.
        var jsonRequest = Mapper.MapFromModel<JsonArrivedNfcReportRequest>(nfcReport);  
        // ConfigureAwait(false) lets the continuation run on any thread, so code after the await
        // must not depend on a UI context.
        var response = await ServerApi.ReportNFCArrived(nfcId, JsonConvert.SerializeObject(jsonRequest)).ConfigureAwait(false);  
        status = response.StatusCode;  
      }  
      else if (report is WentNfcReport)  
      {  
        WentNfcReport nfcReport = report as WentNfcReport;  
        var nfcId = nfcReport.NFCId;  
        var jsonRequest = Mapper.MapFromModel<JsonWentNfcReportRequest>(nfcReport);  
        var response = await ServerApi.ReportNFCWent(nfcId, JsonConvert.SerializeObject(jsonRequest)).ConfigureAwait(false);  
        status = response.StatusCode;  
      }  
      else if (report is ArrivedBluetoothTagReport)  
      {  
        ArrivedBluetoothTagReport arrivedReport = report as ArrivedBluetoothTagReport;  
        var bluetoothTagId = arrivedReport.BluetoothTagId;  
        var jsonRequest = Mapper.MapFromModel<JsonArrivedBluetoothTagReportRequest>(arrivedReport);  
        var response = await ServerApi.ReportBluetoothTagArrived(bluetoothTagId, JsonConvert.SerializeObject(jsonRequest)).ConfigureAwait(false);  
        status = response.StatusCode;  
      }  
      else if (report is WentBluetoothTagReport)  
      {  
        WentBluetoothTagReport wentReport = report as WentBluetoothTagReport;  
        var bluetoothTagId = wentReport.BluetoothTagId;  
        var jsonRequest = Mapper.MapFromModel<JsonWentBluetoothTagReportRequest>(wentReport);  
        var response = await ServerApi.ReportBluetoothTagWent(bluetoothTagId, JsonConvert.SerializeObject(jsonRequest)).ConfigureAwait(false);  
        status = response.StatusCode;  
      }  
      else  
      {  
        // A null report fails every is check and then throws NullReferenceException here instead,
        // since GetType is called on it.
        throw new NotSupportedException($"{report.GetType().ToString()} rapporttypen hanteras inte");  
      }  
      // A failed status only logs and returns false; exceptions from the request itself are not
      // caught here and reach the caller.
      if (VerifyHTTPStatusCode(status))  
      {  
        Logger.Debug(DEBUG_TAG, "SubmitReport was successfull");  
        return true;  
      }  
      Logger.Debug(DEBUG_TAG, "SubmitReport was unsuccessfull --------------");  
      return false;  
    }  
  }  
}  
