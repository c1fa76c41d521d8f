// Stand-in for Android (Mono.Android): intents, intent filters and broadcast receivers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 32768,
        ReorderToFront = 131072,
        BroughtToFront = 4194304,
        ClearTop = 67108864,
        NewTask = 268435456,
        SingleTop = 536870912,
        NoHistory = 1073741824
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            this.PackageName = pkg;
            this.ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }

        public override string ToString()
        {
            return "ComponentInfo{" + this.PackageName + "/" + this.ClassName + "}";
        }
    }

    /// <summary>A description of an operation: action, data, categories, flags, extras and the component it names.</summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private readonly List<string> categories = new List<string>();
        private Bundle extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            this.Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            this.Action = action;
            this.Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            this.ComponentType = type;
            // The class name here is the .NET type's full name; in Mono.Android this constructor
            // names the Java class that stands for the type, and that name can differ.
            this.Component = new ComponentName(packageContext?.PackageName, type?.FullName);
        }

        public Intent(Intent o)
        {
            this.Action = o.Action;
            this.Data = o.Data;
            this.Type = o.Type;
            this.Flags = o.Flags;
            this.Component = o.Component;
            this.ComponentType = o.ComponentType;
            this.categories.AddRange(o.categories);
            if (o.extras != null)
                this.extras = new Bundle(o.extras);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public ComponentName Component { get; set; }

        /// <summary>Stand-in: the class an explicit intent names (what Android finds through the manifest).</summary>
        public Type ComponentType { get; set; }

        public ICollection<string> Categories => this.categories.Count == 0 ? null : this.categories.ToList();

        /// <summary>A copy of the extras, or null when the intent holds none.</summary>
        public Bundle Extras => this.extras == null ? null : new Bundle(this.extras);

        public Intent SetAction(string action)
        {
            this.Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            this.Data = data;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!this.categories.Contains(category))
                this.categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            this.Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            this.Flags = flags;
            return this;
        }

        private Intent Put(string name, object value)
        {
            (this.extras ??= new Bundle()).PutValue(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value) => this.Put(name, value);
        public Intent PutExtra(string name, bool value) => this.Put(name, value);
        public Intent PutExtra(string name, int value) => this.Put(name, value);
        public Intent PutExtra(string name, short value) => this.Put(name, value);
        public Intent PutExtra(string name, byte[] value) => this.Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => this.Put(name, value);
        public Intent PutExtra(string name, IParcelable[] value) => this.Put(name, value);

        public Intent PutExtras(Bundle extras)
        {
            (this.extras ??= new Bundle()).PutAll(extras);
            return this;
        }

        private T Get<T>(string name, T defaultValue)
        {
            return this.extras?.GetValue(name) is T value ? value : defaultValue;
        }

        public string GetStringExtra(string name) => this.Get<string>(name, null);
        public bool GetBooleanExtra(string name, bool defaultValue) => this.Get(name, defaultValue);
        public short GetShortExtra(string name, short defaultValue) => this.Get(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => this.Get(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => this.Get<Java.Lang.Object>(name, null);

        public override string ToString()
        {
            // Shorter than Android's text, which also lists categories, type, flags and extras and
            // writes the component as package and class; here the component is shown by class
            // alone.
            return "Intent { act=" + this.Action + (this.Data != null ? " dat=" + this.Data : string.Empty) + (this.Component != null ? " cmp=" + this.Component.ClassName : string.Empty) + " }";
        }
    }

    /// <summary>Matches intents by action and categories, as Android's intent resolution does for broadcasts.</summary>
    public class IntentFilter : Java.Lang.Object, IParcelable
    {
        private readonly List<string> actions = new List<string>();
        private readonly List<string> categories = new List<string>();
        private readonly List<string> dataTypes = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            this.AddAction(action);
        }

        public IntentFilter(string action, string dataType)
        {
            this.AddAction(action);
            this.AddDataType(dataType);
        }

        public void AddAction(string action)
        {
            if (!this.actions.Contains(action))
                this.actions.Add(action);
        }

        public void AddCategory(string category)
        {
            if (!this.categories.Contains(category))
                this.categories.Add(category);
        }

        public void AddDataType(string type)
        {
            if (!this.dataTypes.Contains(type))
                this.dataTypes.Add(type);
        }

        public bool HasAction(string action) => action != null && this.actions.Contains(action);

        /// <summary>Stand-in for IntentFilter.match: the action must be listed, every category of the intent too, and a data type when the filter names some.</summary>
        public bool Matches(Intent intent)
        {
            if (intent == null || !this.HasAction(intent.Action))
                return false;
            ICollection<string> intentCategories = intent.Categories;
            if (intentCategories != null && intentCategories.Any(c => !this.categories.Contains(c)))
                return false;
            // Only the data type is checked, and only when the filter lists types: an intent that
            // carries a type or a data URI still matches a filter without data, which Android's
            // IntentFilter.match rejects. Data schemes, hosts and paths are not checked at all.
            if (this.dataTypes.Count > 0 && (intent.Type == null || !this.dataTypes.Any(t => TypeMatches(t, intent.Type))))
                return false;
            return true;
        }

        private static bool TypeMatches(string filterType, string type)
        {
            if (filterType == "*/*" || filterType == type)
                return true;
            return filterType.EndsWith("/*", StringComparison.Ordinal) && type.StartsWith(filterType.Substring(0, filterType.Length - 1), StringComparison.Ordinal);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>
    /// Stand-in (not an Android API): what the app asked Android to do with intents, for the host and
    /// tests to read. Newest last.
    /// </summary>
    public static class IntentLog
    {
        private static readonly object Gate = new object();
        private static readonly List<Intent> startedActivities = new List<Intent>();
        private static readonly List<Intent> startedServices = new List<Intent>();
        private static readonly List<Intent> stoppedServices = new List<Intent>();
        private static readonly List<Intent> sentBroadcasts = new List<Intent>();

        public static IReadOnlyList<Intent> StartedActivities => Snapshot(startedActivities);

        public static IReadOnlyList<Intent> StartedServices => Snapshot(startedServices);

        public static IReadOnlyList<Intent> StoppedServices => Snapshot(stoppedServices);

        public static IReadOnlyList<Intent> SentBroadcasts => Snapshot(sentBroadcasts);

        public static void Clear()
        {
            lock (Gate)
            {
                startedActivities.Clear();
                startedServices.Clear();
                stoppedServices.Clear();
                sentBroadcasts.Clear();
            }
        }

        internal static void ActivityStarted(Intent intent) => Add(startedActivities, intent);

        internal static void ServiceStarted(Intent intent) => Add(startedServices, intent);

        internal static void ServiceStopped(Intent intent) => Add(stoppedServices, intent);

        internal static void BroadcastSent(Intent intent) => Add(sentBroadcasts, intent);

        private static void Add(List<Intent> list, Intent intent)
        {
            lock (Gate)
                list.Add(new Intent(intent));
        }

        private static IReadOnlyList<Intent> Snapshot(List<Intent> list)
        {
            lock (Gate)
                return list.ToList();
        }
    }
}
