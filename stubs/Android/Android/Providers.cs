// Stand-in for Mono.Android's content-provider side of Android.Content: ContentResolver's queries,
// batches and account sync switches, ContentValues, ContentProvider, ContentProviderOperation,
// CursorLoader, the sync adapter base and ContentUris. The phone's own providers (call log,
// contacts, media) are small in-memory tables in Android.Device that the host can fill and read;
// selections are read as simple SQL conditions (column op value, AND, OR, NOT, parentheses, IS NULL).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.Accounts;
using Android.Content;
using Cnt = Android.Content;
using Android.Database;
using Android.OS;
using Uri = Android.Net.Uri;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace Android.Content
{
    public partial class ContentResolver
    {
        public ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            Device.Providers.Query(uri, projection, selection, selectionArgs, sortOrder);
        public Uri Insert(Uri url, ContentValues values) => Device.Providers.Insert(url, values?.values ?? new Row());
        public int Delete(Uri url, string where, string[] selectionArgs) => Device.Providers.Delete(url, where, selectionArgs);
        public int Update(Uri uri, ContentValues values, string where, string[] selectionArgs) => Device.Providers.Update(uri, values?.values ?? new Row(), where, selectionArgs);

        /// <summary>
        /// The authority is ignored and each operation is routed by its own Uri, while Android
        /// hands the whole batch to the single provider of that authority.
        /// </summary>
        public ContentProviderResult[] ApplyBatch(string authority, IList<ContentProviderOperation> operations)
        {
            var results = new ContentProviderResult[operations.Count];
            for (int i = 0; i < operations.Count; i++)
                results[i] = operations[i].Apply(results, i);
            return results;
        }

        // Account sync switches, kept in Device.Sync.
        public static bool MasterSyncAutomatically { get => Device.Sync.MasterAutomatically; set => Device.Sync.MasterAutomatically = value; }
        public static bool GetSyncAutomatically(Account account, string authority) => Device.Sync.Automatic.Contains(Device.Sync.Key(account, authority));
        public static void SetSyncAutomatically(Account account, string authority, bool sync)
        {
            if (sync) Device.Sync.Automatic.Add(Device.Sync.Key(account, authority));
            else Device.Sync.Automatic.Remove(Device.Sync.Key(account, authority));
        }
        public static void AddPeriodicSync(Account account, string authority, Bundle extras, long pollFrequency)
        {
            // Any periodic sync for the account and authority is replaced whatever its extras.
            // Android keys periodic syncs on account, authority and extras, so syncs that differ
            // only in extras coexist there, and its RemovePeriodicSync likewise matches extras.
            RemovePeriodicSync(account, authority, extras);
            Device.Sync.Periodic.Add(new Device.Sync.PeriodicSync(account, authority, extras, pollFrequency));
        }
        public static void RemovePeriodicSync(Account account, string authority, Bundle extras)
        {
            if (account == null) throw new ArgumentException("account must not be null");
            Device.Sync.Periodic.RemoveAll(p => Equals(p.Account, account) && p.Authority == authority);
        }
        /// <summary>
        /// The request is only recorded and no adapter runs, while Android schedules the sync with
        /// the system.
        /// </summary>
        public static void RequestSync(Account account, string authority, Bundle extras) =>
            Device.Sync.Requested.Add(new Device.Sync.PeriodicSync(account, authority, extras, 0));
    }

    public partial class ContentValues : Java.Lang.Object
    {
        /// <summary>
        /// Keys ignore case here, so "Name" and "name" share one entry, while Android's
        /// ContentValues keys are case-sensitive.
        /// </summary>
        internal readonly Row values = new(StringComparer.OrdinalIgnoreCase);
        public ContentValues() { }
        public ContentValues(ContentValues from) { PutAll(from); }

        public void Put(string key, string value) => values[key] = value;
        public void Put(string key, int value) => values[key] = value;
        public void Put(string key, long value) => values[key] = value;
        /// <summary>
        /// Shorts are kept as int, floats as double and booleans as 1 or 0, while Android keeps
        /// Short, Float and Boolean. So Put("a", true) followed by GetAsString("a") gives "1" here
        /// and "true" on Android.
        /// </summary>
        public void Put(string key, short value) => values[key] = (int)value;
        public void Put(string key, double value) => values[key] = value;
        public void Put(string key, float value) => values[key] = (double)value;
        public void Put(string key, bool value) => values[key] = value ? 1 : 0;
        public void Put(string key, byte[] value) => values[key] = value;
        public void PutNull(string key) => values[key] = null;
        public void PutAll(ContentValues other) { foreach (var x in other.values) values[x.Key] = x.Value; }
        public Java.Lang.Object Get(string key) => Java.Lang.Object.FromValue(values.GetValueOrDefault(key));
        public string GetAsString(string key) => Device.Providers.Text(values.GetValueOrDefault(key));
        /// <summary>
        /// Convert.ToInt32 rounds and throws on non-integer text, so 2.7 gives 3 and "x" throws
        /// FormatException. Android's GetAsInteger truncates 2.7 to 2 and returns null for "x".
        /// </summary>
        public Java.Lang.Integer GetAsInteger(string key) => values.GetValueOrDefault(key) is { } v ? new Java.Lang.Integer(Convert.ToInt32(v, CultureInfo.InvariantCulture)) : null;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();
        public int Size() => values.Count;
        public ICollection<string> KeySet() => values.Keys;
        public bool IsEmpty => values.Count == 0;
        public override string ToString() => string.Join(" ", values.Select(x => x.Key + "=" + x.Value));
    }

    public abstract partial class ContentProvider : Java.Lang.Object
    {
        public Context Context => App.Application.Context;
        public abstract bool OnCreate();
        public abstract ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);
        public abstract string GetType(Uri uri);
        public abstract Uri Insert(Uri uri, ContentValues values);
        public abstract int Delete(Uri uri, string selection, string[] selectionArgs);
        public abstract int Update(Uri uri, ContentValues values, string selection, string[] selectionArgs);
    }

    public partial class ContentProviderClient : Java.Lang.Object
    {
        internal ContentProviderClient() { }
    }

    public partial class ContentProviderResult : Java.Lang.Object
    {
        public ContentProviderResult(Uri uri) { Uri = uri; }
        public ContentProviderResult(int count) { Count = count; }
        public Uri Uri { get; }
        public int? Count { get; }
        public override string ToString() => Uri != null ? "ContentProviderResult(uri=" + Uri + ")" : "ContentProviderResult(count=" + Count + ")";
    }

    public partial class ContentProviderOperation : Java.Lang.Object
    {
        enum Kind { Insert, Update, Delete }
        readonly Kind kind;
        readonly Row values = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, int> backReferences = new();
        string selection;
        string[] selectionArgs;

        ContentProviderOperation(Kind kind, Uri uri) { this.kind = kind; Uri = uri; }
        public Uri Uri { get; }
        public bool IsInsert => kind == Kind.Insert;
        public bool IsUpdate => kind == Kind.Update;
        public bool IsDelete => kind == Kind.Delete;

        public static Builder NewInsert(Uri uri) => new Builder(new ContentProviderOperation(Kind.Insert, uri));
        public static Builder NewUpdate(Uri uri) => new Builder(new ContentProviderOperation(Kind.Update, uri));
        public static Builder NewDelete(Uri uri) => new Builder(new ContentProviderOperation(Kind.Delete, uri));

        internal ContentProviderResult Apply(ContentProviderResult[] previous, int index)
        {
            var row = new Row(values, StringComparer.OrdinalIgnoreCase);
            foreach (var b in backReferences)
            {
                if (b.Value >= index) throw new Java.Lang.Exception("Back reference " + b.Value + " is not less than the operation index " + index);
                var r = previous[b.Value];
                row[b.Key] = r.Uri != null ? ContentUris.ParseId(r.Uri) : (long)(r.Count ?? 0);
            }
            return kind switch
            {
                Kind.Insert => new ContentProviderResult(Device.Providers.Insert(Uri, row)),
                Kind.Update => new ContentProviderResult(Device.Providers.Update(Uri, row, selection, selectionArgs)),
                _ => new ContentProviderResult(Device.Providers.Delete(Uri, selection, selectionArgs)),
            };
        }

        public override string ToString() => kind + " " + Uri + " " + string.Join(" ", values.Select(x => x.Key + "=" + x.Value)) + (selection == null ? "" : " where " + selection);

        public partial class Builder : Java.Lang.Object
        {
            readonly ContentProviderOperation op;
            internal Builder(ContentProviderOperation op) { this.op = op; }
            /// <summary>
            /// Values are accepted on any kind of operation and deletes ignore them, while
            /// Android's builder throws IllegalArgumentException when a delete is given values.
            /// </summary>
            public Builder WithValue(string key, Java.Lang.Object value) { op.values[key] = Java.Lang.Object.ToValue(value); return this; }
            public Builder WithValues(ContentValues values) { foreach (var x in values.values) op.values[x.Key] = x.Value; return this; }
            public Builder WithValueBackReference(string key, int previousResult) { op.backReferences[key] = previousResult; return this; }
            /// <summary>
            /// A selection is accepted on any kind of operation and inserts ignore it, while
            /// Android's builder throws IllegalArgumentException when an insert is given a
            /// selection.
            /// </summary>
            public Builder WithSelection(string selection, string[] selectionArgs) { op.selection = selection; op.selectionArgs = selectionArgs; return this; }
            /// <summary>
            /// The flag is dropped, while on Android it marks a point where the provider may commit
            /// and yield its transaction.
            /// </summary>
            public Builder WithYieldAllowed(bool yieldAllowed) => this;
            public ContentProviderOperation Build() => op;
        }
    }

    public partial class CursorLoader : Java.Lang.Object
    {
        public CursorLoader(Context context) { Context = context; }
        public CursorLoader(Context context, Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            Context = context; Uri = uri; Projection = projection; Selection = selection; SelectionArgs = selectionArgs; SortOrder = sortOrder;
        }
        public Context Context { get; }
        public Uri Uri { get; set; }
        public string[] Projection { get; set; }
        public string Selection { get; set; }
        public string[] SelectionArgs { get; set; }
        public string SortOrder { get; set; }
        public Java.Lang.Object LoadInBackground() => (Java.Lang.Object)Context.ContentResolver.Query(Uri, Projection, Selection, SelectionArgs, SortOrder);
    }

    public abstract partial class AbstractThreadedSyncAdapter : Java.Lang.Object
    {
        IBinder binder;
        /// <summary>
        /// autoInitialize, and allowParallelSyncs in the next constructor, are ignored. On Android
        /// they decide whether the adapter marks an account syncable on an initialize request and
        /// whether syncs for different accounts may run at once.
        /// </summary>
        public AbstractThreadedSyncAdapter(Context context, bool autoInitialize) { Context = context; }
        public AbstractThreadedSyncAdapter(Context context, bool autoInitialize, bool allowParallelSyncs) : this(context, autoInitialize) { }
        public Context Context { get; }
        /// <summary>
        /// The binder only carries the adapter for Device.Sync.Perform, while Android's sync
        /// adapter binder receives sync requests from the system and runs each one on a thread of
        /// its own.
        /// </summary>
        public IBinder SyncAdapterBinder => binder ??= new SyncBinder(this);
        public abstract void OnPerformSync(Account account, Bundle extras, string authority, ContentProviderClient provider, SyncResult syncResult);

        internal sealed class SyncBinder : Android.OS.Binder
        {
            internal SyncBinder(AbstractThreadedSyncAdapter adapter) { Adapter = adapter; }
            internal AbstractThreadedSyncAdapter Adapter { get; }
        }
    }

    public partial class SyncResult : Java.Lang.Object
    {
        public bool DatabaseError { get; set; }
        public bool TooManyDeletions { get; set; }
        public bool FullSyncRequested { get; set; }
        public long DelayUntil { get; set; }
        /// <summary>
        /// Only these two flags count here, while Android's HasError also counts the retry flag and
        /// the parse, conflict and I/O exception counts in its stats.
        /// </summary>
        public bool HasError => DatabaseError || TooManyDeletions;
    }

    public static partial class ContentUris
    {
        public static Uri WithAppendedId(Uri contentUri, long id) => Uri.WithAppendedPath(contentUri, id.ToString(CultureInfo.InvariantCulture));
        /// <summary>
        /// Text that is not a number gives -1 here, while Android's ParseId throws
        /// NumberFormatException for it and gives -1 only when the path has no segments.
        /// </summary>
        public static long ParseId(Uri contentUri) => long.TryParse(contentUri.LastPathSegment, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : -1;
    }
}

