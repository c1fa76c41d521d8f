// Stands in for ZXing.Mobile.IMobileBarcodeScanner (ZXing.Net.Mobile 2.4): the camera barcode scanner as the app calls it.
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public interface IMobileBarcodeScanner
    {
        string CancelButtonText { get; set; }

        string FlashButtonText { get; set; }

        Task<Result> Scan();

        void Cancel();
    }
}
