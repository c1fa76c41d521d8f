// Stand-in for Android (Mono.Android): Android.Nfc adapter, tags and NDEF messages, Android.Nfc.Tech.
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Nfc
{
    /// <summary>
    /// The NFC adapter: on, and it reads only the tags the host hands it (<see cref="DeliverTag"/>).
    /// A tag goes to the activity that enabled foreground dispatch, as a new intent built from its
    /// pending intent.
    /// </summary>
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraId = "android.nfc.extra.ID";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";

        private static readonly NfcAdapter defaultAdapter = new NfcAdapter();
        private static readonly object Gate = new object();

        private Activity foregroundActivity;
        private PendingIntent foregroundIntent;
        private IntentFilter[] foregroundFilters;

        private NfcAdapter()
        {
        }

        public bool IsEnabled => true;

        public static NfcAdapter GetDefaultAdapter(Context context)
        {
            return defaultAdapter;
        }

        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            lock (Gate)
            {
                this.foregroundActivity = activity;
                this.foregroundIntent = intent;
                this.foregroundFilters = filters;
            }
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            lock (Gate)
            {
                if (this.foregroundActivity != activity)
                    return;
                this.foregroundActivity = null;
                this.foregroundIntent = null;
                this.foregroundFilters = null;
            }
        }

        /// <summary>
        /// Stand-in: a tag is held to the device. When an activity has foreground dispatch on, it gets
        /// the tag through OnNewIntent on the main thread (action NDEF_DISCOVERED for a tag with an
        /// NDEF message, else TECH_DISCOVERED or TAG_DISCOVERED, the first its filters take; with no
        /// filters, TAG_DISCOVERED) and this returns true; otherwise the tag is not delivered.
        /// </summary>
        public static bool DeliverTag(Tag tag)
        {
            Activity activity;
            PendingIntent pendingIntent;
            IntentFilter[] filters;
            lock (Gate)
            {
                activity = defaultAdapter.foregroundActivity;
                pendingIntent = defaultAdapter.foregroundIntent;
                filters = defaultAdapter.foregroundFilters;
            }
            if (activity == null || pendingIntent == null)
                return false;
            string[] candidates = tag.NdefMessage != null
                ? new[] { ActionNdefDiscovered, ActionTechDiscovered, ActionTagDiscovered }
                : new[] { ActionTechDiscovered, ActionTagDiscovered };
            string action = filters == null || filters.Length == 0
                ? ActionTagDiscovered
                : candidates.FirstOrDefault(a => filters.Any(f => f.HasAction(a)));
            if (action == null)
                return false;
            Intent intent = new Intent(pendingIntent.Intent).SetAction(action);
            intent.PutExtra(ExtraTag, tag);
            intent.PutExtra(ExtraId, tag.GetId());
            if (tag.NdefMessage != null)
                intent.PutExtra(ExtraNdefMessages, new IParcelable[] { tag.NdefMessage });
            new Instrumentation().CallActivityOnNewIntent(activity, intent);
            return true;
        }
    }

    /// <summary>A tag in the field: its id, the technologies it offers and, for an NDEF tag, its message.</summary>
    public sealed class Tag : Java.Lang.Object, IParcelable
    {
        private readonly byte[] id;
        private readonly string[] techList;

        /// <summary>Stand-in: Android makes tags itself; here the host does.</summary>
        public Tag(byte[] id, string[] techList, NdefMessage ndefMessage = null)
        {
            this.id = (byte[])id.Clone();
            this.techList = techList?.ToArray() ?? new string[0];
            this.NdefMessage = ndefMessage;
        }

        internal NdefMessage NdefMessage { get; }

        public byte[] GetId()
        {
            return (byte[])this.id.Clone();
        }

        public string[] GetTechList()
        {
            return this.techList.ToArray();
        }

        public override string ToString()
        {
            return "TAG: Tech [" + string.Join(", ", this.techList) + "]";
        }
    }

    public sealed class NdefMessage : Java.Lang.Object, IParcelable
    {
        private readonly NdefRecord[] records;

        public NdefMessage(NdefRecord[] records)
        {
            this.records = records.ToArray();
        }

        public NdefRecord[] GetRecords()
        {
            return this.records.ToArray();
        }
    }

    public sealed class NdefRecord : Java.Lang.Object, IParcelable
    {
        private readonly byte[] type;
        private readonly byte[] payload;

        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            this.Tnf = tnf;
            this.type = type ?? new byte[0];
            this.payload = payload ?? new byte[0];
        }

        public short Tnf { get; }

        public byte[] GetPayload()
        {
            return (byte[])this.payload.Clone();
        }

        public new byte[] GetType()
        {
            return (byte[])this.type.Clone();
        }
    }
}

namespace Android.Nfc.Tech
{
    /// <summary>NFC-A (ISO 14443-3A) access to a tag that lists it.</summary>
    public sealed class NfcA : Java.Lang.Object
    {
        private NfcA(Tag tag)
        {
            this.Tag = tag;
        }

        public Tag Tag { get; }

        public static NfcA Get(Tag tag)
        {
            return tag != null && tag.GetTechList().Contains("android.nfc.tech.NfcA") ? new NfcA(tag) : null;
        }
    }

    /// <summary>NDEF access to a tag that carries an NDEF message.</summary>
    public sealed class Ndef : Java.Lang.Object
    {
        private Ndef(Tag tag)
        {
            this.Tag = tag;
        }

        public Tag Tag { get; }

        public NdefMessage CachedNdefMessage => this.Tag.NdefMessage;

        public static Ndef Get(Tag tag)
        {
            return tag?.NdefMessage != null ? new Ndef(tag) : null;
        }
    }
}