namespace Android
{
    public static partial class Device
    {
        /// <summary>One table of a provider on the phone: rows of column values, each with its own "_id".</summary>
        public sealed partial class Table
        {
            long next = 1;
            internal Table(string uri, IEnumerable<string> columns) { Uri = uri; Columns = new List<string>(columns); if (!Columns.Contains("_id")) Columns.Insert(0, "_id"); }
            public string Uri { get; }
            /// <summary>The columns a query without projection returns; grows when a row brings new ones.</summary>
            public List<string> Columns { get; }
            public List<Row> Rows { get; } = new();

            /// <summary>Adds a row and returns its new _id.</summary>
            public long Insert(IDictionary<string, object> values)
            {
                var row = new Row(StringComparer.OrdinalIgnoreCase);
                foreach (var c in Columns) row[c] = null;
                foreach (var x in values)
                {
                    row[x.Key] = Java.Lang.Object.ToValue(x.Value);
                    // A column the table has not seen yet is added here, while an SQLite-backed
                    // provider rejects an insert that names an unknown column.
                    if (!Columns.Contains(x.Key, StringComparer.OrdinalIgnoreCase)) Columns.Add(x.Key);
                }
                long id = next++;
                row["_id"] = id;
                Rows.Add(row);
                return id;
            }
            public long Insert(params (string column, object value)[] values) => Insert(values.ToDictionary(x => x.column, x => x.value));
            public Row Find(long id) => Rows.FirstOrDefault(r => Providers.Equal(r["_id"], id));
            public void Clear() { Rows.Clear(); next = 1; }
        }

