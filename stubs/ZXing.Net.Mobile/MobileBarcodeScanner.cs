// Stands in for ZXing.Mobile.MobileBarcodeScanner (ZXing.Net.Mobile 2.4): there is no camera here; the host hands the next scan the text of the code held to it, else a scan finds no code.
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner : IMobileBarcodeScanner
    {
        private static string nextCode;

        public string CancelButtonText { get; set; } = "Cancel";

        public string FlashButtonText { get; set; } = "Flash";

        /// <summary>Stand-in: the QR code the camera sees at the next scan (the host's user holds it up).</summary>
        public static void HoldCode(string text)
        {
            Volatile.Write(ref nextCode, text);
        }

        /// <summary>The scan reads the code held up for it; with none it ends at once with no result, as when the user cancels it.</summary>
        public Task<Result> Scan()
        {
            string text = Interlocked.Exchange(ref nextCode, null);
            Trace.WriteLine("[ZXing.Mobile] MobileBarcodeScanner.Scan: " + (text == null ? "no code, no result" : "QR code read"));
            return Task.FromResult(text == null ? null : new Result(text, null, null, BarcodeFormat.QR_CODE));
        }

        /// <summary>A scan ends at once, so there is never one open to cancel.</summary>
        public void Cancel()
        {
        }
    }
}
