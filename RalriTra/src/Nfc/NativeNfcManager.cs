/*
 * Turns tags handed over by the activity into TagScanned events. The id becomes hex digits without
 * separators, and the cached NDEF message is searched for the first record that yields an absolute
 * URI: either a well-known URI record with its prefix code expanded, or an absolute-URI record.
 * Availability and enabled state are read from the default adapter on each access.
 */
using System;
using System.Linq;
using System.Text;
using Android.Nfc;
using Android.Nfc.Tech;
using SharedCore.Logging;
using SharedCore.NFC;
using Xamarin.Forms;

[assembly: Dependency(typeof(RalriTra.Nfc.NativeNfcManager))]
namespace RalriTra.Nfc
{
    /// <summary>
    /// The device's NFC reader for the core: the activity hands it each tag Android delivers, and
    /// it reports the tag's id (hex digits) and the URI its NDEF message holds.
    /// </summary>
    public class NativeNfcManager : INativeNfcManager
    {
        private const string DEBUG_TAG = nameof(NativeNfcManager);

        private const short TNF_WELL_KNOWN = 1;
        private const short TNF_ABSOLUTE_URI = 3;

        /// <summary>
        /// The URI prefixes of the NFC Forum URI record type, by their code.
        /// </summary>
        private static readonly string[] UriPrefixes =
        {
            "", "http://www.", "https://www.", "http://", "https://", "tel:", "mailto:", "ftp://anonymous:anonymous@",
            "ftp://ftp.", "ftps://", "sftp://", "smb://", "nfs://", "ftp://", "dav://", "news:", "telnet://", "imap:",
            "rtsp://", "urn:", "pop:", "sip:", "sips:", "tftp:", "btspp://", "btl2cap://", "btgoep://", "tcpobex://",
            "irdaobex://", "file://", "urn:epc:id:", "urn:epc:tag:", "urn:epc:pat:", "urn:epc:raw:", "urn:epc:", "urn:nfc:"
        };

        public event EventHandler<NfcScannedTag> TagScanned;

        public bool IsAvailable => NfcAdapter.GetDefaultAdapter(Android.App.Application.Context) != null;

        public bool IsEnabled => NfcAdapter.GetDefaultAdapter(Android.App.Application.Context)?.IsEnabled ?? false;

        /// <summary>
        /// A tag Android delivered to the activity.
        /// </summary>
        public void OnNewIntent(Tag tag)
        {
            // BitConverter gives text such as "04-A2-1F", and removing the dashes leaves "04A21F".
            NfcScannedTag scannedTag = new NfcScannedTag
            {
                Id = BitConverter.ToString(tag.GetId()).Replace("-", string.Empty),
                Uri = ReadUri(tag)
            };
            Logger.Debug(DEBUG_TAG, $"Tag read, with{(scannedTag.Uri == null ? "out" : string.Empty)} URI");
            TagScanned?.Invoke(this, scannedTag);
        }

        private static Uri ReadUri(Tag tag)
        {
            // The message cached at discovery is used, so no connection to the tag is made; a tag
            // without NDEF gives null and no URI.
            NdefMessage message = Ndef.Get(tag)?.CachedNdefMessage;
            if (message == null)
                return null;
            foreach (NdefRecord record in message.GetRecords())
            {
                string text = null;
                byte[] payload = record.GetPayload();
                // A well-known record of type "U" is a URI record: its first payload byte is the
                // prefix code and the rest is UTF-8 text.
                if (record.Tnf == TNF_WELL_KNOWN && record.GetType().SequenceEqual(new[] { (byte)'U' }) && payload.Length > 0)
                {
                    string prefix = payload[0] < UriPrefixes.Length ? UriPrefixes[payload[0]] : string.Empty;
                    text = prefix + Encoding.UTF8.GetString(payload, 1, payload.Length - 1);
                }
                else if (record.Tnf == TNF_ABSOLUTE_URI)
                {
                    // For an absolute-URI record the URI is held in the type field, not the
                    // payload.
                    text = Encoding.UTF8.GetString(record.GetType());
                }
                // Text that is not an absolute URI moves on to the next record, so the first
                // usable record wins.
                if (text != null && Uri.TryCreate(text, UriKind.Absolute, out Uri uri))
                    return uri;
            }
            return null;
        }
    }
}