        /// <summary>The phone's content providers: tables by base URI, the contacts provider, and the app's own providers.</summary>
        public static partial class Providers
        {
            static readonly Dictionary<string, Table> tables = new();
            static readonly Dictionary<string, Cnt.ContentProvider> appProviders = new();

            static Providers() { Host.Reset_ += () => { lock (tables) { tables.Clear(); appProviders.Clear(); } }; }

            /// <summary>The table at a base URI (for example content://media/external/images/media), made on first use.</summary>
            public static Table Table(string uri, params string[] columns)
            {
                lock (tables)
                {
                    if (!tables.TryGetValue(uri, out var t)) tables[uri] = t = new Table(uri, columns);
                    return t;
                }
            }
            public static Table Table(Uri uri, params string[] columns) => Table(uri.ToString(), columns);
            public static IReadOnlyCollection<Table> Tables { get { lock (tables) return tables.Values.ToList(); } }

            // ---- routing ----
            static Cnt.ContentProvider AppProvider(string authority)
            {
                lock (tables)
                {
                    if (appProviders.TryGetValue(authority, out var p)) return p;
                    var type = Host.App?.GetTypes().FirstOrDefault(t => typeof(Cnt.ContentProvider).IsAssignableFrom(t) && !t.IsAbstract &&
                        t.GetCustomAttribute<Cnt.ContentProviderAttribute>()?.Authorities.Contains(authority) == true);
                    if (type == null) return null;
                    // An app provider is created, and its OnCreate called, only on the first
                    // request for its authority. Android creates an app's providers when its
                    // process starts, before Application.OnCreate.
                    p = (Cnt.ContentProvider)Activator.CreateInstance(type, true);
                    p.OnCreate();
                    return appProviders[authority] = p;
                }
            }

