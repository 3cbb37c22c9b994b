// Stand-in for Mono.Android's Android.Content: contexts, intents and shared preferences.
// Preferences persist to a file in the host's app data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Mimics Android contexts, intents, component names and shared preferences over a host that
    /// stores files under its data folder and keeps services and receivers in lists; preferences
    /// are cached per file path and written back as an XML map on each commit.
    /// </summary>
    public enum FileCreationMode { Private = 0, Append = 32768, WorldReadable = 1, WorldWriteable = 2, MultiProcess = 4 }

    public partial class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";
        public const string TelecomService = "telecom";
        public const string BluetoothService = "bluetooth";
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";
        public const string AccountService = "account";
        public const string RoleService = "role";
        public const string AudioService = "audio";
        public const string VibratorService = "vibrator";
        public const string LayoutInflaterService = "layout_inflater";
        public const string WindowService = "window";
        public const string ClipboardService = "clipboard";
        public const string DownloadService = "download";
        public const string PowerService = "power";

        public virtual string PackageName => Host.PackageName;
        public virtual Res.Resources Resources => Res.Resources.System;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;
        public virtual Res.Resources.Theme Theme => new Res.Resources.Theme();
        public virtual Views.LayoutInflater LayoutInflater => new Views.LayoutInflater(this);
        public virtual Java.IO.File FilesDir => Dir("files");
        public virtual Java.IO.File CacheDir => Dir("cache");
        public virtual Java.IO.File DataDir => Dir("");
        public virtual Java.IO.File ExternalCacheDir => Dir("external/cache");
        public virtual Java.IO.File GetExternalFilesDir(string type) => Dir("external/files" + (type == null ? "" : "/" + type));
        public virtual Java.IO.File GetDir(string name, FileCreationMode mode) => Dir("app_" + name);

        static Java.IO.File Dir(string path)
        {
            var dir = Path.Combine(Host.DataDir, path);
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] args) => string.Format(Resources.GetString(resId), args.Select(Java.Lang.Object.ToValue).ToArray());
        /// <summary>
        /// The mode is ignored in this stub, while recent Android releases throw a
        /// SecurityException for the world-readable and world-writeable modes.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent, (int?)null);
        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual ComponentName StartService(Intent intent) => Host.StartService(intent);
        public virtual ComponentName StartForegroundService(Intent intent) => Host.StartService(intent);
        /// <summary>
        /// Always returns true in this stub, while Android returns false when no matching service
        /// was running.
        /// </summary>
        public virtual bool StopService(Intent intent) { Host.Services.RemoveAll(x => x.Intent.Component == intent.Component); return true; }
        public virtual void SendBroadcast(Intent intent) => Host.SendBroadcast(intent);
        /// <summary>
        /// Always returns null in this stub, while Android returns the first matching sticky
        /// broadcast if one exists.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Host.Receivers.Add((receiver, filter)); return null; }
        /// <summary>
        /// The flags are ignored in this stub.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ReceiverFlags flags) => RegisterReceiver(receiver, filter);
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Host.Receivers.RemoveAll(x => x.receiver == receiver);
        public virtual Java.Lang.Object GetSystemService(string name) => Host.GetSystemService(name);
        public virtual PM.Permission CheckSelfPermission(string permission) => Host.Granted(permission) ? PM.Permission.Granted : PM.Permission.Denied;
        /// <summary>
        /// Returns this same context unchanged, while Android returns a new context with the given
        /// configuration applied.
        /// </summary>
        public virtual Context CreateConfigurationContext(Res.Configuration configuration) => this;
    }

    public enum ReceiverFlags { Exported = 2, NotExported = 4, VisibleToInstantApps = 1 }

    public partial class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context context) { BaseContext = context; }
        public Context BaseContext { get; }
    }

    public partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) { Type = type; }
        /// <summary>
        /// The package is dropped, and Equals below compares only class names, while Android's
        /// ComponentName compares both package and class.
        /// </summary>
        public ComponentName(string package, string className) { ClassName = className; }
        public Type Type { get; }
        public string ClassName { get => Type?.FullName ?? className; private set => className = value; }
        string className;
        public override bool Equals(object obj) => obj is ComponentName c && c.ClassName == ClassName;
        public override int GetHashCode() => ClassName?.GetHashCode() ?? 0;
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000, NewTask = 0x10000000, ClearTask = 0x00008000, SingleTop = 0x20000000,
        NoHistory = 0x40000000, ReorderToFront = 0x00020000, GrantReadUriPermission = 1, GrantWriteUriPermission = 2,
        NoAnimation = 0x00010000, ExcludeFromRecents = 0x00800000, BroughtToFront = 0x00400000
    }

    public partial class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionInstallPackage = "android.intent.action.INSTALL_PACKAGE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraPhoneNumber = "android.intent.extra.PHONE_NUMBER";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = new ComponentName(context, type); }
        /// <summary>
        /// ClipData is not copied in this stub, while Android's copy constructor copies it too.
        /// </summary>
        public Intent(Intent other)
        {
            Action = other.Action; Data = other.Data; Type = other.Type; Component = other.Component; Flags = other.Flags;
            extras = other.extras == null ? null : new Bundle(other.extras);
            Categories = new List<string>(other.Categories);
        }

        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public List<string> Categories { get; } = new();
        public ClipData ClipData { get; set; }
        Bundle extras;
        public Bundle Extras => extras;
        Bundle Bag => extras ??= new Bundle();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetClass(Context context, Type type) { Component = new ComponentName(context, type); return this; }
        /// <summary>
        /// Ignored in this stub, while Android limits the intent to components of that package.
        /// </summary>
        public Intent SetPackage(string package) => this;
        public Intent SetComponent(ComponentName component) { Component = component; return this; }

        public Intent PutExtra(string name, string value) { Bag.values[name] = value; return this; }
        public Intent PutExtra(string name, int value) { Bag.values[name] = value; return this; }
        public Intent PutExtra(string name, long value) { Bag.values[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Bag.values[name] = value; return this; }
        public Intent PutExtra(string name, double value) { Bag.values[name] = value; return this; }
        public Intent PutExtra(string name, float value) { Bag.values[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { Bag.values[name] = value; return this; }
        public Intent PutExtra(string name, int[] value) { Bag.values[name] = value; return this; }
        public Intent PutExtra(string name, Bundle value) { Bag.values[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { Bag.values[name] = value; return this; }
        public Intent PutExtras(Bundle extras) { Bag.PutAll(extras); return this; }
        public Intent PutStringArrayListExtra(string name, IList<string> value) { Bag.values[name] = value; return this; }
        public void RemoveExtra(string name) => extras?.Remove(name);
        public bool HasExtra(string name) => extras != null && extras.ContainsKey(name);

        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.Read(name, defaultValue);
        public string[] GetStringArrayExtra(string name) => extras?.GetStringArray(name);
        public int[] GetIntArrayExtra(string name) => extras?.GetIntArray(name);
        public Bundle GetBundleExtra(string name) => extras?.GetBundle(name);
        public IList<string> GetStringArrayListExtra(string name) => extras?.GetStringArrayList(name);
        public T GetParcelableExtra<T>(string name) where T : class => extras?.Read<T>(name, null);
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.Get(name);

        /// <summary>
        /// Returns the target itself, while Android wraps it in a new chooser intent that carries
        /// the target as an extra.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => target;

        public override string ToString() => $"Intent {{ act={Action} dat={Data} typ={Type} cmp={Component?.ClassName} }}";
    }

    /// <summary>Several items handed back at once (a multiple file pick).</summary>
    public partial class ClipData : Java.Lang.Object
    {
        readonly List<Item> items = new();
        public ClipData(params Net.Uri[] uris) { foreach (var u in uris) items.Add(new Item(u)); }
        public int ItemCount => items.Count;
        public Item GetItemAt(int index) => items[index];
        public partial class Item : Java.Lang.Object
        {
            public Item(Net.Uri uri) { Uri = uri; }
            public Net.Uri Uri { get; }
        }
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }
    public interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface dialog); }
    public interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface dialog); }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    /// <summary>Preferences kept in memory and written to DataDir/shared_prefs/NAME.xml on each commit.</summary>
    public sealed partial class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new();
        readonly string file;
        readonly Dictionary<string, object> values = new();
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new();

        SharedPreferences(string file)
        {
            this.file = file;
            if (!File.Exists(file)) return;
            foreach (var e in XDocument.Load(file).Root.Elements())
            {
                string key = (string)e.Attribute("name"), v = (string)e.Attribute("value") ?? e.Value;
                values[key] = e.Name.LocalName switch
                {
                    "int" => int.Parse(v), "long" => long.Parse(v), "boolean" => bool.Parse(v),
                    "float" => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture),
                    "set" => e.Elements().Select(x => x.Value).ToList(),
                    _ => (object)v
                };
            }
        }

        public static SharedPreferences Open(string name)
        {
            var file = Path.Combine(Host.DataDir, "shared_prefs", name + ".xml");
            lock (open)
            {
                if (!open.TryGetValue(file, out var p)) open[file] = p = new SharedPreferences(file);
                return p;
            }
        }

        internal static void ForgetAll() { lock (open) open.Clear(); }

        /// <summary>
        /// A stored value of another type gives the default here, while Android throws a
        /// ClassCastException.
        /// </summary>
        T Get<T>(string key, T defValue) => values.TryGetValue(key, out var v) && v is T t ? t : defValue;
        public IDictionary<string, object> All => new Dictionary<string, object>(values);
        public bool Contains(string key) => values.ContainsKey(key);
        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public float GetFloat(string key, float defValue) => Get(key, defValue);
        public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => Get<List<string>>(key, null) ?? defValues;
        public ISharedPreferencesEditor Edit() => new Editor(this);
        /// <summary>
        /// Listeners are held strongly here, while Android keeps only weak references to them.
        /// </summary>
        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) => listeners.Add(listener);
        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) => listeners.Remove(listener);

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var root = new XElement("map", values.Select(x => x.Value switch
            {
                int i => new XElement("int", new XAttribute("name", x.Key), new XAttribute("value", i)),
                long l => new XElement("long", new XAttribute("name", x.Key), new XAttribute("value", l)),
                bool b => new XElement("boolean", new XAttribute("name", x.Key), new XAttribute("value", b)),
                float f => new XElement("float", new XAttribute("name", x.Key), new XAttribute("value", f.ToString(System.Globalization.CultureInfo.InvariantCulture))),
                List<string> s => new XElement("set", new XAttribute("name", x.Key), s.Select(v => new XElement("string", v))),
                _ => new XElement("string", new XAttribute("name", x.Key), x.Value?.ToString())
            }));
            new XDocument(root).Save(file);
        }

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences owner;
            readonly Dictionary<string, object> changes = new();
            bool clear;
            public Editor(SharedPreferences owner) { this.owner = owner; }
            ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values?.ToList());
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { clear = true; return this; }
            public bool Commit()
            {
                if (clear) owner.values.Clear();
                foreach (var x in changes)
                    if (x.Value == null) owner.values.Remove(x.Key); else owner.values[x.Key] = x.Value;
                owner.Save();
                // Every edited key is reported, even one whose value did not change, while Android
                // reports only keys whose values actually changed.
                foreach (var key in changes.Keys)
                    foreach (var l in owner.listeners.ToList()) l.OnSharedPreferenceChanged(owner, key);
                return true;
            }
            /// <summary>
            /// Writes to disk synchronously, while Android updates memory at once and writes the
            /// file in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }

    public partial class IntentFilter : Java.Lang.Object
    {
        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }
        public List<string> Actions { get; } = new();
        public void AddAction(string action) => Actions.Add(action);
        public bool HasAction(string action) => Actions.Contains(action);
    }

    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
