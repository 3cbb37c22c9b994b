// Part of the stand-in for SQL Server: the database folder, its catalog (alias types, procedures, functions, views) and logins.
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServer;

/// <summary>A procedure, function or view: its T-SQL text, kept in ERP.db, and its parse tree, made once.</summary>
sealed class CatalogObject
{
    public string Name;
    public string Kind;          // P procedure, FN scalar function, IF inline table function, V view, TR trigger
    public string Definition;
    public int Id;
    public TSqlStatement Parsed;
}

public sealed class Database : IDisposable
{
    internal readonly string Folder;
    internal readonly string FilePath;
    readonly object sync = new();
    readonly Dictionary<string, TsType> aliasTypes = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, CatalogObject> objects = new(StringComparer.OrdinalIgnoreCase);
    readonly List<Session> sessions = new();
    int nextSpid = 51;

    public string ServerName { get; } = string.IsNullOrEmpty(Environment.MachineName) ? "STANDIN" : Environment.MachineName.ToUpperInvariant();

    static Database() => SQLitePCL.Batteries_V2.Init();

    /// <summary>Opens FOLDER/ERP.db; the first start makes it from erp.sql, then seed.sql unless seed is false.</summary>
    public Database(string folder, bool seed = true)
    {
        Folder = Path.GetFullPath(folder);
        Directory.CreateDirectory(Folder);
        FilePath = Path.Combine(Folder, "ERP.db");
        bool fresh = !File.Exists(FilePath);
        using (var c = OpenConnection())
        {
            Exec(c, "pragma journal_mode = wal");
            Exec(c, "create table if not exists \"__types\" (name text primary key collate nocase, base text, max_length int, precision int, scale int, is_user_defined int)");
            Exec(c, "create table if not exists \"__objects\" (name text primary key collate nocase, kind text, definition text)");
            if (fresh)
                foreach (string name in new[] { "bit", "tinyint", "smallint", "int", "bigint", "decimal", "numeric", "money", "smallmoney", "float", "real",
                    "char", "varchar", "nchar", "nvarchar", "text", "ntext", "xml", "sysname", "uniqueidentifier", "binary", "varbinary", "image",
                    "date", "time", "datetime", "smalldatetime", "datetime2", "datetimeoffset" })
                {
                    var t = TsType.FromName(name, name is "varchar" or "char" or "varbinary" or "binary" ? new[] { 8000 } : name is "nvarchar" or "nchar" ? new[] { 4000 } : Array.Empty<int>());
                    var (ml, p, s) = t.SysTypeInfo();
                    Exec(c, $"insert or ignore into \"__types\" values ('{name}', '{name}', {ml}, {p}, {s}, 0)");
                }
        }
        LoadCatalog();
        if (fresh)
        {
            try
            {
                foreach (string script in seed ? new[] { "erp.sql", "seed.sql" } : new[] { "erp.sql" })
                {
                    string path = Path.Combine(AppContext.BaseDirectory, script);
                    if (!File.Exists(path)) continue;
                    var errors = Run(File.ReadAllText(path)).OfType<Error>().ToList();
                    if (errors.Count > 0)
                        throw new InvalidOperationException($"{script} failed: " + string.Join("\n", errors.Select(e => $"line {e.Line}{(e.Procedure != "" ? " in " + e.Procedure : "")}: {e.Number} {e.Message}")));
                }
            }
            catch
            {
                SqliteConnection.ClearAllPools();
                foreach (string f in new[] { FilePath, FilePath + "-wal", FilePath + "-shm" })
                    try { File.Delete(f); } catch (IOException) { }
                throw;
            }
        }
    }