            /// <summary>The table whose base URI the given URI is, or is one id below.</summary>
            static Table Route(Uri uri, out long? id)
            {
                EnsureKnownTables();
                id = null;
                var text = uri.ToString();
                var q = text.IndexOfAny(new[] { '?', '#' });
                if (q >= 0) text = text.Substring(0, q);
                text = text.TrimEnd('/');
                lock (tables)
                {
                    if (tables.TryGetValue(text, out var t)) return t;
                    var slash = text.LastIndexOf('/');
                    if (slash > 0 && long.TryParse(text.Substring(slash + 1), out var n) && tables.TryGetValue(text.Substring(0, slash), out t)) { id = n; return t; }
                }
                return null;
            }

            static void EnsureKnownTables()
            {
                _ = CallLog.Calls;
                Table(Provider.MediaStore.Images.Media.ExternalContentUri, "_data", "_display_name", "mime_type");
                Table(Provider.MediaStore.Audio.Media.ExternalContentUri, "_data", "_display_name", "mime_type");
            }

            internal static ICursor Query(Uri uri, string[] projection, string selection, string[] args, string sortOrder)
            {
                if (uri == null) throw new ArgumentNullException(nameof(uri));
                if (uri.Host == Provider.ContactsContract.Authority) return Contacts.Query(uri, projection, selection, args, sortOrder);
                var table = Route(uri, out var id);
                if (table != null) return Cursor(Select(table.Rows, id, selection, args), projection ?? table.Columns.ToArray(), sortOrder);
                return AppProvider(uri.Host)?.Query(uri, projection, selection, args, sortOrder);
            }

            internal static Uri Insert(Uri uri, Row values)
            {
                if (uri.Host == Provider.ContactsContract.Authority) return Contacts.Insert(uri, values);
                var table = Route(uri, out _);
                if (table != null) return Cnt.ContentUris.WithAppendedId(Uri.Parse(table.Uri), table.Insert(values));
                var cv = new Cnt.ContentValues();
                foreach (var x in values) cv.values[x.Key] = x.Value;
                return (AppProvider(uri.Host) ?? throw Unknown(uri)).Insert(uri, cv);
            }

            internal static int Delete(Uri uri, string selection, string[] args)
            {
                if (uri.Host == Provider.ContactsContract.Authority) return Contacts.Delete(uri, selection, args);
                var table = Route(uri, out var id);
                if (table == null) return (AppProvider(uri.Host) ?? throw Unknown(uri)).Delete(uri, selection, args);
                var gone = Select(table.Rows, id, selection, args).ToList();
                table.Rows.RemoveAll(gone.Contains);
                return gone.Count;
            }

            internal static int Update(Uri uri, Row values, string selection, string[] args)
            {
                if (uri.Host == Provider.ContactsContract.Authority) return Contacts.Update(uri, values, selection, args);
                var table = Route(uri, out var id);
                if (table == null)
                {
                    var cv = new Cnt.ContentValues();
                    foreach (var x in values) cv.values[x.Key] = x.Value;
                    return (AppProvider(uri.Host) ?? throw Unknown(uri)).Update(uri, cv, selection, args);
                }
                var rows = Select(table.Rows, id, selection, args).ToList();
                foreach (var r in rows) foreach (var x in values) r[x.Key] = x.Value;
                return rows.Count;
            }

            /// <summary>
            /// The message matches Android's, but Android's ContentResolver throws
            /// IllegalArgumentException for an unknown URL rather than a plain Java.Lang.Exception.
            /// </summary>
            static Exception Unknown(Uri uri) => new Java.Lang.Exception("Unknown URL " + uri);

            internal static IEnumerable<Row> Select(IEnumerable<Row> rows, long? id, string selection, string[] args)
            {
                var where = Where.Parse(selection, args);
                return rows.Where(r => (id == null || Equal(r.GetValueOrDefault("_id"), id)) && where(r)).ToList();
            }

            internal static ICursor Cursor(IEnumerable<Row> rows, string[] columns, string sortOrder)
            {
                var list = rows.ToList();
                if (!string.IsNullOrWhiteSpace(sortOrder))
                {
                    IOrderedEnumerable<Row> sorted = null;
                    foreach (var term in sortOrder.Split(','))
                    {
                        var words = term.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        var column = words[0];
                        bool desc = words.Skip(1).Any(w => w.Equals("DESC", StringComparison.OrdinalIgnoreCase));
                        Func<Row, object> key = r => r.GetValueOrDefault(column);
                        var cmp = Comparer<object>.Create(Compare);
                        sorted = sorted == null ? (desc ? list.OrderByDescending(key, cmp) : list.OrderBy(key, cmp))
                                                : (desc ? sorted.ThenByDescending(key, cmp) : sorted.ThenBy(key, cmp));
                    }
                    list = sorted.ToList();
                }
                var cursor = new Database.MatrixCursor(columns);
                // A projected column that the rows lack comes back as null, while SQLite-backed
                // providers throw for an unknown column.
                foreach (var r in list) cursor.AddRow(columns.Select(c => r.GetValueOrDefault(c)).ToArray());
                return cursor;
            }

