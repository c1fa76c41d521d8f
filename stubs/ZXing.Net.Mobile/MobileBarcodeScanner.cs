// Stands in for ZXing.Mobile.MobileBarcodeScanner (ZXing.Net.Mobile 2.4): there is no camera here, so a scan finds no code.
using System.Diagnostics;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner : IMobileBarcodeScanner
    {
        public string CancelButtonText { get; set; } = "Cancel";

        public string FlashButtonText { get; set; } = "Flash";

        /// <summary>With no camera the scan ends at once with no result, as when the user cancels it.</summary>
        public Task<Result> Scan()
        {
            Trace.WriteLine("[ZXing.Mobile] MobileBarcodeScanner.Scan: no camera, no result");
            return Task.FromResult<Result>(null);
        }

        /// <summary>A scan ends at once, so there is never one open to cancel.</summary>
        public void Cancel()
        {
        }
    }
}
