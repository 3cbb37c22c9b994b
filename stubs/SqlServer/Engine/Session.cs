// Part of the stand-in for SQL Server: one connection's session (its SQLite connection, temp tables, transaction and batches).
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServer;

public sealed partial class Session : IDisposable
{
    internal readonly Database Db;
    internal readonly SqliteConnection Conn;
    internal readonly string Login;
    internal readonly string ClientAddress;
    internal readonly bool Owner;
    volatile bool cancelled;
    bool disposed;

    public int Spid { get; }
    public string Database { get; }

    internal int TranCount;
    internal long RowCount;
    internal int FetchStatus = -1;
    internal bool NoCount;
    internal string NowText;
    internal SqlError PendingError;
    List<Result> results = new();
    readonly Stack<SqlError> caught = new();
    int depth;

    internal Session(Database db, string login, string database, string clientAddress, bool owner)
    {
        Db = db; Login = login; Database = database; ClientAddress = clientAddress ?? ""; Owner = owner;
        Conn = db.OpenConnection();
        Functions.Register(Conn, this);
        Spid = db.Register(this);
    }

    public List<Result> Execute(string batch)
    {
        results = new List<Result>();
        cancelled = false;
        var parser = new TSql160Parser(true);
        var script = parser.Parse(new StringReader(batch ?? ""), out var errors) as TSqlScript;
        if (errors.Count > 0)
        {
            var e = errors[0];
            results.Add(new Error(e.Number is >= 46000 and < 47000 ? 102 : e.Number, 1, 15, e.Message, "", e.Line));
            return results;
        }
        foreach (var b in script.Batches)
        {
            var frame = new Frame(null);
            try
            {
                PreDeclare(b.Statements, frame);
                RunList(b.Statements, frame);
            }
            catch (SqlError e)
            {
                results.Add(e.ToResult());
            }
            catch (CancelledException)
            {
                break;
            }
            finally
            {
                caught.Clear();
                depth = 0;
            }
        }
        return results;
    }

    public void Cancel()
    {
        cancelled = true;
        try { SQLitePCL.raw.sqlite3_interrupt(Conn.Handle); } catch (Exception) { }
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        Db.Unregister(this);
        Conn.Dispose();
    }

    internal sealed class CancelledException : Exception { }

    internal void CheckCancel()
    {
        if (cancelled) throw new CancelledException();
    }

    internal void Emit(Result r) => results.Add(r);

    // ---- running SQLite statements ----

    SqliteCommand Command(string sql, Dictionary<string, object> prms)
    {
        var cmd = Conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.CommandTimeout = 30;
        if (prms != null)
            foreach (var (k, v) in prms) cmd.Parameters.AddWithValue(k, v ?? DBNull.Value);
        return cmd;
    }