            // ---- values as SQLite compares them: numbers numerically, text as text, NULL never equal ----
            static bool IsNumber(object v, out double d)
            {
                switch (v)
                {
                    case null: d = 0; return false;
                    // Text that parses as a number compares as a number, so "10" sorts after "9"
                    // here, while SQLite compares two TEXT values as text and puts "10" first.
                    case string s: return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                    case bool b: d = b ? 1 : 0; return true;
                    case IConvertible c when v is not char: d = c.ToDouble(CultureInfo.InvariantCulture); return true;
                    default: d = 0; return false;
                }
            }
            internal static string Text(object v) => v switch
            {
                null => null, string s => s, bool b => b ? "1" : "0",
                IFormattable f => f.ToString(null, CultureInfo.InvariantCulture), _ => v.ToString()
            };
            internal static int Compare(object a, object b)
            {
                if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
                if (IsNumber(a, out var x) && IsNumber(b, out var y)) return x.CompareTo(y);
                return string.CompareOrdinal(Text(a), Text(b));
            }
            internal static bool Equal(object a, object b) => a != null && b != null && Compare(a, b) == 0;

            /// <summary>Reads a selection into a test on rows.</summary>
            static class Where
            {
                internal static Func<Row, bool> Parse(string selection, string[] args)
                {
                    if (string.IsNullOrWhiteSpace(selection)) return _ => true;
                    var p = new Parser(Tokens(selection).ToList(), args ?? Array.Empty<string>());
                    var test = p.Or();
                    // Selection errors throw Java.Lang.Exception with SQLite-like messages, while
                    // an SQLite-backed provider raises SQLiteException for them.
                    if (p.More) throw new Java.Lang.Exception("near \"" + p.Peek + "\": syntax error in selection: " + selection);
                    return r => test(r) == true;
                }

                static IEnumerable<string> Tokens(string s)
                {
                    for (int i = 0; i < s.Length;)
                    {
                        char c = s[i];
                        if (char.IsWhiteSpace(c)) { i++; continue; }
                        if (c == '\'')
                        {
                            var sb = new System.Text.StringBuilder("'");
                            for (i++; i < s.Length; i++)
                            {
                                if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i++; continue; } i++; break; }
                                sb.Append(s[i]);
                            }
                            yield return sb.ToString();
                            continue;
                        }
                        if (char.IsLetterOrDigit(c) || c == '_' || c == '.')
                        {
                            int start = i;
                            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.')) i++;
                            yield return s.Substring(start, i - start);
                            continue;
                        }
                        if (i + 1 < s.Length && (s.Substring(i, 2) is "<=" or ">=" or "<>" or "!=" or "=="))
                        { yield return s.Substring(i, 2); i += 2; continue; }
                        yield return c.ToString(); i++;
                    }
                }

                sealed class Parser
                {
                    readonly List<string> t; readonly string[] args; int pos, arg;
                    internal Parser(List<string> tokens, string[] args) { t = tokens; this.args = args; }
                    internal bool More => pos < t.Count;
                    internal string Peek => More ? t[pos] : null;
                    bool Take(string word) { if (More && t[pos].Equals(word, StringComparison.OrdinalIgnoreCase)) { pos++; return true; } return false; }
                    string Next() => More ? t[pos++] : throw new Java.Lang.Exception("incomplete selection");

