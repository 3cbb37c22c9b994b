// Stand-in for Mono.Android's Android.Content.Res and the framework's Android.Resource ids.
// Resource ids come from the app's generated ResourceConstant class; layouts and values are read
// from the app assembly's embedded res/ files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android
{
    /// <summary>The framework resources that the app names.</summary>
    public static class Resource
    {
        public static class Attribute
        {
            public const int StatePressed = 0x010100a7;
            public const int StateFocused = 0x0101009c;
            public const int StateActivated = 0x010102fe;
            public const int SelectableItemBackground = 0x0101030e;
            public const int ActivatedBackgroundIndicator = 0x010102fd;
        }
        public static class Color { public const int Transparent = 0x0106000d; }
        public static class Id
        {
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
        }
        public static class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleListItem2 = 0x01090004;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }
        public static class Style
        {
            public const int TextAppearanceLarge = 0x01030042;
            public const int TextAppearanceMedium = 0x01030044;
            public const int TextAppearanceSmall = 0x01030046;
        }
    }
}

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        const string Android = "xmlns:android=\"http://schemas.android.com/apk/res/android\"";
        static readonly Dictionary<int, string> frameworkLayouts = new()
        {
            [global::Android.Resource.Layout.SimpleListItem1] = $"<TextView {Android} android:id=\"@android:id/text1\"/>",
            [global::Android.Resource.Layout.SimpleListItem2] = $"<TwoLineListItem {Android}><TextView android:id=\"@android:id/text1\"/><TextView android:id=\"@android:id/text2\"/></TwoLineListItem>",
            [global::Android.Resource.Layout.SimpleSpinnerItem] = $"<TextView {Android} android:id=\"@android:id/text1\"/>",
            [global::Android.Resource.Layout.SimpleSpinnerDropDownItem] = $"<CheckedTextView {Android} android:id=\"@android:id/text1\"/>",
        };

        Dictionary<int, (string type, string name)> byId;
        Dictionary<(string type, string name), int> byName;
        Dictionary<(string type, string name), XElement> values;
        Assembly app;

        static readonly Dictionary<string, string> typeNames = new()
        {
            ["Animation"] = "anim", ["Attribute"] = "attr", ["Color"] = "color", ["Drawable"] = "drawable", ["Id"] = "id",
            ["Layout"] = "layout", ["Mipmap"] = "mipmap", ["Raw"] = "raw", ["String"] = "string", ["Style"] = "style",
            ["Xml"] = "xml", ["Array"] = "array", ["Dimension"] = "dimen", ["Boolean"] = "bool", ["Integer"] = "integer",
        };

        void Load()
        {
            if (byId != null && app == Host.App) return;
            app = Host.App;
            byId = new(); byName = new(); values = new();
            foreach (var t in typeof(global::Android.Resource).GetNestedTypes())
                foreach (var f in t.GetFields())
                    Add(typeNames[t.Name], f.Name, (int)f.GetRawConstantValue(), "android:");
            var constants = app?.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant");
            if (constants == null) return;
            foreach (var t in constants.GetNestedTypes())
                if (typeNames.TryGetValue(t.Name, out var type))
                    foreach (var f in t.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                        Add(type, f.Name, (int)f.GetRawConstantValue(), "");
            foreach (var name in app.GetManifestResourceNames().Where(n => n.StartsWith("res/values") && n.EndsWith(".xml")))
                using (var s = app.GetManifestResourceStream(name))
                    foreach (var e in XDocument.Load(s).Root.Elements())
                    {
                        var type = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                        if (type == "string-array" || type == "integer-array") type = "array";
                        var n = (string)e.Attribute("name");
                        if (n != null) values[(type, n.Replace('.', '_'))] = e;
                    }
        }

        void Add(string type, string name, int id, string prefix)
        {
            byId.TryAdd(id, (type, prefix + name));
            byName[(type, prefix + name)] = id;
            // Layouts name framework ids as Android does, in lower case (@android:id/text1 is Resource.Id.Text1).
            if (prefix != "") byName.TryAdd((type, prefix + name.ToLowerInvariant()), id);
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            Load();
            if (name.Contains(':')) name = name.Substring(name.IndexOf(':') + 1);
            var prefix = name.StartsWith("android:") || defPackage == "android" ? "android:" : "";
            if (name.Contains('/')) { defType = name.Substring(0, name.IndexOf('/')); name = name.Substring(name.IndexOf('/') + 1); }
            return byName.TryGetValue((defType, prefix + name), out var id) ? id
                : defPackage == null && byName.TryGetValue((defType, "android:" + name), out id) ? id : 0;
        }

        public string GetResourceEntryName(int id)
        {
            Load();
            if (!byId.TryGetValue(id, out var r)) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return r.name.Replace("android:", "");
        }

        public string GetResourceTypeName(int id) { Load(); return byId.TryGetValue(id, out var r) ? r.type : throw new NotFoundException("Resource ID #0x" + id.ToString("x")); }
        public string GetResourceName(int id) { Load(); return byId.TryGetValue(id, out var r) ? (r.name.StartsWith("android:") ? "android:" + r.type + "/" + r.name[8..] : Host.PackageName + ":" + r.type + "/" + r.name) : throw new NotFoundException("Resource ID #0x" + id.ToString("x")); }

        /// <summary>Name of an id resource, for the host's screen dump; null when it has none.</summary>
        public string IdName(int id) { Load(); return byId.TryGetValue(id, out var r) && r.type == "id" ? r.name : null; }

        XElement Value(int id)
        {
            Load();
            if (!byId.TryGetValue(id, out var r) || !values.TryGetValue(r, out var e))
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return e;
        }

        /// <summary>Follows @type/name references to the final value text.</summary>
        string Resolve(string text)
        {
            for (int i = 0; i < 10 && text != null && text.StartsWith("@"); i++)
            {
                var id = GetIdentifier(text.Substring(1), null, null);
                text = id == 0 ? null : Value(id).Value.Trim();
            }
            return text;
        }

        public string GetString(int id) => id == 0 ? throw new NotFoundException("Resource ID #0x0") : Resolve(Value(id).Value).Replace("\\'", "'").Replace("\\n", "\n");
        /// <summary>
        /// The arguments fill .NET composite placeholders such as {0} through string.Format, unlike
        /// Android, which formats with Java specifiers such as %s and %d.
        /// </summary>
        public string GetString(int id, params Java.Lang.Object[] args) => string.Format(GetString(id), args.Select(Java.Lang.Object.ToValue).ToArray());
        public string GetText(int id) => GetString(id);
        public string[] GetStringArray(int id) => Value(id).Elements("item").Select(x => Resolve(x.Value)).ToArray();
        public int GetInteger(int id) => int.Parse(Resolve(Value(id).Value));
        public bool GetBoolean(int id) => bool.Parse(Resolve(Value(id).Value));

        public int GetColorValue(int id)
        {
            if (id == global::Android.Resource.Color.Transparent) return 0;
            var text = Resolve(Value(id).Value.Trim()).TrimStart('#');
            if (text.Length == 3) text = string.Concat(text.Select(c => $"{c}{c}"));
            if (text.Length == 6) text = "ff" + text;
            return (int)Convert.ToUInt32(text, 16);
        }

        public global::Android.Graphics.Color GetColor(int id) => new global::Android.Graphics.Color(GetColorValue(id));
        /// <summary>
        /// The theme argument is ignored in this stub, while Android uses the theme to resolve
        /// attribute references inside the colour resource.
        /// </summary>
        public global::Android.Graphics.Color GetColor(int id, Theme theme) => GetColor(id);
        /// <summary>
        /// This always gives a list with one colour for every state, read as a plain colour.
        /// Android also loads selector resources that hold a separate colour for each state.
        /// </summary>
        public ColorStateList GetColorStateList(int id) => ColorStateList.ValueOf(GetColor(id));
        public ColorStateList GetColorStateList(int id, Theme theme) => GetColorStateList(id);

        /// <summary>Art is a blank placeholder: a colour drawable of the declared colour, else transparent.</summary>
        public global::Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            Load();
            // The framework's own drawables (package 0x01, e.g. a theme's selectable background) are on every phone.
            if (!byId.ContainsKey(id) && id >> 24 != 0x01) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            int color = 0;
            try { color = GetColorValue(id); } catch (Exception) { }
            return new global::Android.Graphics.Drawables.ColorDrawable(new global::Android.Graphics.Color(color)) { ResourceId = id };
        }
        public global::Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);

        public XDocument GetLayout(int id)
        {
            if (frameworkLayouts.TryGetValue(id, out var xml)) return XDocument.Parse(xml);
            Load();
            if (!byId.TryGetValue(id, out var r) || r.type != "layout") throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return XDocument.Load(OpenRaw("layout", r.name) ?? throw new NotFoundException("res/layout/" + r.name + ".xml"));
        }

        Stream OpenRaw(string folder, string name)
        {
            var resource = app.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith($"res/{folder}/{name}."));
            return resource == null ? null : app.GetManifestResourceStream(resource);
        }

        public Stream OpenRawResource(int id) { Load(); return byId.TryGetValue(id, out var r) ? OpenRaw(r.type, r.name) ?? Stream.Null : throw new NotFoundException("Resource ID #0x" + id.ToString("x")); }

        public Configuration Configuration { get; } = new Configuration();
        public global::Android.Util.DisplayMetrics DisplayMetrics { get; } = new global::Android.Util.DisplayMetrics();
        /// <summary>
        /// Only a non-null locale is copied in this stub. The metrics and the other configuration
        /// fields are ignored, while Android applies the whole configuration and the display
        /// metrics.
        /// </summary>
        public void UpdateConfiguration(Configuration config, global::Android.Util.DisplayMetrics metrics) { if (config?.Locale != null) Configuration.Locale = config.Locale; }

        public partial class Theme : Java.Lang.Object
        {
            /// <summary>
            /// This always reports success and gives back the attribute id itself as both
            /// ResourceId and Data. Android instead looks up the value the theme sets for that
            /// attribute and returns false when the theme does not define it.
            /// </summary>
            public bool ResolveAttribute(int resid, global::Android.Util.TypedValue outValue, bool resolveRefs) { outValue.ResourceId = resid; outValue.Data = resid; return true; }
        }

        public partial class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }
    }

    public partial class Configuration : Java.Lang.Object
    {
        public Configuration() { }
        /// <summary>
        /// Only Locale and Orientation are copied, so UiMode and FontScale go back to their
        /// defaults. Android's copy constructor copies every field.
        /// </summary>
        public Configuration(Configuration other) { Locale = other.Locale; Orientation = other.Orientation; }
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public int UiMode { get; set; }
        public float FontScale { get; set; } = 1;
    }

    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public partial class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors) { States = states; Colors = colors; }
        public int[][] States { get; }
        public int[] Colors { get; }
        public int DefaultColor => Colors.LastOrDefault();
        public static ColorStateList ValueOf(global::Android.Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });
    }
}
