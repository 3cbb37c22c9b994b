// Stand-in for AndroidX.Preference: preferences persisted to the default shared preferences, and a
// PreferenceFragmentCompat that shows one row per preference (tagged with its key) for the host,
// which edits them through the same change listeners as a user would (UserInput, Edit, Choose, Toggle).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace AndroidX.Preference
{
    public partial class PreferenceManager : Java.Lang.Object
    {
        PreferenceScreen screen;
        internal Action HierarchyChanged;

        internal PreferenceManager(Context context) { Context = context; }
        public Context Context { get; }
        public string SharedPreferencesName { get; set; } = DefaultName;
        public ISharedPreferences SharedPreferences => Android.Content.SharedPreferences.Open(SharedPreferencesName);
        public PreferenceScreen PreferenceScreen => screen;
        internal bool SetPreferences(PreferenceScreen value) { if (value == screen) return false; screen = value; return true; }

        public PreferenceScreen CreatePreferenceScreen(Context context)
        {
            var s = new PreferenceScreen(context);
            s.OnAttachedToHierarchy(this);
            return s;
        }

        public Preference FindPreference(string key) => screen?.FindPreference(key);

        /// <summary>The app's default preferences, PACKAGE_preferences (the same file Android.Preferences uses).</summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => Android.Content.SharedPreferences.Open(DefaultName);
        public static string GetDefaultSharedPreferencesName(Context context) => DefaultName;
        static string DefaultName => Android.Host.PackageName + "_preferences";
    }

    public partial class Preference : Java.Lang.Object
    {
        Java.Lang.Object defaultValue;

        public Preference(Context context) { Context = context; }
        /// <summary>
        /// The attributes are ignored here, while AndroidX reads the key, title, summary and other
        /// values from them.
        /// </summary>
        public Preference(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public string Key { get; set; }
        public string Title { get; set; }
        public virtual string Summary { get; set; }
        /// <summary>
        /// This is only the preference's own flag. A disabled group does not disable its members
        /// here, while AndroidX's IsEnabled also depends on the parent and on any dependency
        /// preference.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public bool Persistent { get; set; } = true;
        public bool IconSpaceReserved { get; set; }
        public PreferenceManager PreferenceManager { get; private set; }
        public PreferenceGroup Parent { get; internal set; }
        public ISharedPreferences SharedPreferences => PreferenceManager?.SharedPreferences;
        public void SetDefaultValue(Java.Lang.Object value) => defaultValue = value;

        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;
        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        public virtual void OnBindViewHolder(PreferenceViewHolder holder) { }

        internal virtual void OnAttachedToHierarchy(PreferenceManager manager)
        {
            PreferenceManager = manager;
            if (ShouldPersist && SharedPreferences.Contains(Key)) OnSetInitialValue(null);
            else if (defaultValue != null) OnSetInitialValue(defaultValue);
        }

        protected virtual void OnSetInitialValue(Java.Lang.Object defaultValue) { }
        protected virtual void OnClick() { }

        protected bool ShouldPersist => PreferenceManager != null && Persistent && !string.IsNullOrEmpty(Key);
        protected string GetPersistedString(string defaultReturnValue) => ShouldPersist ? SharedPreferences.GetString(Key, defaultReturnValue) : defaultReturnValue;
        protected bool GetPersistedBoolean(bool defaultReturnValue) => ShouldPersist ? SharedPreferences.GetBoolean(Key, defaultReturnValue) : defaultReturnValue;
        protected bool PersistString(string value)
        {
            if (!ShouldPersist) return false;
            if (value == GetPersistedString(null)) return true; // already there: no change to report
            SharedPreferences.Edit().PutString(Key, value).Apply();
            return true;
        }
        protected bool PersistBoolean(bool value)
        {
            if (!ShouldPersist) return false;
            if (SharedPreferences.Contains(Key) && value == GetPersistedBoolean(!value)) return true;
            SharedPreferences.Edit().PutBoolean(Key, value).Apply();
            return true;
        }

        /// <summary>Asks the change listeners whether the user's new value may be kept.</summary>
        public bool CallChangeListener(Java.Lang.Object newValue)
        {
            if (PreferenceChange == null) return true;
            var e = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange(this, e);
            return e.Handled;
        }

        /// <summary>The user's tap on this preference's row.</summary>
        public void PerformClick()
        {
            // Only OnClick and the click listeners run here. When no listener handles the click,
            // AndroidX also passes it to the fragment's preference-tree click handling and then
            // starts the preference's intent.
            if (!Enabled || !Selectable) return;
            OnClick();
            PreferenceClick?.Invoke(this, new PreferenceClickEventArgs(true, this));
        }

        /// <summary>The user's entry of a value as text (typed text, a list entry or value, true/false), through the change listeners.</summary>
        public virtual bool UserInput(string value) => false;

        /// <summary>What the row shows: the title and the summary.</summary>
        public virtual string DescribeState() => Title + (string.IsNullOrEmpty(Summary) ? "" : ": " + Summary);

        public partial class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue) { Handled = handled; Preference = preference; NewValue = newValue; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
            public Java.Lang.Object NewValue { get; }
        }

        public partial class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference) { Handled = handled; Preference = preference; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
        }
    }

    public abstract partial class PreferenceGroup : Preference
    {
        readonly List<Preference> preferences = new();
        protected PreferenceGroup(Context context) : base(context) { }

        public int PreferenceCount => preferences.Count;
        public Preference GetPreference(int index) => preferences[index];

        public bool AddPreference(Preference preference)
        {
            if (preferences.Contains(preference)) return true;
            preferences.Add(preference);
            preference.Parent = this;
            if (PreferenceManager != null)
            {
                preference.OnAttachedToHierarchy(PreferenceManager);
                PreferenceManager.HierarchyChanged?.Invoke();
            }
            return true;
        }

        public bool RemovePreference(Preference preference)
        {
            if (!preferences.Remove(preference)) return false;
            preference.Parent = null;
            PreferenceManager?.HierarchyChanged?.Invoke();
            return true;
        }

        public Preference FindPreference(string key)
        {
            // A null key is not rejected here, so it finds this group or the first member without
            // a key, while AndroidX throws for a null key.
            if (key == Key) return this;
            foreach (var p in preferences)
            {
                if (p.Key == key) return p;
                if (p is PreferenceGroup g && g.FindPreference(key) is { } found) return found;
            }
            return null;
        }

        internal override void OnAttachedToHierarchy(PreferenceManager manager)
        {
            base.OnAttachedToHierarchy(manager);
            foreach (var p in preferences) p.OnAttachedToHierarchy(manager);
        }

        internal IEnumerable<Preference> Descendants() =>
            preferences.SelectMany(p => p is PreferenceGroup g ? new[] { p }.Concat(g.Descendants()) : new[] { p });
    }

    public sealed partial class PreferenceScreen : PreferenceGroup
    {
        internal PreferenceScreen(Context context) : base(context) { }
        public override string DescribeState() => null;
    }

    public abstract partial class DialogPreference : Preference
    {
        protected DialogPreference(Context context) : base(context) { }
        public string DialogTitle { get; set; }
    }

    public partial class EditTextPreference : DialogPreference
    {
        static readonly Type editTextType = typeof(View).Assembly.GetType("Android.Widget.EditText");
        string text;

        public EditTextPreference(Context context) : base(context) { }

        public string Text { get => text; set { text = value; PersistString(value); } }
        protected override void OnSetInitialValue(Java.Lang.Object defaultValue) => Text = GetPersistedString(defaultValue?.ToString());

        /// <summary>Raised with the dialog's edit box before the user types into it.</summary>
        public event EventHandler<BindEditTextEventArgs> BindEditText;

        /// <summary>The user's edit dialog: the box is bound, the text typed and OK pressed.</summary>
        public bool Edit(string newText)
        {
            if (!Enabled) return false;
            if (BindEditText != null && editTextType != null)
            {
                var box = (View)Activator.CreateInstance(editTextType, Context);
                if (editTextType.GetProperty("Text")?.PropertyType == typeof(string)) editTextType.GetProperty("Text").SetValue(box, Text);
                BindEditText(this, new BindEditTextEventArgs(box));
            }
            if (!CallChangeListener(newText)) return false;
            Text = newText;
            return true;
        }

        public override bool UserInput(string value) => Edit(value);
        public override string DescribeState() => Title + ": " + (Summary ?? Text);

        public partial class BindEditTextEventArgs : EventArgs
        {
            public BindEditTextEventArgs(View p0) { P0 = p0; }
            public View P0 { get; }
        }
    }

    public partial class ListPreference : DialogPreference
    {
        string[] entries, entryValues;
        string value;

        public ListPreference(Context context) : base(context) { }

        public void SetEntries(string[] entries) => this.entries = entries;
        public string[] GetEntries() => entries;
        public void SetEntryValues(string[] entryValues) => this.entryValues = entryValues;
        public string[] GetEntryValues() => entryValues;

        public string Value { get => value; set { this.value = value; PersistString(value); } }
        protected override void OnSetInitialValue(Java.Lang.Object defaultValue) => Value = GetPersistedString(defaultValue?.ToString());
        public int FindIndexOfValue(string value) => value == null || entryValues == null ? -1 : Array.LastIndexOf(entryValues, value);
        public string Entry => FindIndexOfValue(value) is var i && i >= 0 && entries != null && i < entries.Length ? entries[i] : null;
        /// <summary>
        /// With no entry values set, this throws here, while AndroidX does nothing.
        /// </summary>
        public void SetValueIndex(int index) => Value = entryValues[index];

        /// <summary>A summary with %s shows the chosen entry.</summary>
        public override string Summary { get => base.Summary?.Replace("%s", Entry ?? ""); set => base.Summary = value; }

        /// <summary>The user's pick from the list (by value or by entry text), then OK.</summary>
        public bool Choose(string valueOrEntry)
        {
            if (!Enabled) return false;
            var index = FindIndexOfValue(valueOrEntry);
            if (index < 0 && entries != null) index = Array.IndexOf(entries, valueOrEntry);
            if (index < 0 || entryValues == null || index >= entryValues.Length) return false;
            var chosen = entryValues[index];
            if (!CallChangeListener(chosen)) return false;
            Value = chosen;
            return true;
        }

        public override bool UserInput(string value) => Choose(value);
        public override string DescribeState() => Title + ": " + (Summary ?? Entry);
    }

    public abstract partial class TwoStatePreference : Preference
    {
        bool isChecked, checkedSet;
        protected TwoStatePreference(Context context) : base(context) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value && checkedSet) return;
                isChecked = value; checkedSet = true;
                PersistBoolean(value);
            }
        }

        protected override void OnSetInitialValue(Java.Lang.Object defaultValue) => Checked = GetPersistedBoolean(defaultValue != null && (bool)defaultValue);
        protected override void OnClick()
        {
            bool newValue = !Checked;
            if (CallChangeListener(newValue)) Checked = newValue;
        }

        /// <summary>The user's tap on the check box.</summary>
        public void Toggle() => PerformClick();

        public override bool UserInput(string value)
        {
            bool wanted = value is "1" or "x" or "X" || bool.TryParse(value, out var b) && b;
            if (wanted != Checked) Toggle();
            return Checked == wanted;
        }

        public override string DescribeState() => (Checked ? "[x] " : "[ ] ") + base.DescribeState();
    }

    public partial class CheckBoxPreference : TwoStatePreference
    {
        public CheckBoxPreference(Context context) : base(context) { }
    }

    public partial class PreferenceViewHolder : Java.Lang.Object
    {
        internal PreferenceViewHolder(View itemView) { ItemView = itemView; }
        public View ItemView { get; }
        public bool DividerAllowedAbove { get; set; }
        public bool DividerAllowedBelow { get; set; }
        public View FindViewById(int id) => ItemView.FindViewById(id);
    }

    /// <summary>Shows its preference screen as a list of rows, one per preference.</summary>
    public abstract partial class PreferenceFragmentCompat : global::AndroidX.Fragment.App.Fragment
    {
        public const string ArgPreferenceRoot = "androidx.preference.PreferenceFragmentCompat.PREFERENCE_ROOT";
        PreferenceListView list;

        public PreferenceManager PreferenceManager { get; private set; }
        public PreferenceScreen PreferenceScreen
        {
            get => PreferenceManager?.PreferenceScreen;
            set { if (PreferenceManager.SetPreferences(value)) Bind(); }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            PreferenceManager = new PreferenceManager(RequireContext()) { HierarchyChanged = Bind };
            OnCreatePreferences(savedInstanceState, Arguments?.GetString(ArgPreferenceRoot));
        }

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // AndroidX inflates a layout holding a RecyclerView. Here the view is a plain group
            // with one row per preference, and members of nested groups are listed too.
            list = new PreferenceListView(RequireContext());
            Bind();
            return list;
        }

        public override void OnDestroyView() { list = null; base.OnDestroyView(); }

        public Preference FindPreference(string key) => PreferenceManager?.FindPreference(key);

        /// <summary>The list of rows (a PreferenceView per preference, tagged with its key).</summary>
        public ViewGroup ListView => list;

        /// <summary>Every preference on the screen, groups first then their members.</summary>
        public IEnumerable<Preference> AllPreferences() => PreferenceScreen?.Descendants() ?? Enumerable.Empty<Preference>();

        /// <summary>The user's entry of a value for the preference with this key, through its change listeners.</summary>
        public bool UserInput(string key, string value) => FindPreference(key)?.UserInput(value) ?? false;

        void Bind()
        {
            if (list == null) return;
            list.RemoveAllViews();
            foreach (var p in AllPreferences())
            {
                var row = new PreferenceView(list.Context, p);
                list.AddView(row);
                p.OnBindViewHolder(new PreferenceViewHolder(row));
            }
        }
    }

    /// <summary>The fragment's list: a vertical column of preference rows.</summary>
    public partial class PreferenceListView : ViewGroup
    {
        public PreferenceListView(Context context) : base(context) { }
    }

    /// <summary>One preference's row: shows its title and value; a tap is the user's tap on the preference.</summary>
    public partial class PreferenceView : View
    {
        public PreferenceView(Context context, Preference preference) : base(context) { Preference = preference; Tag = preference.Key; Clickable = true; }
        public Preference Preference { get; }
        public override bool Enabled { get => Preference.Enabled; set => Preference.Enabled = value; }
        public override ViewStates Visibility { get => Preference.Visible ? base.Visibility : ViewStates.Gone; set => base.Visibility = value; }
        public override bool PerformClick() { if (!Enabled) return false; Preference.PerformClick(); return true; }
        public override string DescribeState() => Preference.DescribeState();
    }
}
