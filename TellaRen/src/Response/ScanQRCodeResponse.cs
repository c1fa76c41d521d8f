/*
 * Declares a response reporting whether a QR code was scanned, plus its message text, which
 * defaults to empty rather than null.
 */
using SharedCore.Response;

namespace TellaRen.Response
{
    public class ScanQRCodeResponse : AbstractResponse
    {
        public bool QRCodeScanned
        {
            get;
            set;
        }

        public string QRCodeMessage
        {
            get;
            set;
        } = string.Empty;
    }
}
