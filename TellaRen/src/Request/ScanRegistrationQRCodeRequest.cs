/*
 * Scans a QR code through ScanQRCodeRequest and deserializes the scanned text as JSON into the
 * registration response. A scan that reads nothing throws TellaRenErrorCode.Unknown. JSON that
 * deserializes to null, such as the literal null, yields an empty response instead.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.Request;
using DalviDex.AssistedLiving.Response;
using TellaRen.Exceptions;
using TellaRen.Response;

namespace TellaRen.Request
{
    public class ScanRegistrationQRCodeRequest : AbstractRequest<ScanRegistrationQRCodeResponse>
    {
        protected override async Task<ScanRegistrationQRCodeResponse> ProcessRequest()
        {
            ScanQRCodeResponse scanQRCodeResponse = await new ScanQRCodeRequest().Process();
            if (scanQRCodeResponse.QRCodeScanned)
            {
                var response = JsonConvert.DeserializeObject<ScanRegistrationQRCodeResponse>(scanQRCodeResponse.QRCodeMessage);
                return response ?? new ScanRegistrationQRCodeResponse();
            }
            else
            {
                throw new TellaRenException(TellaRenErrorCode.Unknown);
            }
        }
    }
}
