using Android.Content;
using Android.Nfc;
using SharedCore.NFC;
using Xamarin.Forms;

namespace RalriTra.Nfc
{
    /// <summary>
    /// What an activity needs to receive NFC tags: the reader the core listens to, the adapter and
    /// the intent filters for foreground dispatch.
    /// </summary>
    public static class NativeNfcHelper
    {
        /// <summary>
        /// The NFC manager registered with the DependencyService, the same one the core reads tags from.
        /// </summary>
        public static NativeNfcManager GetNativeNfcManager()
        {
            return DependencyService.Get<INativeNfcManager>() as NativeNfcManager;
        }

        /// <summary>
        /// The device's NFC adapter, or null when it has none.
        /// </summary>
        public static NfcAdapter GetNfcAdapter(Context context)
        {
            return NfcAdapter.GetDefaultAdapter(context);
        }

        /// <summary>
        /// Tags of every kind: NDEF (any type), tech and plain tag discoveries.
        /// </summary>
        public static IntentFilter[] GetNfcIntentFiltersArray()
        {
            IntentFilter ndefFilter = new IntentFilter(NfcAdapter.ActionNdefDiscovered);
            ndefFilter.AddDataType("*/*");
            return new[]
            {
                ndefFilter,
                new IntentFilter(NfcAdapter.ActionTechDiscovered),
                new IntentFilter(NfcAdapter.ActionTagDiscovered)
            };
        }
    }
}
