/*
 * Holds the outcome of a QR scan and a full-screen page without navigation bar or back button that
 * passes each scan result on to subscribers after logging a masked copy of the code.
 */
using SharedResources.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedUI.Pages
{
    using SharedCore.Helpers;
    using SharedCore.Logging;

    public class QrScanResult
    {
        public bool HasScannedCode { get; set; }

        /// <summary>
        /// Starts empty rather than null, so the masking call in the log line has text to work on
        /// unless a caller sets it to null.
        /// </summary>
        public string ScannedCode { get; set; } = string.Empty;
        
        public QrScanResult()
        {
        }
    }
    
    public class QRScannerPage : ContentPage
    {
        private readonly string DEBUG_TAG = "QRScannerPage";

        public string CancelButtonText { get; internal set; }

        public QRScannerPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            this.CancelButtonText = SharedResource.ButtonCancel;
        }


        public void Page_QrCodeScannedEvent(QrScanResult qrCode)
        {
            Logger.Debug(DEBUG_TAG, $"QR-Code Scanned, Data: {qrCode.ScannedCode.MaskWithStars()}");
            // With no subscribers the null-conditional call skips the event, and the scan is only
            // logged.
            this.QRCodeScannedEvent?.Invoke(qrCode);
        }

        public delegate void QrCodeScanned(QrScanResult qrCode);

        public event QrCodeScanned QRCodeScannedEvent;
    }
}