                    // Three-valued logic: null stands for SQL's NULL (unknown).
                    internal Func<Row, bool?> Or()
                    {
                        var left = And();
                        while (Take("OR")) { var l = left; var r = And(); left = row => l(row) == true || r(row) == true ? true : l(row) == null || r(row) == null ? null : false; }
                        return left;
                    }
                    Func<Row, bool?> And()
                    {
                        var left = Not();
                        while (Take("AND")) { var l = left; var r = Not(); left = row => l(row) == false || r(row) == false ? false : l(row) == null || r(row) == null ? null : true; }
                        return left;
                    }
                    Func<Row, bool?> Not()
                    {
                        if (Take("NOT")) { var inner = Not(); return row => !inner(row); }
                        if (Take("("))
                        {
                            var inner = Or();
                            if (!Take(")")) throw new Java.Lang.Exception("missing ) in selection");
                            return inner;
                        }
                        return Comparison();
                    }
                    Func<Row, bool?> Comparison()
                    {
                        var left = Operand();
                        if (Take("IS"))
                        {
                            bool not = Take("NOT");
                            if (!Take("NULL")) throw new Java.Lang.Exception("expected NULL after IS");
                            return row => (left(row) == null) != not;
                        }
                        var op = Next().ToUpperInvariant();
                        var right = Operand();
                        return row =>
                        {
                            object a = left(row), b = right(row);
                            if (a == null || b == null) return null;
                            int c = Compare(a, b);
                            return op switch
                            {
                                "=" or "==" => c == 0, "!=" or "<>" => c != 0, "<" => c < 0, "<=" => c <= 0, ">" => c > 0, ">=" => c >= 0,
                                "LIKE" => Like(Text(a), Text(b)),
                                _ => throw new Java.Lang.Exception("unsupported operator " + op + " in selection")
                            };
                        };
                    }
                    Func<Row, object> Operand()
                    {
                        var token = Next();
                        if (token == "?")
                        {
                            if (arg >= args.Length) throw new Java.Lang.Exception("Cannot bind argument at index " + (arg + 1) + " because the index is out of range.  The statement has " + args.Length + " parameters.");
                            var value = args[arg++];
                            return _ => value;
                        }
                        if (token.StartsWith("'")) { var text = token.Substring(1); return _ => text; }
                        if (token.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return _ => null;
                        if (char.IsDigit(token[0]) || token[0] == '.')
                        {
                            var n = double.Parse(token, CultureInfo.InvariantCulture);
                            return _ => n;
                        }
                        if (token == "-" && More) { var n = -double.Parse(Next(), CultureInfo.InvariantCulture); return _ => n; }
                        // A qualified name such as calls.number keeps only the part after the last
                        // dot, so the table name is never checked, unlike in SQLite.
                        var column = token.Contains('.') ? token.Substring(token.LastIndexOf('.') + 1) : token;
                        return row => row.GetValueOrDefault(column);
                    }
                    /// <summary>
                    /// The case-insensitive match covers all letters, while SQLite's LIKE ignores
                    /// case only for ASCII by default, and no ESCAPE clause is read here.
                    /// </summary>
                    static bool Like(string value, string pattern) =>
                        System.Text.RegularExpressions.Regex.IsMatch(value, "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$",
                            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
                }
            }
        }

        /// <summary>The phone's call log (content://call_log/calls).</summary>
        public static partial class CallLog
        {
            public static Table Calls => Providers.Table(Provider.CallLog.Calls.ContentUri,
                "number", "date", "duration", "type", "name", "new", "is_read");

            /// <summary>Records a call as the phone does when it ends; returns the row's _id.</summary>
            public static long Add(string number, DateTime date, long durationSeconds, Provider.CallType type, string cachedName = null) =>
                Calls.Insert(("number", number), ("date", new DateTimeOffset(date).ToUnixTimeMilliseconds()), ("duration", durationSeconds),
                    ("type", (int)type), ("name", cachedName), ("new", type == Provider.CallType.Missed ? 1 : 0), ("is_read", 0));
        }

        /// <summary>The phone's address book (content://com.android.contacts): raw contacts and their data rows,
        /// one aggregate contact per raw contact (contact _id = raw contact _id).</summary>
        public static partial class Contacts
        {
            public static Table RawContacts => Providers.Table(Provider.ContactsContract.RawContacts.ContentUri,
                "contact_id", "account_type", "account_name", "deleted");
            public static Table Data => Providers.Table(Provider.ContactsContract.Data.ContentUri,
                new[] { "raw_contact_id", "contact_id", "mimetype" }.Concat(Enumerable.Range(1, 15).Select(i => "data" + i)).ToArray());

            /// <summary>Adds a contact with a name and mobile numbers (type 2); returns its contact id.</summary>
            public static long Add(string displayName, params string[] phoneNumbers)
            {
                var id = AddRawContact();
                AddData(id, Provider.ContactsContract.CommonDataKinds.StructuredName.ContentItemType, ("data1", displayName));
                foreach (var n in phoneNumbers) AddData(id, Provider.ContactsContract.CommonDataKinds.Phone.ContentItemType, ("data1", n), ("data2", 2));
                return id;
            }
            public static long AddRawContact(string accountType = null, string accountName = null) =>
                InsertRaw(new Row { ["account_type"] = accountType, ["account_name"] = accountName });
            public static long AddData(long rawContactId, string mimetype, params (string column, object value)[] values)
            {
                var row = values.ToDictionary(x => x.column, x => x.value);
                row["raw_contact_id"] = rawContactId;
                row["mimetype"] = mimetype;
                return InsertData(row);
            }

            /// <summary>One line per contact: name, then its data values (for the host to show).</summary>
            public static IList<string> Describe() => ContactRows().Select(c => c["display_name"] + ": " + string.Join(", ",
                Data.Rows.Where(d => Providers.Equal(d["contact_id"], c["_id"]) && d["mimetype"] as string != Provider.ContactsContract.CommonDataKinds.StructuredName.ContentItemType)
                    .Select(d => d["data1"] + (d["data3"] is string label ? " (" + label + ")" : "")))).ToList();

