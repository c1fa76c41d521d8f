/*
 * Runs one QR scan and wraps the text it reads in a response. The request declares an online
 * dependency and checks or requests camera permission before processing. The scanner instance is
 * kept in a field so that Cancel can stop a scan in progress. A null or empty result yields
 * QRCodeScanned false with an empty message.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using SharedCore.Device;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using Xamarin.Essentials;
using TellaRen.Device;
using TellaRen.Response;

namespace TellaRen.Request
{
    public class ScanQRCodeRequest : AbstractRequest<ScanQRCodeResponse>
    {
        /// <summary>
        /// Null until ProcessRequest starts a scan, hence the null-conditional call in Cancel.
        /// </summary>
        QRCode qrCodeScanner;
        readonly string DEBUG_TAG = "ScanQRCodeRequest";


        public override SharedCore.Request.Dependency.RequestDependency[] GetRequestDependencies()
        {
            return new SharedCore.Request.Dependency.RequestDependency[] { new SharedCore.Request.Dependency.RequestDependency(SharedCore.Request.Dependency.RequestDependencyType.Online, null) };
        }


        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();
            await DevicePermissions.CheckAndRequestPermissionAsync<Permissions.Camera>(false);
        }

        public override bool IsCancellable()
        {
            return true;
        }

        public override bool Cancel()
        {
            // Stops the scanner only when the base class accepts the cancellation; otherwise it
            // returns false and leaves the scan running.
            if (base.Cancel())
            {
                Logger.Info(DEBUG_TAG, $"Cancel QR-code session");
                qrCodeScanner?.Cancel();

                return true;
            }
            return false;
        }


        protected override async Task<ScanQRCodeResponse> ProcessRequest()
        {


            // Get the result
            qrCodeScanner = new QRCode();
            var result = await qrCodeScanner.ReadQR();

            Logger.Debug(DEBUG_TAG, $"QR-Code Scan returned result: {result.MaskWithStars()}");

            if (string.IsNullOrEmpty(result))
            {
                return new ScanQRCodeResponse() { QRCodeScanned = false, QRCodeMessage = string.Empty };
            }
            else
            {
                return new ScanQRCodeResponse() { QRCodeScanned = true, QRCodeMessage = result };
            }
        }
    }
}