    internal SqliteConnection OpenConnection()
    {
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FilePath, DefaultTimeout = 30, Pooling = false }.ToString());
        c.Open();
        Exec(c, "pragma busy_timeout = 30000");
        return c;
    }

    static void Exec(SqliteConnection c, string sql)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    void LoadCatalog()
    {
        using var c = OpenConnection();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "select name, base from \"__types\" where is_user_defined = 1";
        using (var r = cmd.ExecuteReader())
            while (r.Read()) aliasTypes[r.GetString(0)] = TsType.FromDecl(r.GetString(1));
        cmd.CommandText = "select name, kind, definition, rowid from \"__objects\"";
        using (var r = cmd.ExecuteReader())
            while (r.Read())
                objects[r.GetString(0)] = new CatalogObject { Name = r.GetString(0), Kind = r.GetString(1), Definition = r.GetString(2), Id = 1000000 + r.GetInt32(3) };
    }

    /// <summary>Runs a batch (or a script with GO separators) as the owner, in a session of its own.</summary>
    public List<Result> Run(string batch)
    {
        using var session = new Session(this, "sa", "ERP", "<local machine>", owner: true);
        return session.Execute(batch);
    }

    public Session Login(string user, string password, string database, string clientAddress)
    {
        string login = null;
        using (var c = OpenConnection())
        using (var cmd = c.CreateCommand())
        {
            // Logins are rows of a Logins table in ERP.db, matched by name without regard to case
            // and by the password as plain text, whereas SQL Server keeps logins in its own
            // server-level catalog.
            cmd.CommandText = "select Name, Password from Logins where Name = $n collate nocase";
            cmd.Parameters.AddWithValue("$n", user ?? "");
            try
            {
                using var r = cmd.ExecuteReader();
                while (r.Read())
                    if (!r.IsDBNull(1) && r.GetValue(1).ToString() == (password ?? "")) login = r.GetValue(0).ToString();
            }
            catch (SqliteException) { }
        }
        if (login == null)
            throw new SqlError(18456, $"Login failed for user '{user}'.", 14);
        string name = string.IsNullOrEmpty(database) ? "ERP" : database;
        // Any *.db file in the folder counts as a database and is found by its file name without
        // regard to case, whereas SQL Server looks the name up in its list of databases.
        string file = Directory.GetFiles(Folder, "*.db").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        if (file == null)
            throw new SqlError(4060, $"Cannot open database \"{name}\" requested by the login. The login failed.", 11);
        return new Session(this, login, Path.GetFileNameWithoutExtension(file), clientAddress, owner: false);
    }

    internal int Register(Session s)
    {
        lock (sync) { sessions.Add(s); return nextSpid++; }
    }

    internal void Unregister(Session s)
    {
        lock (sync) sessions.Remove(s);
    }

    internal List<(int spid, string address)> Connections()
    {
        lock (sync) return sessions.Where(s => !s.Owner).Select(s => (s.Spid, s.ClientAddress)).ToList();
    }

    internal TsType AliasType(string name)
    {
        lock (sync) return aliasTypes.TryGetValue(name, out var t) ? t : null;
    }

    internal void AddAliasType(SqliteConnection c, string name, TsType t)
    {
        lock (sync)
        {
            if (aliasTypes.ContainsKey(name))
                throw Conv.Error(219, $"The type '{name}' already exists, or you do not have permission to create it.");
            var (ml, p, s) = t.SysTypeInfo();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "insert into \"__types\" values ($n, $b, $m, $p, $s, 1)";
            cmd.Parameters.AddWithValue("$n", name);
            cmd.Parameters.AddWithValue("$b", t.ToString());
            cmd.Parameters.AddWithValue("$m", ml);
            cmd.Parameters.AddWithValue("$p", p);
            cmd.Parameters.AddWithValue("$s", s);
            cmd.ExecuteNonQuery();
            aliasTypes[name] = t;
        }
    }

    internal CatalogObject Object(string name)
    {
        lock (sync) return objects.TryGetValue(name, out var o) ? o : null;
    }

    internal List<CatalogObject> Objects(string kind)
    {
        lock (sync) return objects.Values.Where(o => o.Kind == kind).ToList();
    }

    /// <summary>The parse tree of a catalog object, parsed on first use and kept.</summary>
    internal TSqlStatement Parsed(CatalogObject o)
    {
        lock (sync)
        {
            if (o.Parsed != null) return o.Parsed;
            var parser = new TSql160Parser(true);
            var script = (TSqlScript)parser.Parse(new StringReader(o.Definition), out var errors);
            if (errors.Count > 0)
                throw Conv.Error(102, errors[0].Message);
            o.Parsed = script.Batches[0].Statements[0];
            return o.Parsed;
        }
    }

    internal void SaveObject(SqliteConnection c, string name, string kind, string definition, bool replace)
    {
        lock (sync)
        {
            if (!replace && objects.ContainsKey(name))
                throw Conv.Error(2714, $"There is already an object named '{name}' in the database.");
            using var cmd = c.CreateCommand();
            cmd.CommandText = "insert or replace into \"__objects\" values ($n, $k, $d); select rowid from \"__objects\" where name = $n";
            cmd.Parameters.AddWithValue("$n", name);
            cmd.Parameters.AddWithValue("$k", kind);
            cmd.Parameters.AddWithValue("$d", definition);
            int id = Convert.ToInt32(cmd.ExecuteScalar());
            objects[name] = new CatalogObject { Name = name, Kind = kind, Definition = definition, Id = 1000000 + id };
        }
    }

    public void Dispose()
    {
        List<Session> open;
        lock (sync) open = sessions.ToList();
        foreach (var s in open) s.Dispose();
        SqliteConnection.ClearAllPools();
    }
}