            static long InsertRaw(Row values)
            {
                var id = RawContacts.Insert(values);
                var raw = RawContacts.Find(id);
                raw["contact_id"] = id; raw["deleted"] = 0;
                return id;
            }
            static long InsertData(Row values)
            {
                var rawId = values.GetValueOrDefault("raw_contact_id") ?? throw new Java.Lang.Exception("raw_contact_id is required");
                var raw = RawContacts.Rows.FirstOrDefault(r => Providers.Equal(r["_id"], rawId)) ?? throw new Java.Lang.Exception("Raw contact " + rawId + " does not exist");
                values["raw_contact_id"] = raw["_id"];
                values["contact_id"] = raw["contact_id"];
                return Data.Insert(values);
            }

            static string Lookup(object contactId) => "0r" + Providers.Text(contactId);
            static bool IsPhone(Row d) => d["mimetype"] as string == Provider.ContactsContract.CommonDataKinds.Phone.ContentItemType;

            static IEnumerable<Row> ContactRows() => RawContacts.Rows.Where(r => !Providers.Equal(r["deleted"], 1)).Select(r =>
            {
                var data = Data.Rows.Where(d => Providers.Equal(d["raw_contact_id"], r["_id"])).ToList();
                return new Row(StringComparer.OrdinalIgnoreCase)
                {
                    ["_id"] = r["contact_id"],
                    ["display_name"] = data.FirstOrDefault(d => d["mimetype"] as string == Provider.ContactsContract.CommonDataKinds.StructuredName.ContentItemType)?["data1"],
                    ["lookup"] = Lookup(r["contact_id"]),
                    ["has_phone_number"] = data.Any(IsPhone) ? 1 : 0,
                };
            }).ToList();

            static IEnumerable<Row> DataRows()
            {
                var contacts = ContactRows().ToDictionary(c => Providers.Text(c["_id"]));
                return Data.Rows.Select(d =>
                {
                    var row = new Row(d, StringComparer.OrdinalIgnoreCase);
                    if (contacts.TryGetValue(Providers.Text(d["contact_id"]), out var c)) { row["display_name"] = c["display_name"]; row["lookup"] = c["lookup"]; }
                    return row;
                }).ToList();
            }
            static readonly string[] contactColumns = { "_id", "display_name", "lookup", "has_phone_number" };
            static string[] DataColumns => Data.Columns.Concat(new[] { "display_name", "lookup" }).ToArray();

            /// <summary>Numbers match as the phone's lookup does: on their digits, or on the last seven digits when both have that many.</summary>
            static bool SameNumber(object a, object b)
            {
                string x = new string((Providers.Text(a) ?? "").Where(char.IsDigit).ToArray()), y = new string((Providers.Text(b) ?? "").Where(char.IsDigit).ToArray());
                if (x.Length == 0 || y.Length == 0) return false;
                return x == y || x.Length >= 7 && y.Length >= 7 && x.Substring(x.Length - 7) == y.Substring(y.Length - 7);
            }

            /// <summary>The rows a URI names, and the columns they have.</summary>
            static (IEnumerable<Row> rows, string[] columns, string kind) View(Uri uri)
            {
                var s = uri.PathSegments;
                string first = s.Count > 0 ? s[0] : null, second = s.Count > 1 ? s[1] : null;
                long? Id(string x) => long.TryParse(x, out var n) ? n : null;
                switch (first)
                {
                    case "contacts":
                        if (second == "lookup" && s.Count > 2) return (ContactRows().Where(c => (string)c["lookup"] == s[2]), contactColumns, "contacts");
                        return (ContactRows().Where(c => second == null || Providers.Equal(c["_id"], Id(second))), contactColumns, "contacts");
                    case "raw_contacts":
                        return (RawContacts.Rows.Where(r => !Providers.Equal(r["deleted"], 1) && (second == null || Providers.Equal(r["_id"], Id(second)))), RawContacts.Columns.ToArray(), "raw_contacts");
                    case "data":
                        var data = DataRows();
                        if (second == "phones") data = data.Where(IsPhone);
                        else if (second == "emails") data = data.Where(d => d["mimetype"] as string == Provider.ContactsContract.CommonDataKinds.Email.ContentItemType);
                        else if (second != null) data = data.Where(d => Providers.Equal(d["_id"], Id(second)));
                        return (data, DataColumns, "data");
                    case "phone_lookup":
                        var number = second == null ? null : Uri.Decode(second);
                        var phones = DataRows().Where(d => IsPhone(d) && SameNumber(d["data1"], number)).ToList();
                        var rows = ContactRows().Select(c => (c, p: phones.FirstOrDefault(p => Providers.Equal(p["contact_id"], c["_id"])))).Where(x => x.p != null)
                            .Select(x => new Row(x.c, StringComparer.OrdinalIgnoreCase) { ["number"] = x.p["data1"], ["type"] = x.p["data2"], ["label"] = x.p["data3"] });
                        return (rows.ToList(), contactColumns.Concat(new[] { "number", "type", "label" }).ToArray(), "contacts");
                }
                throw new Java.Lang.Exception("Unknown URL " + uri);
            }

            internal static ICursor Query(Uri uri, string[] projection, string selection, string[] args, string sortOrder)
            {
                var (rows, columns, _) = View(uri);
                return Providers.Cursor(Providers.Select(rows, null, selection, args), projection ?? columns, sortOrder);
            }