    internal List<object[]> Query(string sql, Dictionary<string, object> prms)
    {
        var rows = new List<object[]>();
        using var cmd = Command(sql, prms);
        PendingError = null;
        try
        {
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                var row = new object[r.FieldCount];
                r.GetValues(row);
                rows.Add(row);
            }
        }
        catch (SqliteException e) { throw Map(e, sql); }
        return rows;
    }

    internal int NonQuery(string sql, Dictionary<string, object> prms)
    {
        using var cmd = Command(sql, prms);
        PendingError = null;
        try { return cmd.ExecuteNonQuery(); }
        catch (SqliteException e) { throw Map(e, sql); }
    }

    /// <summary>SQLite's error in SQL Server's words.</summary>
    Exception Map(SqliteException e, string sql)
    {
        if (PendingError != null) { var p = PendingError; PendingError = null; return p; }
        if (cancelled || e.SqliteErrorCode == 9) return new CancelledException();
        string m = e.Message;
        int q = m.IndexOf(": '", StringComparison.Ordinal);
        if (q >= 0) m = m.Substring(q + 3).TrimEnd('.', '\'');
        var match = Regex.Match(m, @"UNIQUE constraint failed: ([^.]+)\.(.*)$");
        if (match.Success)
        {
            string table = match.Groups[1].Value;
            var cols = match.Groups[2].Value.Split(", ").Select(x => x.Substring(x.IndexOf('.') + 1)).ToList();
            string index = Query("select name from pragma_index_list($t) where \"unique\" = 1 and origin = 'c'", new Dictionary<string, object> { ["$t"] = table })
                .Select(r => (string)r[0])
                .FirstOrDefault(ix => Query("select name from pragma_index_info($i)", new Dictionary<string, object> { ["$i"] = ix })
                    .Select(r => (string)r[0]).OrderBy(x => x).SequenceEqual(cols.OrderBy(x => x), StringComparer.OrdinalIgnoreCase));
            // These duplicate-key messages put the key's column names inside the parentheses,
            // where SQL Server puts the duplicate values themselves.
            if (index != null)
                return Conv.Error(2601, $"Cannot insert duplicate key row in object 'dbo.{table}' with unique index '{index.Substring(index.IndexOf('.') + 1)}'. The duplicate key value is ({string.Join(", ", cols)}).", 14);
            var (name, pk) = ConstraintOf(table, cols);
            return pk
                ? Conv.Error(2627, $"Violation of PRIMARY KEY constraint '{name}'. Cannot insert duplicate key in object 'dbo.{table}'. The duplicate key value is ({string.Join(", ", cols)}).", 14)
                : Conv.Error(2627, $"Violation of UNIQUE KEY constraint '{name}'. Cannot insert duplicate key in object 'dbo.{table}'. The duplicate key value is ({string.Join(", ", cols)}).", 14);
        }
        match = Regex.Match(m, @"NOT NULL constraint failed: ([^.]+)\.(.*)$");
        if (match.Success)
        {
            string verb = sql.TrimStart().StartsWith("update", StringComparison.OrdinalIgnoreCase) ? "UPDATE" : "INSERT";
            string db = match.Groups[1].Value.StartsWith('#') ? "tempdb" : Database;
            return Conv.Error(515, $"Cannot insert the value NULL into column '{match.Groups[2].Value}', table '{db}.dbo.{match.Groups[1].Value}'; column does not allow nulls. {verb} fails.");
        }
        match = Regex.Match(m, @"no such table: (?:\w+\.)?(.*)$");
        if (match.Success) return Conv.Error(208, $"Invalid object name '{match.Groups[1].Value}'.");
        match = Regex.Match(m, @"no such column: (.*)$");
        if (match.Success) return Conv.Error(207, $"Invalid column name '{match.Groups[1].Value.Split('.').Last()}'.");
        match = Regex.Match(m, @"table (.*) already exists");
        if (match.Success) return Conv.Error(2714, $"There is already an object named '{match.Groups[1].Value.Trim('"')}' in the database.");
        // SQLite's busy or locked errors become error 1222 here, while SQL Server, with its
        // default LOCK_TIMEOUT of -1, keeps waiting for the lock.
        if (e.SqliteErrorCode == 5 || e.SqliteErrorCode == 6)
            return Conv.Error(1222, "Lock request time out period exceeded.");
        // Any other SQLite failure comes out as error 50000 carrying SQLite's own message and the
        // statement text, a message SQL Server does not produce.
        return Conv.Error(50000, "SQLite: " + m + " [" + sql + "]");
    }

    (string name, bool pk) ConstraintOf(string table, List<string> cols)
    {
        string ddl = Query("select sql from sqlite_temp_master where name = $t union all select sql from sqlite_master where name = $t",
            new Dictionary<string, object> { ["$t"] = table }).Select(r => r[0] as string).FirstOrDefault() ?? "";
        foreach (Match c in Regex.Matches(ddl, "CONSTRAINT \"([^\"]+)\" (PRIMARY KEY|UNIQUE) \\(([^)]*)\\)"))
        {
            var names = c.Groups[3].Value.Split(',').Select(x => x.Trim().Trim('"')).ToList();
            if (names.Count == cols.Count && names.All(n => cols.Contains(n, StringComparer.OrdinalIgnoreCase)))
                return (c.Groups[1].Value, c.Groups[2].Value == "PRIMARY KEY");
        }
        var m = Regex.Match(ddl, "CONSTRAINT \"([^\"]+)\" PRIMARY KEY");
        if (m.Success && cols.Count == 1 && Regex.IsMatch(ddl, $"\"{Regex.Escape(cols[0])}\" INTEGER CONSTRAINT"))
            return (m.Groups[1].Value, true);
        return ("UQ_" + table.TrimStart('#'), false);
    }

    // ---- tables ----

    internal sealed class TableInfo
    {
        public string Name;
        public bool Temp;
        public List<Col> Cols = new();
    }

    /// <summary>A table of this session (#temp) or of the database, with its columns' T-SQL types; null if there is none.</summary>
    internal TableInfo Table(string name)
    {
        bool temp = name.StartsWith('#');
        var rows = Query($"select name, type, hidden from pragma_table_xinfo($t, '{(temp ? "temp" : "main")}')", new Dictionary<string, object> { ["$t"] = name });
        if (rows.Count == 0) return null;
        if (!temp && name.StartsWith("__")) return null;
        var t = new TableInfo { Name = temp ? name : ActualName(name), Temp = temp };
        foreach (var r in rows)
            t.Cols.Add(new Col { Name = (string)r[0], Type = TsType.FromDecl((string)r[1]), Identity = ((string)r[1]).Equals("INTEGER", StringComparison.OrdinalIgnoreCase), Computed = (long)r[2] >= 2 });
        return t;
    }

    string ActualName(string name) =>
        Query("select name from sqlite_master where type = 'table' and name = $t collate nocase", new Dictionary<string, object> { ["$t"] = name })
            .Select(r => (string)r[0]).FirstOrDefault() ?? name;

    /// <summary>object_id(): a positive number if the table, view, procedure or function exists (temp tables: only this session's).</summary>
    internal int? ObjectId(string name)
    {
        if (name == null) return null;
        string n = name.Trim();
        if (n.StartsWith("tempdb.", StringComparison.OrdinalIgnoreCase)) n = n.Substring(n.LastIndexOf('.') + 1);
        n = n.Split('.').Last(x => x.Length > 0).Trim('[', ']', '"');
        if (n.StartsWith('#'))
        {
            var r = Query("select rowid from sqlite_temp_master where type = 'table' and name = $t", new Dictionary<string, object> { ["$t"] = n });
            return r.Count == 0 ? null : -(int)(long)r[0][0] - 1000;
        }
        if (n.StartsWith("__")) return null;
        var rows = Query("select rowid from sqlite_master where type = 'table' and name = $t collate nocase", new Dictionary<string, object> { ["$t"] = n });
        if (rows.Count > 0) return (int)(long)rows[0][0];
        return Db.Object(n)?.Id;
    }
}
