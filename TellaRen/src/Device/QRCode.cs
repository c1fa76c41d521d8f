/*
 * Wraps a platform barcode scanner from the Xamarin.Forms dependency service to read one QR code
 * and return its text. The constructor fails at once when no scanner is registered. ReadQR sets
 * localized button labels, awaits a scan and logs the result masked with stars. Cancel stops a
 * scan through the same scanner instance.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedResources.Resources;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace TellaRen.Device
{
    public class QRCode
    {
        private readonly IMobileBarcodeScanner scanner;
        private readonly String DEBUG_TAG = "QRCode";

        public QRCode()
        {
            scanner = Xamarin.Forms.DependencyService.Get<IMobileBarcodeScanner>();
            if (scanner == null)
            {
                throw new ArgumentNullException();
            }
        }

        public void Cancel()
        {
            scanner.Cancel();
        }

        public async Task<String> ReadQR()
        {
            scanner.CancelButtonText = SharedResource.TextCancel;
            scanner.FlashButtonText = SharedResource.TextFlash;

            Logger.Debug(DEBUG_TAG, $"Starting QR-Code scan", nameof(ReadQR));
            Result scanResult = await scanner.Scan();
            Logger.Debug(DEBUG_TAG, $"QR-Code scan completed. Result is: {(scanResult != null ? scanResult.ToString().MaskWithStars() : "NULL")}", nameof(ReadQR));
            if (scanResult != null)
            {
                return scanResult.Text;
            }
            else
            {
                // Callers get an empty string, not null, when the scan yields no result.
                return String.Empty;
            }
        }
    }
}
