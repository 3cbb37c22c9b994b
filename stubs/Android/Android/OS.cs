// Stand-in for Mono.Android's Android.OS: bundles of extras, build facts and the UI thread's message loop.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public partial class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> values = new();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var x in other.values) values[x.Key] = x.Value; }

        public bool IsEmpty => values.Count == 0;
        public int Size() => values.Count;
        public ICollection<string> KeySet() => values.Keys;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();
        public void PutAll(Bundle other) { foreach (var x in other.values) values[x.Key] = x.Value; }
        public Java.Lang.Object Get(string key) => Java.Lang.Object.FromValue(values.GetValueOrDefault(key));

        internal T Read<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutDouble(string key, double value) => values[key] = value;
        public void PutFloat(string key, float value) => values[key] = value;
        public void PutStringArray(string key, string[] value) => values[key] = value;
        public void PutIntArray(string key, int[] value) => values[key] = value;
        public void PutBundle(string key, Bundle value) => values[key] = value;
        public void PutSerializable(string key, Java.Lang.Object value) => values[key] = value;
        public void PutStringArrayList(string key, IList<string> value) => values[key] = value;

        public string GetString(string key) => Read<string>(key, null);
        public string GetString(string key, string defaultValue) => Read(key, defaultValue);
        public int GetInt(string key) => Read(key, 0);
        public int GetInt(string key, int defaultValue) => Read(key, defaultValue);
        public long GetLong(string key) => Read(key, 0L);
        public long GetLong(string key, long defaultValue) => Read(key, defaultValue);
        public bool GetBoolean(string key) => Read(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Read(key, defaultValue);
        public double GetDouble(string key) => Read(key, 0d);
        public float GetFloat(string key) => Read(key, 0f);
        public string[] GetStringArray(string key) => Read<string[]>(key, null);
        public int[] GetIntArray(string key) => Read<int[]>(key, null);
        public Bundle GetBundle(string key) => Read<Bundle>(key, null);
        public IList<string> GetStringArrayList(string key) => Read<IList<string>>(key, null);
    }

    public enum BuildVersionCodes
    {
        Base = 1, Donut = 4, Eclair = 5, Froyo = 8, Gingerbread = 9, Honeycomb = 11, IceCreamSandwich = 14,
        JellyBean = 16, JellyBeanMr1 = 17, JellyBeanMr2 = 18, Kitkat = 19, KitkatWatch = 20, Lollipop = 21,
        LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31,
        SV2 = 32, Tiramisu = 33, UpsideDownCake = 34, VanillaIceCream = 35
    }

    public static class Build
    {
        /// <summary>
        /// Model, Brand and Manufacturer all give the same fixed text here, while Android reports
        /// the device's own values.
        /// </summary>
        public static string Model => "Stand-in";
        public static string Brand => "Stand-in";
        public static string Manufacturer => "Stand-in";

        public static class VERSION
        {
            /// <summary>The Android version the stand-in host plays; the host may set another.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
            /// <summary>
            /// Release is derived from SdkInt here, so Tiramisu (33) gives "13", while Android
            /// reads Release from the build itself rather than computing it.
            /// </summary>
            public static string Release => ((int)SdkInt - 20).ToString();
        }
    }

    public interface IBinder { }

    public partial class Binder : Java.Lang.Object, IBinder { }

    public interface IParcelable { }
}
