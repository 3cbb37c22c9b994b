// Part of the stand-in for SQL Server: DML triggers (after insert, update, delete) with their inserted and deleted rows.
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServer;

public sealed partial class Session
{
    /// <summary>The inserted and deleted tables of the triggers running now, innermost last: temp tables of this session.</summary>
    readonly Stack<Dictionary<string, string>> triggerTables = new();
    int triggerTableCount;

    /// <summary>The temp table that stands for inserted or deleted inside a running trigger; null elsewhere.</summary>
    internal string TriggerTable(string name) =>
        triggerTables.Count > 0 && triggerTables.Peek().TryGetValue(name, out var t) ? t : null;

    /// <summary>Runs a data statement on a table; when the table has triggers for the action, they run after it.</summary>
    long Modify(string sql, Dictionary<string, object> prms, string table, TSqlStatement st)
    {
        var action = st switch { InsertStatement => TriggerActionType.Insert, UpdateStatement => TriggerActionType.Update, _ => TriggerActionType.Delete };
        var triggers = table == null || table.StartsWith('#') ? new List<TriggerStatementBody>()
            : Db.Objects("TR").Select(o => (TriggerStatementBody)Db.Parsed(o))
                .Where(t => t.TriggerObject.Name.BaseIdentifier.Value.Equals(table, StringComparison.OrdinalIgnoreCase)
                    && t.TriggerActions.Any(a => a.TriggerActionType == action))
                .ToList();
        if (triggers.Count == 0) return NonQuery(sql, prms);

        var info = Table(table);
        string cols = string.Join(", ", info.Cols.Select(c => Translator.Q(c.Name)));
        // An update's old rows are read before it, by rowid; its RETURNING gives the new ones.
        var before = action == TriggerActionType.Update
            ? Query($"select rowid, {cols} from {Translator.Q(info.Name)}", null).ToDictionary(r => r[0])
            : null;
        var rows = Query($"{sql} RETURNING rowid, {cols}", prms);
        var changed = rows.Select(r => r.Skip(1).ToArray()).ToList();
        var inserted = action == TriggerActionType.Delete ? new List<object[]>() : changed;
        var deleted = action == TriggerActionType.Insert ? new List<object[]>()
            : action == TriggerActionType.Delete ? changed
            : rows.Select(r => before[r[0]].Skip(1).ToArray()).ToList();

        var tables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (name, values) in new[] { ("inserted", inserted), ("deleted", deleted) })
        {
            string temp = $"#{name}~{++triggerTableCount}";
            NonQuery($"create temp table {Translator.Q(temp)} ({string.Join(", ", info.Cols.Select(c => Translator.Q(c.Name) + " " + c.Type.SqliteDecl()))})", null);
            foreach (var v in values)
                NonQuery($"insert into {Translator.Q(temp)} values ({string.Join(", ", v.Select((_, i) => "@v" + i))})",
                    v.Select((x, i) => (k: "@v" + i, x)).ToDictionary(p => p.k, p => p.x));
            tables[name] = temp;
        }
        long rowCount = rows.Count;
        bool noCount = NoCount;
        triggerTables.Push(tables);
        try
        {
            foreach (var t in triggers)
            {
                var frame = new Frame(t.Name.BaseIdentifier.Value);
                NoCount = true;
                PreDeclare(t.StatementList.Statements, frame);
                RunList(t.StatementList.Statements, frame);
                foreach (string temp in frame.TempTables)
                    NonQuery($"drop table if exists temp.{Translator.Q(temp)}", null);
            }
        }
        finally
        {
            triggerTables.Pop();
            NoCount = noCount;
            foreach (string temp in tables.Values)
                NonQuery($"drop table if exists temp.{Translator.Q(temp)}", null);
        }
        RowCount = rowCount;
        return rowCount;
    }
}