            internal static Uri Insert(Uri uri, Row values)
            {
                var first = uri.PathSegments.FirstOrDefault();
                if (first == "raw_contacts") return Cnt.ContentUris.WithAppendedId(Provider.ContactsContract.RawContacts.ContentUri, InsertRaw(values));
                if (first == "data") return Cnt.ContentUris.WithAppendedId(Provider.ContactsContract.Data.ContentUri, InsertData(values));
                throw new Java.Lang.Exception("Unknown URL " + uri);
            }

            internal static int Delete(Uri uri, string selection, string[] args)
            {
                var (rows, _, kind) = View(uri);
                var matched = Providers.Select(rows, null, selection, args).ToList();
                if (kind == "data")
                {
                    var ids = matched.Select(r => Providers.Text(r["_id"])).ToHashSet();
                    return Data.Rows.RemoveAll(d => ids.Contains(Providers.Text(d["_id"])));
                }
                // Deleting a contact or raw contact removes its raw contacts and all their data rows.
                var contactIds = matched.Select(r => Providers.Text(kind == "contacts" ? r["_id"] : r["contact_id"])).ToHashSet();
                Data.Rows.RemoveAll(d => contactIds.Contains(Providers.Text(d["contact_id"])));
                // Raw contacts are removed outright here. For a caller that is not a sync adapter,
                // Android's contacts provider deletes the data rows but only marks the raw contact
                // deleted = 1, so sync adapters can still see it.
                RawContacts.Rows.RemoveAll(r => contactIds.Contains(Providers.Text(r["contact_id"])));
                return matched.Count;
            }

            internal static int Update(Uri uri, Row values, string selection, string[] args)
            {
                var (rows, _, kind) = View(uri);
                // Only data and raw_contacts URIs can be updated here, while Android's contacts
                // provider also updates some contact columns, such as starred, through contacts
                // URIs.
                var table = kind == "data" ? Data : kind == "raw_contacts" ? RawContacts : throw new Java.Lang.Exception("Cannot update URL " + uri);
                var ids = Providers.Select(rows, null, selection, args).Select(r => Providers.Text(r["_id"])).ToHashSet();
                var targets = table.Rows.Where(r => ids.Contains(Providers.Text(r["_id"]))).ToList();
                foreach (var r in targets)
                    foreach (var x in values)
                    {
                        r[x.Key] = x.Value;
                        if (!table.Columns.Contains(x.Key, StringComparer.OrdinalIgnoreCase)) table.Columns.Add(x.Key);
                    }
                return targets.Count;
            }
        }

        /// <summary>Account sync as the phone keeps it: the master switch, which account/authority pairs sync
        /// automatically, the periodic syncs, and Perform() to run the app's sync adapter as the system would.</summary>
        public static partial class Sync
        {
            public sealed class PeriodicSync
            {
                public PeriodicSync(Account account, string authority, Bundle extras, long periodSeconds) { Account = account; Authority = authority; Extras = extras; PeriodSeconds = periodSeconds; }
                public Account Account { get; }
                public string Authority { get; }
                public Bundle Extras { get; }
                public long PeriodSeconds { get; }
                public override string ToString() => Account + " " + Authority + " every " + PeriodSeconds + " s";
            }

            static Sync() { Host.Reset_ += () => { MasterAutomatically = true; Automatic.Clear(); Periodic.Clear(); Requested.Clear(); }; }
            public static bool MasterAutomatically { get; set; } = true;
            public static HashSet<string> Automatic { get; } = new();
            public static List<PeriodicSync> Periodic { get; } = new();
            public static List<PeriodicSync> Requested { get; } = new();
            internal static string Key(Account account, string authority) => account?.Type + "/" + account?.Name + "/" + authority;

            /// <summary>Binds the app's sync service (the one filtering android.content.SyncAdapter) and runs
            /// its adapter's OnPerformSync on the calling thread, for the given or the first periodic account.</summary>
            public static SyncResult Perform(Account account = null, string authority = null, Bundle extras = null)
            {
                account ??= Periodic.FirstOrDefault()?.Account ?? Accounts.FirstOrDefault();
                authority ??= Periodic.FirstOrDefault(p => Equals(p.Account, account))?.Authority
                    ?? Host.App.GetTypes().Select(t => t.GetCustomAttribute<ContentProviderAttribute>()).FirstOrDefault(a => a?.Syncable == true)?.Authorities[0];
                var type = Host.App.GetTypes().First(t => typeof(App.Service).IsAssignableFrom(t) && !t.IsAbstract &&
                    t.GetCustomAttributes<App.IntentFilterAttribute>().Any(f => f.Actions.Contains("android.content.SyncAdapter")));
                var intent = new Intent("android.content.SyncAdapter");
                var service = (App.Service)Activator.CreateInstance(type, true);
                service.OnCreate();
                var binder = (AbstractThreadedSyncAdapter.SyncBinder)service.OnBind(intent);
                var result = new SyncResult();
                // The ContentProviderClient passed in has no connection to any provider, while
                // Android passes a client bound to the provider of the authority.
                binder.Adapter.OnPerformSync(account, extras ?? new Bundle(), authority, new ContentProviderClient(), result);
                return result;
            }
        }
    }
}
