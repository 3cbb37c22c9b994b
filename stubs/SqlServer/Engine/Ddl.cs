// Part of the stand-in for SQL Server: data definition (tables, alias types, procedures, functions, views, triggers).
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServer;

public sealed partial class Session
{
    static string FullText(TSqlFragment f)
    {
        var sb = new System.Text.StringBuilder();
        for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex; i++) sb.Append(f.ScriptTokenStream[i].Text);
        return sb.ToString();
    }

    Flow Ddl(TSqlStatement st, Frame frame)
    {
        switch (st)
        {
            case CreateTableStatement ct:
                CreateTable(ct, frame);
                break;
            case CreateTypeUddtStatement ty:
                Db.AddAliasType(Conn, ty.Name.BaseIdentifier.Value, ResolveType(ty.DataType));
                break;
            case ProcedureStatementBody p:
                // An ALTER of an object that does not exist is saved as new here, whereas SQL
                // Server raises error 208; only CREATE checks for a clash.
                Db.SaveObject(Conn, p.ProcedureReference.Name.BaseIdentifier.Value, "P", FullText(p), p is not CreateProcedureStatement);
                break;
            case FunctionStatementBody fn:
            {
                string kind = fn.ReturnType switch
                {
                    ScalarFunctionReturnType => "FN",
                    SelectFunctionReturnType => "IF",
                    _ => throw Unsupported(fn.ReturnType)
                };
                Db.SaveObject(Conn, fn.Name.BaseIdentifier.Value, kind, FullText(fn), fn is not CreateFunctionStatement);
                break;
            }
            case TriggerStatementBody tg:
                // INSTEAD OF triggers and database-level or server-level triggers are refused
                // here, though SQL Server supports both.
                if (tg.TriggerType == TriggerType.InsteadOf || tg.TriggerObject.TriggerScope != TriggerScope.Normal) throw Unsupported(tg);
                Db.SaveObject(Conn, tg.Name.BaseIdentifier.Value, "TR", FullText(tg), tg is not CreateTriggerStatement);
                break;
            case ViewStatementBody v:
                Db.SaveObject(Conn, v.SchemaObjectName.BaseIdentifier.Value, "V", FullText(v), v is not CreateViewStatement);
                break;
            case DropTableStatement dt:
                foreach (var o in dt.Objects)
                {
                    string name = o.BaseIdentifier.Value;
                    var t = Table(name);
                    if (t == null)
                    {
                        if (dt.IsIfExists) continue;
                        throw Conv.Error(3701, $"Cannot drop the table '{name}', because it does not exist or you do not have permission.", 11);
                    }
                    NonQuery($"drop table {(t.Temp ? "temp." : "")}{Translator.Q(t.Name)}", null);
                    frame.TempTables.Remove(name);
                }
                break;
            default:
                throw Unsupported(st);
        }
        return Flow.Next;
    }

    static string ColumnName(ColumnWithSortOrder c) => c.Column.MultiPartIdentifier.Identifiers.Last().Value;

    void CreateTable(CreateTableStatement ct, Frame frame)
    {
        string name = ct.SchemaObjectName.BaseIdentifier.Value;
        bool temp = name.StartsWith('#');
        if (Table(name) != null)
            throw Conv.Error(2714, $"There is already an object named '{name}' in the database.");
        var def = ct.Definition;
        string table = name.TrimStart('#');
        var pk = def.TableConstraints.OfType<UniqueConstraintDefinition>().FirstOrDefault(u => u.IsPrimaryKey);
        var pkCols = pk?.Columns.Select(ColumnName).ToList() ?? new List<string>();
        string pkName = pk?.ConstraintIdentifier?.Value;
        foreach (var c in def.ColumnDefinitions)
            foreach (var u in c.Constraints.OfType<UniqueConstraintDefinition>().Where(u => u.IsPrimaryKey))
            {
                // A column-level PRIMARY KEY overrides any earlier one, whereas SQL Server rejects
                // a second primary key with error 8110.
                pkCols = new List<string> { c.ColumnIdentifier.Value };
                pkName = u.ConstraintIdentifier?.Value;
            }
        // Unnamed keys are named PK_table, and below UQ_table_n, not the generated names with a
        // hex suffix that SQL Server gives.
        pkName ??= "PK_" + table;
        var identity = def.ColumnDefinitions.FirstOrDefault(c => c.IdentityOptions != null);
        var parts = new List<string>();
        var uniques = new List<(string name, List<string> cols)>();
        // A computed column reads the table's other columns of the same row.
        var own = def.ColumnDefinitions.Where(c => c.ComputedColumnExpression == null)
            .Select(c => new Col { Name = c.ColumnIdentifier.Value, Type = ResolveType(c.DataType), Sql = Translator.Q(c.ColumnIdentifier.Value) }).ToList();
        foreach (var c in def.ColumnDefinitions)
        {
            string col = c.ColumnIdentifier.Value;
            if (c.ComputedColumnExpression != null)
            {
                parts.Add(ComputedColumnSql(c, own, frame));
                continue;
            }
            if (c == identity)
            {
                string cn = pkCols.Count == 1 && pkCols[0].Equals(col, StringComparison.OrdinalIgnoreCase) ? pkName : "PK_" + table + "_" + col;
                // The identity seed and increment are never read, so SQLite AUTOINCREMENT numbers
                // rows from 1 in steps of 1.
                parts.Add($"{Translator.Q(col)} INTEGER CONSTRAINT {Translator.Q(cn)} PRIMARY KEY AUTOINCREMENT");
                continue;
            }
            parts.Add(ColumnSql(c, pkCols.Contains(col, StringComparer.OrdinalIgnoreCase), frame));
            foreach (var u in c.Constraints.OfType<UniqueConstraintDefinition>().Where(u => !u.IsPrimaryKey))
                uniques.Add((u.ConstraintIdentifier?.Value, new List<string> { col }));
        }
        if (pkCols.Count > 0 && !(identity != null && pkCols.Count == 1 && pkCols[0].Equals(identity.ColumnIdentifier.Value, StringComparison.OrdinalIgnoreCase)))
        {
            if (identity != null) uniques.Add((pkName, pkCols));
            else parts.Add($"CONSTRAINT {Translator.Q(pkName)} PRIMARY KEY ({string.Join(", ", pkCols.Select(Translator.Q))})");
        }
        foreach (var u in def.TableConstraints.OfType<UniqueConstraintDefinition>().Where(u => !u.IsPrimaryKey))
            uniques.Add((u.ConstraintIdentifier?.Value, u.Columns.Select(ColumnName).ToList()));
        for (int i = 0; i < uniques.Count; i++)
            parts.Add($"CONSTRAINT {Translator.Q(uniques[i].name ?? $"UQ_{table}_{i + 1}")} UNIQUE ({string.Join(", ", uniques[i].cols.Select(Translator.Q))})");
        NonQuery($"create {(temp ? "temp " : "")}table {Translator.Q(name)} ({string.Join(", ", parts)})", null);
        if (temp && frame.InProc) frame.TempTables.Add(name);
    }

    /// <summary>A computed column (name as expression): a SQLite generated column, computed when read.</summary>
    string ComputedColumnSql(ColumnDefinition c, List<Col> own, Frame frame)
    {
        var tr = new Translator(this, frame);
        var scope = new Scope(null);
        scope.Sources.Add(new Source { Alias = "", SqlAlias = "", Cols = own });
        var e = tr.Scalar(c.ComputedColumnExpression, scope);
        if (tr.Params.Count > 0) throw Unsupported(c);
        var t = e.Type.IsUnknown ? TsType.Int : e.Type;
        return $"{Translator.Q(c.ColumnIdentifier.Value)} {t.SqliteDecl()}{(t.IsString ? " COLLATE NOCASE" : "")} GENERATED ALWAYS AS ({e.Sql}) VIRTUAL";
    }

    string ColumnSql(ColumnDefinition c, bool primaryKey, Frame frame)
    {
        if (c.ComputedColumnExpression != null) throw Unsupported(c);
        var t = ResolveType(c.DataType);
        string sql = $"{Translator.Q(c.ColumnIdentifier.Value)} {t.SqliteDecl()}";
        if (t.IsString) sql += " COLLATE NOCASE";
        // Only NOT NULL and DEFAULT reach the column; CHECK and foreign-key constraints, which SQL
        // Server enforces, are not written.
        if (primaryKey || c.Constraints.OfType<NullableConstraintDefinition>().Any(n => !n.Nullable)) sql += " NOT NULL";
        if (c.DefaultConstraint != null)
        {
            var tr = new Translator(this, frame);
            var e = tr.ConvertTo(tr.Scalar(c.DefaultConstraint.Expression, new Scope(null)), t);
            if (tr.Params.Count > 0) throw Unsupported(c.DefaultConstraint);
            sql += $" DEFAULT ({e.Sql})";
        }
        return sql;
    }
}
