// Stand-in for Android (Mono.Android): Android.OS (Bundle, Build, ParcelUuid, binders, Environment).
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    /// <summary>A map of string keys to values, as Android keeps it; getters give the type's default for a missing or other-typed key.</summary>
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle b)
        {
            if (b != null)
                this.PutAll(b);
        }

        /// <summary>
        /// Returns a snapshot copy of the keys, whereas Android's keySet returns a view backed by
        /// the bundle's own map.
        /// </summary>
        public ICollection<string> KeySet()
        {
            return new List<string>(this.values.Keys);
        }

        public bool ContainsKey(string key)
        {
            return key != null && this.values.ContainsKey(key);
        }

        public void PutAll(Bundle bundle)
        {
            foreach (KeyValuePair<string, object> pair in bundle.values)
                this.values[pair.Key] = pair.Value;
        }

        /// <summary>Stand-in: the raw value kept under the key, or null.</summary>
        public object GetValue(string key)
        {
            return key != null && this.values.TryGetValue(key, out object value) ? value : null;
        }

        internal void PutValue(string key, object value)
        {
            this.values[key] = value;
        }

        private T Read<T>(string key, T defaultValue)
        {
            return key != null && this.values.TryGetValue(key, out object value) && value is T typed ? typed : defaultValue;
        }

        /// <summary>
        /// A null key makes the Dictionary throw here, whereas Android's Bundle accepts a null key.
        /// ContainsKey and the getters also treat a null key as absent rather than looking it up.
        /// </summary>
        public void PutString(string key, string value) => this.values[key] = value;
        public string GetString(string key) => this.Read<string>(key, null);
        public string GetString(string key, string defaultValue) => this.Read<string>(key, null) ?? defaultValue;

        public void PutBoolean(string key, bool value) => this.values[key] = value;
        public bool GetBoolean(string key) => this.Read(key, false);
        public bool GetBoolean(string key, bool defaultValue) => this.Read(key, defaultValue);
    }

    /// <summary>The device the stand-in claims to be: a physical Android 13 phone.</summary>
    public static class Build
    {
        public static string Device { get; } = "standin";
        public static string Model { get; } = "Android stand-in";
        public static string Manufacturer { get; } = "Stand-in";
        public static string Id { get; } = "STANDIN.1";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; } = BuildVersionCodes.Tiramisu;
            public static string Release { get; } = "13";
            public static string Incremental { get; } = "1";
        }
    }

    public enum BuildVersionCodes
    {
        Base = 1,
        Base11 = 2,
        Cupcake = 3,
        Donut = 4,
        Eclair = 5,
        Eclair01 = 6,
        EclairMr1 = 7,
        Froyo = 8,
        Gingerbread = 9,
        GingerbreadMr1 = 10,
        Honeycomb = 11,
        HoneycombMr1 = 12,
        HoneycombMr2 = 13,
        IceCreamSandwich = 14,
        IceCreamSandwichMr1 = 15,
        JellyBean = 16,
        JellyBeanMr1 = 17,
        JellyBeanMr2 = 18,
        Kitkat = 19,
        KitkatWatch = 20,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34,
        CurDevelopment = 10000
    }

    /// <summary>A UUID that can go into a parcel, as used by Bluetooth filters and advertisements.</summary>
    public sealed class ParcelUuid : Java.Lang.Object, IParcelable
    {
        public ParcelUuid(Java.Util.UUID uuid)
        {
            this.Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }

        public static ParcelUuid FromString(string uuid)
        {
            return new ParcelUuid(Java.Util.UUID.FromString(uuid));
        }

        public override bool Equals(object obj)
        {
            return obj is ParcelUuid other && Equals(other.Uuid, this.Uuid);
        }

        public override int GetHashCode()
        {
            return this.Uuid?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return this.Uuid?.ToString();
        }
    }

    /// <summary>android.os.Environment: the app only names it.</summary>
    public class Environment : Java.Lang.Object
    {
    }
}
