// Part of the stand-in for SQL Server: writes T-SQL queries and data statements out as SQLite statements, typing every expression.
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServer;

sealed class Col
{
    public string Name;
    public TsType Type;
    public string Sql;
    public bool Identity;
    public bool Computed;
}

/// <summary>A table, view, derived table, CTE or function in a FROM clause, under its T-SQL alias.</summary>
sealed class Source
{
    public string Alias;
    public string SqlAlias;
    public List<Col> Cols;
}

/// <summary>The names a query can see: its FROM sources, then the outer query's (correlated subqueries).</summary>
sealed class Scope
{
    public readonly Scope Outer;
    public readonly List<Source> Sources = new();
    public Dictionary<string, (string sqlName, List<Col> cols)> Ctes;
    public Scope(Scope outer) { Outer = outer; }
}

/// <summary>A translated expression: SQLite text and inferred T-SQL type (IsConst: a literal whose Value is known now).</summary>
sealed class Expr
{
    public string Sql;
    public TsType Type;
    public bool IsColumn;
    public bool IsConst;
    public object Value;
    public Expr(string sql, TsType type) { Sql = sql; Type = type; }
}

sealed class QueryOut
{
    public string Sql;
    public List<Col> Cols;
    public List<Variable> Assignments;
}

sealed partial class Translator
{
    readonly Session s;
    readonly Frame frame;
    public readonly Dictionary<string, object> Params = new();
    /// <summary>The table a data statement writes (set by Dml).</summary>
    public string DmlTable;
    readonly Dictionary<Variable, string> varNames = new();
    Dictionary<string, Expr> bindings;
    int inline;
    int nextAlias;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public Translator(Session session, Frame frame) { s = session; this.frame = frame; }

    public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    public static string Lit(string text) => "'" + text.Replace("'", "''") + "'";

    /// <summary>A CLR value as a SQLite literal in storage form.</summary>
    public static string Literal(object v) => Conv.ToStorage(v) switch
    {
        DBNull => "NULL",
        long l => l.ToString(Inv),
        double d => d.ToString("R", Inv) is var t && (t.Contains('.') || t.Contains('E')) ? t : t + ".0",
        string str => Lit(str),
        byte[] b => "X'" + Convert.ToHexString(b) + "'",
        var o => Lit(o.ToString())
    };

    static SqlError Unsupported(TSqlFragment f) =>
        Conv.Error(40515, $"The stand-in SQL Server does not support {f.GetType().Name}: {Session.Text(f)}");

    static string Code(TsType t) => t.Kind switch
    {
        TypeKind.Decimal => $"decimal({t.Precision},{t.Scale})",
        TypeKind.String => $"nvarchar({t.Length})",
        TypeKind.Binary => $"varbinary({t.Length})",
        TypeKind.Unknown => "",
        _ => t.Name
    };

    // ---- statements ----

    public QueryOut SelectQuery(SelectStatement sel)
    {
        var scope = new Scope(null);
        string with = With(sel.WithCtesAndXmlNamespaces, scope);
        var q = Query(sel.QueryExpression, scope, true);
        q.Sql = with + q.Sql;
        return q;
    }

    string With(WithCtesAndXmlNamespaces w, Scope scope)
    {
        if (w == null || w.CommonTableExpressions.Count == 0) return "";
        scope.Ctes = new Dictionary<string, (string, List<Col>)>(StringComparer.OrdinalIgnoreCase);
        var parts = new List<string>();
        foreach (var cte in w.CommonTableExpressions)
        {
            string name = cte.ExpressionName.Value;
            string sqlName = inline > 0 ? name + "~" + (++nextAlias) : name;
            // A recursive CTE: its anchor (the first member) gives the columns before the recursive member is read.
            var anchor = cte.QueryExpression;
            while (anchor is BinaryQueryExpression b) anchor = b.FirstQueryExpression;
            var inner = new Scope(scope);
            if (anchor != cte.QueryExpression)
            {
                var a = Query(anchor, inner);
                scope.Ctes[name] = (sqlName, Rename(a.Cols, cte.Columns));
            }
            var q = Query(cte.QueryExpression, inner);
            var cols = Rename(q.Cols, cte.Columns);
            scope.Ctes[name] = (sqlName, cols);
            parts.Add($"{Q(sqlName)}({string.Join(", ", cols.Select(c => Q(c.Name)))}) AS ({q.Sql})");
        }
        return "WITH RECURSIVE " + string.Join(", ", parts) + " ";
    }

    static List<Col> Rename(List<Col> cols, IList<Identifier> names)
    {
        var result = cols.Select((c, i) => new Col { Name = names != null && i < names.Count ? names[i].Value : c.Name, Type = c.Type }).ToList();
        for (int i = 0; i < result.Count; i++)
            if (string.IsNullOrEmpty(result[i].Name)) result[i].Name = "c" + (i + 1);
        return result;
    }

    public QueryOut Query(QueryExpression qe, Scope outer, bool top = false)
    {
        switch (qe)
        {
            case QuerySpecification qs:
                return Spec(qs, outer, top);
            case QueryParenthesisExpression qp:
            {
                var inner = Query(qp.QueryExpression, outer, top);
                string sql = $"SELECT * FROM ({inner.Sql})";
                if (qp.OrderByClause != null) sql += CompoundOrder(qp.OrderByClause, inner.Cols);
                return new QueryOut { Sql = sql, Cols = inner.Cols, Assignments = inner.Assignments };
            }
            case BinaryQueryExpression b:
            {
                var left = Member(b.FirstQueryExpression, outer);
                var right = Member(b.SecondQueryExpression, outer);
                if (left.Cols.Count != right.Cols.Count)
                    throw Conv.Error(205, "All queries combined using a UNION, INTERSECT or EXCEPT operator must have an equal number of expressions in their target lists.");
                string op = b.BinaryQueryExpressionType switch
                {
                    BinaryQueryExpressionType.Union => b.All ? " UNION ALL " : " UNION ",
                    BinaryQueryExpressionType.Except => " EXCEPT ",
                    _ => " INTERSECT "
                };
                var cols = left.Cols.Select((c, i) => new Col { Name = c.Name, Type = TsType.Combine(c.Type, right.Cols[i].Type) }).ToList();
                string sql = left.Sql + op + right.Sql;
                if (b.OrderByClause != null) sql += CompoundOrder(b.OrderByClause, cols);
                return new QueryOut { Sql = sql, Cols = cols };
            }
        }
        throw Unsupported(qe);
    }

    QueryOut Member(QueryExpression qe, Scope outer)
    {
        var q = Query(qe, outer);
        if (qe is QuerySpecification qs && (qs.OrderByClause != null || qs.TopRowFilter != null) || qe is QueryParenthesisExpression)
            q.Sql = $"SELECT * FROM ({q.Sql})";
        return q;
    }

    string CompoundOrder(OrderByClause order, List<Col> cols)
    {
        var items = new List<string>();
        foreach (var o in order.OrderByElements)
        {
            int index = -1;
            if (o.Expression is IntegerLiteral il) index = int.Parse(il.Value) - 1;
            else if (o.Expression is ColumnReferenceExpression cr)
                index = cols.FindIndex(c => c.Name.Equals(cr.MultiPartIdentifier.Identifiers.Last().Value, StringComparison.OrdinalIgnoreCase));
            if (index < 0 || index >= cols.Count)
                throw Conv.Error(104, "ORDER BY items must appear in the select list if the statement contains a UNION, INTERSECT or EXCEPT operator.");
            // COLLATE NOCASE folds only ASCII letters, so string ordering here can differ from SQL
            // Server's case-insensitive default collations for letters outside ASCII, such as
            // accented ones.
            items.Add((index + 1) + (cols[index].Type.IsString ? " COLLATE NOCASE" : "") + (o.SortOrder == SortOrder.Descending ? " DESC" : ""));
        }
        return " ORDER BY " + string.Join(", ", items);
    }

    QueryOut Spec(QuerySpecification q, Scope outer, bool top)
    {
        var scope = new Scope(outer);
        var sb = new StringBuilder("SELECT ");
        if (q.UniqueRowFilter == UniqueRowFilter.Distinct) sb.Append("DISTINCT ");
        string from = q.FromClause != null ? " FROM " + string.Join(", ", q.FromClause.TableReferences.Select(t => TableRef(t, scope))) : "";
        var cols = new List<Col>();
        var items = new List<string>();
        List<Variable> assigns = null;
        foreach (var el in q.SelectElements)
        {
            switch (el)
            {
                case SelectStarExpression star:
                {
                    var sources = star.Qualifier == null ? scope.Sources : new List<Source> { FindSource(scope, star.Qualifier.Identifiers.Last().Value, true) };
                    if (sources.Count == 0) throw Conv.Error(263, "Must specify table to select from.");
                    foreach (var src in sources)
                        foreach (var c in src.Cols)
                        {
                            items.Add($"{c.Sql} AS {Q(c.Name)}");
                            cols.Add(new Col { Name = c.Name, Type = c.Type });
                        }
                    break;
                }
                case SelectScalarExpression se:
                {
                    var e = Scalar(se.Expression, scope);
                    string name = se.ColumnName?.Value
                        ?? (se.Expression is ColumnReferenceExpression cr && cr.ColumnType == ColumnType.Regular ? cr.MultiPartIdentifier.Identifiers.Last().Value : null);
                    items.Add($"{e.Sql} AS {Q(name ?? "c" + (items.Count + 1))}");
                    cols.Add(new Col { Name = name ?? "", Type = e.Type });
                    break;
                }
                case SelectSetVariable sv:
                {
                    if (!top) throw Unsupported(sv);
                    var v = Session.VariableOf(sv.Variable.Name, frame);
                    ScalarExpression value = sv.AssignmentKind == AssignmentKind.Equals ? sv.Expression
                        : new BinaryExpression { FirstExpression = sv.Variable, SecondExpression = sv.Expression, BinaryExpressionType = Session.Compound(sv.AssignmentKind) };
                    var e = Scalar(value, scope);
                    items.Add($"{e.Sql} AS {Q("c" + (items.Count + 1))}");
                    cols.Add(new Col { Name = "", Type = e.Type });
                    (assigns ??= new List<Variable>()).Add(v);
                    break;
                }
                default:
                    throw Unsupported(el);
            }
        }
        if (assigns != null && assigns.Count != items.Count)
            throw Conv.Error(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 15);
        sb.Append(string.Join(", ", items)).Append(from);
        if (q.WhereClause?.SearchCondition != null) sb.Append(" WHERE ").Append(Bool(q.WhereClause.SearchCondition, scope));
        // Only plain GROUP BY expressions are accepted; ROLLUP, CUBE and GROUPING SETS, which SQL
        // Server supports, end in the unsupported error.
        if (q.GroupByClause != null)
            sb.Append(" GROUP BY ").Append(string.Join(", ", q.GroupByClause.GroupingSpecifications.Select(g =>
                g is ExpressionGroupingSpecification eg ? Scalar(eg.Expression, scope).Sql : throw Unsupported(g))));
        if (q.HavingClause != null) sb.Append(" HAVING ").Append(Bool(q.HavingClause.SearchCondition, scope));
        if (q.OrderByClause != null)
            sb.Append(" ORDER BY ").Append(string.Join(", ", q.OrderByClause.OrderByElements.Select(o => OrderItem(o, scope, cols))));
        if (q.TopRowFilter != null)
        {
            if (q.TopRowFilter.Percent)
            {
                // TOP ... PERCENT is accepted only as 100 PERCENT, and it then adds no LIMIT; SQL
                // Server accepts any percentage.
                if (q.TopRowFilter.Expression is not IntegerLiteral { Value: "100" }) throw Unsupported(q.TopRowFilter);
            }
            else sb.Append(" LIMIT ").Append(Scalar(q.TopRowFilter.Expression, scope).Sql);
        }
        // OFFSET is accepted here without an ORDER BY, whereas SQL Server rejects OFFSET ... FETCH
        // in a query that has no ORDER BY.
        if (q.OffsetClause != null)
        {
            if (q.TopRowFilter == null)
                sb.Append(" LIMIT ").Append(q.OffsetClause.FetchExpression != null ? Scalar(q.OffsetClause.FetchExpression, scope).Sql : "-1");
            sb.Append(" OFFSET ").Append(Scalar(q.OffsetClause.OffsetExpression, scope).Sql);
        }
        return new QueryOut { Sql = sb.ToString(), Cols = cols, Assignments = assigns };
    }

    string OrderItem(ExpressionWithSortOrder o, Scope scope, List<Col> cols)
    {
        string desc = o.SortOrder == SortOrder.Descending ? " DESC" : "";
        if (o.Expression is IntegerLiteral il)
        {
            int i = int.Parse(il.Value) - 1;
            return il.Value + (i >= 0 && i < cols.Count && cols[i].Type.IsString ? " COLLATE NOCASE" : "") + desc;
        }
        if (o.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier.Identifiers.Count == 1)
        {
            int i = cols.FindIndex(c => c.Name.Equals(cr.MultiPartIdentifier.Identifiers[0].Value, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) return (i + 1) + (cols[i].Type.IsString ? " COLLATE NOCASE" : "") + desc;
        }
        var e = Scalar(o.Expression, scope);
        return (e.Type.IsString && !e.IsColumn ? $"({e.Sql}) COLLATE NOCASE" : e.Sql) + desc;
    }

    // ---- FROM ----

    Source FindSource(Scope scope, string alias, bool here)
    {
        for (var sc = scope; sc != null; sc = here ? null : sc.Outer)
        {
            var src = sc.Sources.LastOrDefault(x => x.Alias.Equals(alias, StringComparison.OrdinalIgnoreCase));
            if (src != null) return src;
        }
        if (here) throw Conv.Error(4104, $"The multi-part identifier \"{alias}\" could not be bound.");
        return null;
    }

    Source AddSource(Scope scope, string alias, IEnumerable<Col> cols)
    {
        string sqlAlias = inline > 0 ? alias + "~" + (++nextAlias) : alias;
        var src = new Source
        {
            Alias = alias,
            SqlAlias = sqlAlias,
            Cols = cols.Select(c => new Col { Name = c.Name, Type = c.Type, Identity = c.Identity, Sql = Q(sqlAlias) + "." + Q(c.Name) }).ToList()
        };
        scope.Sources.Add(src);
        return src;
    }

    string TableRef(TableReference t, Scope scope)
    {
        switch (t)
        {
            case NamedTableReference n:
            {
                var (sql, cols) = Named(n.SchemaObject, scope);
                var src = AddSource(scope, n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value, cols);
                return $"{sql} AS {Q(src.SqlAlias)}";
            }
            case QueryDerivedTable d:
            {
                var q = Query(d.QueryExpression, scope.Outer ?? new Scope(null));
                var src = AddSource(scope, d.Alias?.Value ?? "_", Rename(q.Cols, d.Columns));
                string inner = d.Columns.Count > 0
                    ? $"SELECT {string.Join(", ", src.Cols.Select((c, i) => $"{Q(q.Cols[i].Name == "" ? "c" + (i + 1) : q.Cols[i].Name)} AS {Q(c.Name)}"))} FROM ({q.Sql})"
                    : q.Sql;
                return $"({inner}) AS {Q(src.SqlAlias)}";
            }
            case SchemaObjectFunctionTableReference f:
            {
                var (sql, cols) = TableFunction(f.SchemaObject.BaseIdentifier.Value, f.Parameters, scope);
                var src = AddSource(scope, f.Alias?.Value ?? f.SchemaObject.BaseIdentifier.Value, Rename(cols, f.Columns));
                return $"({sql}) AS {Q(src.SqlAlias)}";
            }
            case QualifiedJoin j:
            {
                string left = TableRef(j.FirstTableReference, scope);
                string right = TableRef(j.SecondTableReference, scope);
                string kind = j.QualifiedJoinType switch
                {
                    QualifiedJoinType.Inner => "JOIN", QualifiedJoinType.LeftOuter => "LEFT JOIN",
                    QualifiedJoinType.RightOuter => "RIGHT JOIN", _ => "FULL JOIN"
                };
                return $"{left} {kind} {right} ON {Bool(j.SearchCondition, scope)}";
            }
            // Among unqualified joins only CROSS JOIN is written out; CROSS APPLY and OUTER APPLY,
            // which SQL Server supports, end in the unsupported error.
            case UnqualifiedJoin u when u.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin:
                return $"{TableRef(u.FirstTableReference, scope)} CROSS JOIN {TableRef(u.SecondTableReference, scope)}";
            case JoinParenthesisTableReference p:
                return "(" + TableRef(p.Join, scope) + ")";
        }
        throw Unsupported(t);
    }

    static string FullName(SchemaObjectName n) => string.Join(".", n.Identifiers.Select(i => i.Value));

    (string sql, List<Col> cols) Named(SchemaObjectName so, Scope scope)
    {
        string name = so.BaseIdentifier.Value;
        string schema = so.SchemaIdentifier?.Value;
        string db = so.DatabaseIdentifier?.Value;
        if (string.Equals(schema, "sys", StringComparison.OrdinalIgnoreCase) || string.Equals(db, "master", StringComparison.OrdinalIgnoreCase))
            return SystemView(name, so);
        if (schema == null)
            for (var sc = scope; sc != null; sc = sc.Outer)
                if (sc.Ctes != null && sc.Ctes.TryGetValue(name, out var cte))
                    return (Q(cte.sqlName), cte.cols);
        if (!name.StartsWith('#'))
        {
            var obj = s.Db.Object(name);
            if (obj != null && obj.Kind == "V")
            {
                var view = (ViewStatementBody)s.Db.Parsed(obj);
                var saved = bindings;
                bindings = new Dictionary<string, Expr>();
                inline++;
                try
                {
                    var vs = new Scope(null);
                    string with = With(view.SelectStatement.WithCtesAndXmlNamespaces, vs);
                    var q = Query(view.SelectStatement.QueryExpression, vs);
                    var cols = Rename(q.Cols, view.Columns);
                    string sql = view.Columns.Count > 0
                        ? $"SELECT {string.Join(", ", cols.Select((c, i) => $"{Q(q.Cols[i].Name == "" ? "c" + (i + 1) : q.Cols[i].Name)} AS {Q(c.Name)}"))} FROM ({with}{q.Sql})"
                        : with + q.Sql;
                    return ("(" + sql + ")", cols);
                }
                finally { bindings = saved; inline--; }
            }
        }
        var table = s.Table(s.TriggerTable(name) ?? name) ?? throw Conv.Error(208, $"Invalid object name '{FullName(so)}'.");
        return (Q(table.Name), table.Cols);
    }

    (string sql, List<Col> cols) SystemView(string name, SchemaObjectName so)
    {
        switch (name.ToLowerInvariant())
        {
            case "types":
                // user_type_id and system_type_id both come from the row number in __types, not
                // from SQL Server's fixed type ids.
                return ("(SELECT name, max_length, precision, scale, is_user_defined, rowid AS user_type_id, rowid AS system_type_id FROM \"__types\")",
                    new List<Col>
                    {
                        new() { Name = "name", Type = TsType.SysName }, new() { Name = "max_length", Type = new TsType(TypeKind.SmallInt) },
                        new() { Name = "precision", Type = new TsType(TypeKind.TinyInt) }, new() { Name = "scale", Type = new TsType(TypeKind.TinyInt) },
                        new() { Name = "is_user_defined", Type = TsType.Bit }, new() { Name = "user_type_id", Type = TsType.Int },
                        new() { Name = "system_type_id", Type = new TsType(TypeKind.TinyInt) }
                    });
            case "dm_exec_connections":
            {
                // Only four columns are offered, with net_transport always 'TCP' and auth_scheme
                // always 'SQL'; SQL Server's view has many more columns and reports the actual
                // transport and authentication.
                var rows = s.Db.Connections().Select(c => $"SELECT {c.spid} AS session_id, {Lit(c.address)} AS client_net_address, 'TCP' AS net_transport, 'SQL' AS auth_scheme").ToList();
                string sql = rows.Count > 0 ? string.Join(" UNION ALL ", rows) : "SELECT NULL AS session_id, NULL AS client_net_address, NULL AS net_transport, NULL AS auth_scheme WHERE 0";
                return ("(" + sql + ")", new List<Col>
                {
                    new() { Name = "session_id", Type = TsType.Int }, new() { Name = "client_net_address", Type = new TsType(TypeKind.String, 48) },
                    new() { Name = "net_transport", Type = new TsType(TypeKind.String, 40) }, new() { Name = "auth_scheme", Type = new TsType(TypeKind.String, 40) }
                });
            }
            case "database_files":
            {
                // One fixed row is returned whatever the session's database, always named master
                // and with a master.mdf path under the database folder; SQL Server lists the
                // current database's files, its log file included.
                string path = s.Db.Folder.Replace('/', '\\').TrimEnd('\\') + "\\Data\\master.mdf";
                return ($"(SELECT 1 AS file_id, {Lit(path)} AS physical_name, 'master' AS name, 0 AS type)", new List<Col>
                {
                    new() { Name = "file_id", Type = TsType.Int }, new() { Name = "physical_name", Type = new TsType(TypeKind.String, 260) },
                    new() { Name = "name", Type = TsType.SysName }, new() { Name = "type", Type = new TsType(TypeKind.TinyInt) }
                });
            }
            case "objects":
                // Only name, object_id and type are exposed, where SQL Server's sys.objects also
                // has columns such as schema_id and create_date. Ids are SQLite rowids for tables
                // and 1000000 plus the rowid for __objects rows.
                return ("(SELECT name, rowid AS object_id, 'U' AS type FROM sqlite_master WHERE type = 'table' AND name NOT LIKE '\\_\\_%' ESCAPE '\\' AND name NOT LIKE 'sqlite%' " +
                        "UNION ALL SELECT name, 1000000 + rowid, kind FROM \"__objects\")",
                    new List<Col> { new() { Name = "name", Type = TsType.SysName }, new() { Name = "object_id", Type = TsType.Int }, new() { Name = "type", Type = TsType.Str(2) } });
        }
        throw Conv.Error(208, $"Invalid object name '{FullName(so)}'.");
    }

    /// <summary>An inline table-valued function, written out as its query with the arguments put in for the parameters.</summary>
    (string sql, List<Col> cols) TableFunction(string name, IList<ScalarExpression> args, Scope scope)
    {
        var obj = s.Db.Object(name);
        if (obj == null || obj.Kind != "IF")
            throw Conv.Error(208, $"Invalid object name '{name}'.");
        var fn = (FunctionStatementBody)s.Db.Parsed(obj);
        var env = Arguments(fn, args, scope);
        var saved = bindings;
        bindings = env;
        inline++;
        try
        {
            var select = ((SelectFunctionReturnType)fn.ReturnType).SelectStatement;
            var fs = new Scope(null);
            string with = With(select.WithCtesAndXmlNamespaces, fs);
            var q = Query(select.QueryExpression, fs);
            return (with + q.Sql, Rename(q.Cols, null));
        }
        finally { bindings = saved; inline--; }
    }

    Dictionary<string, Expr> Arguments(FunctionStatementBody fn, IList<ScalarExpression> args, Scope scope)
    {
        if (args.Count > fn.Parameters.Count)
            throw Conv.Error(8144, $"Procedure or function {fn.Name.BaseIdentifier.Value} has too many arguments specified.");
        // This raises error 217 once more than 20 inline views or functions are nested, although
        // SQL Server's nesting limit is 32 levels.
        if (inline > 20)
            throw Conv.Error(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
        var env = new Dictionary<string, Expr>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < fn.Parameters.Count; i++)
        {
            var p = fn.Parameters[i];
            var t = s.ResolveType(p.DataType);
            Expr a;
            if (i < args.Count && args[i] is not DefaultLiteral) a = Scalar(args[i], scope);
            else if (p.Value != null)
            {
                var saved = bindings;
                bindings = new Dictionary<string, Expr>();
                try { a = Scalar(p.Value, new Scope(null)); } finally { bindings = saved; }
            }
            else throw Conv.Error(313, $"An insufficient number of arguments were supplied for the procedure or function {fn.Name.BaseIdentifier.Value}.");
            var c = ConvertTo(a, t);
            env[p.VariableName.Value] = new Expr(c.IsConst ? c.Sql : "(" + c.Sql + ")", t) { IsConst = c.IsConst, Value = c.Value };
        }
        return env;
    }

    // ---- data statements ----

    public string Dml(DataModificationStatement st) => st switch
    {
        InsertStatement i => Insert(i),
        UpdateStatement u => Update(u),
        DeleteStatement d => Delete(d),
        _ => throw Unsupported(st)
    };

    Session.TableInfo Target(TableReference t, out NamedTableReference named)
    {
        named = t as NamedTableReference ?? throw Unsupported(t);
        string name = named.SchemaObject.BaseIdentifier.Value;
        return s.Table(name) ?? throw Conv.Error(208, $"Invalid object name '{FullName(named.SchemaObject)}'.");
    }

    List<Col> InsertColumns(InsertSpecification spec, Session.TableInfo table)
    {
        if (spec.Columns.Count == 0) return table.Cols.Where(c => !c.Identity && !c.Computed).ToList();
        return spec.Columns.Select(c =>
        {
            string n = c.MultiPartIdentifier.Identifiers.Last().Value;
            return table.Cols.FirstOrDefault(x => x.Name.Equals(n, StringComparison.OrdinalIgnoreCase)) ?? throw Conv.Error(207, $"Invalid column name '{n}'.");
        }).ToList();
    }

    string Insert(InsertStatement ins)
    {
        // The INSERT's TOP and OUTPUT clauses are never read, so they have no effect here, unlike
        // in SQL Server.
        var spec = ins.InsertSpecification;
        var scope = new Scope(null);
        string with = With(ins.WithCtesAndXmlNamespaces, scope);
        var table = Target(spec.Target, out _);
        DmlTable = table.Name;
        var cols = InsertColumns(spec, table);
        string head = $"INSERT INTO {Q(table.Name)} ({string.Join(", ", cols.Select(c => Q(c.Name)))}) ";
        switch (spec.InsertSource)
        {
            case ValuesInsertSource v when v.IsDefaultValues:
                return $"{with}INSERT INTO {Q(table.Name)} DEFAULT VALUES";
            case ValuesInsertSource v:
            {
                var rows = new List<string>();
                foreach (var row in v.RowValues)
                {
                    if (row.ColumnValues.Count != cols.Count)
                        throw Conv.Error(row.ColumnValues.Count > cols.Count ? 110 : 109, row.ColumnValues.Count > cols.Count
                            ? "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement."
                            : "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                    // A DEFAULT in a VALUES row is written as NULL, so the column's declared
                    // default is not used, whereas SQL Server inserts the default.
                    rows.Add("(" + string.Join(", ", row.ColumnValues.Select((e, i) =>
                        e is DefaultLiteral ? "NULL" : ConvertTo(Scalar(e, scope), cols[i].Type).Sql)) + ")");
                }
                return with + head + "VALUES " + string.Join(", ", rows);
            }
            case SelectInsertSource sel:
            {
                var q = Query(sel.Select, scope, false);
                if (q.Cols.Count != cols.Count)
                    throw Conv.Error(q.Cols.Count > cols.Count ? 121 : 120, q.Cols.Count > cols.Count
                        ? "The select list for the INSERT statement contains more items than the insert list. The number of SELECT values must match the number of INSERT columns."
                        : "The select list for the INSERT statement contains fewer items than the insert list. The number of SELECT values must match the number of INSERT columns.");
                var conv = q.Cols.Select((c, i) => ConvertTo(new Expr(Q("c" + i), c.Type), cols[i].Type).Sql).ToList();
                if (conv.Select((c, i) => c == Q("c" + i)).All(x => x))
                    return with + head + q.Sql;
                string src = $"{Q("~src")}({string.Join(", ", q.Cols.Select((_, i) => Q("c" + i)))}) AS ({q.Sql})";
                with = with == "" ? "WITH " + src + " " : with.TrimEnd() + ", " + src + " ";
                return with + head + $"SELECT {string.Join(", ", conv)} FROM {Q("~src")}";
            }
        }
        throw Unsupported(spec.InsertSource);
    }

    /// <summary>The table in a FROM clause that goes by this alias (or name, when it has no alias).</summary>
    static NamedTableReference FindNamed(IEnumerable<TableReference> refs, string name)
    {
        foreach (var t in refs)
        {
            var found = t switch
            {
                NamedTableReference n => (n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value).Equals(name, StringComparison.OrdinalIgnoreCase) ? n : null,
                JoinTableReference j => FindNamed(new[] { j.FirstTableReference, j.SecondTableReference }, name),
                JoinParenthesisTableReference p => FindNamed(new[] { p.Join }, name),
                _ => null
            };
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>UPDATE, and SQL Server's UPDATE ... FROM: the new values are computed by a query over the whole
    /// FROM clause, keyed by the target row's rowid, and SQLite's UPDATE ... FROM takes them from there.</summary>
    string Update(UpdateStatement u)
    {
        var spec = u.UpdateSpecification;
        var outer = new Scope(null);
        string with = With(u.WithCtesAndXmlNamespaces, outer);
        // TOP and OUTPUT, both allowed on UPDATE in SQL Server, end in the unsupported error here.
        if (spec.TopRowFilter != null || spec.OutputClause != null || spec.OutputIntoClause != null) throw Unsupported(spec);
        var target = spec.Target as NamedTableReference ?? throw Unsupported(spec.Target);
        string targetName = target.Alias?.Value ?? target.SchemaObject.BaseIdentifier.Value;
        var scope = new Scope(outer);
        var named = spec.FromClause != null ? FindNamed(spec.FromClause.TableReferences, targetName) ?? target : target;
        var info = s.Table(named.SchemaObject.BaseIdentifier.Value) ?? throw Conv.Error(208, $"Invalid object name '{FullName(named.SchemaObject)}'.");
        DmlTable = info.Name;
        string from;
        Source src;
        if (spec.FromClause == null)
        {
            src = AddSource(scope, info.Name, info.Cols);
            from = null;
        }
        else
        {
            var parts = spec.FromClause.TableReferences.Select(t => TableRef(t, scope)).ToList();
            src = scope.Sources.FirstOrDefault(x => x.Alias.Equals(targetName, StringComparison.OrdinalIgnoreCase));
            if (src == null)
            {
                src = AddSource(scope, info.Name, info.Cols);
                parts.Add($"{Q(info.Name)} AS {Q(src.SqlAlias)}");
            }
            from = string.Join(", ", parts);
        }
        var cols = new List<Col>();
        var values = new List<string>();
        foreach (var clause in spec.SetClauses)
        {
            // SET clauses that assign a variable, which SQL Server allows in UPDATE, end in the
            // unsupported error.
            if (clause is not AssignmentSetClause a || a.Column == null || a.Variable != null) throw Unsupported(clause);
            string name = a.Column.MultiPartIdentifier.Identifiers.Last().Value;
            var col = info.Cols.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? throw Conv.Error(207, $"Invalid column name '{name}'.");
            ScalarExpression value = a.AssignmentKind == AssignmentKind.Equals ? a.NewValue
                : new BinaryExpression { FirstExpression = a.Column, SecondExpression = a.NewValue, BinaryExpressionType = Session.Compound(a.AssignmentKind) };
            cols.Add(col);
            values.Add(ConvertTo(Scalar(value, scope), col.Type).Sql);
        }
        string where = spec.WhereClause?.SearchCondition != null ? " WHERE " + Bool(spec.WhereClause.SearchCondition, scope) : "";
        if (from == null)
            return $"{with}UPDATE {Q(info.Name)} AS {Q(src.SqlAlias)} SET {string.Join(", ", cols.Select((c, i) => $"{Q(c.Name)} = {values[i]}"))}{where}";
        string q = $"SELECT {Q(src.SqlAlias)}.rowid AS {Q("~rid")}, {string.Join(", ", values.Select((v, i) => $"{v} AS {Q("v" + i)}"))} FROM {from}{where}";
        return $"{with}UPDATE {Q(info.Name)} SET {string.Join(", ", cols.Select((c, i) => $"{Q(c.Name)} = {Q("~u")}.{Q("v" + i)}"))} " +
            $"FROM ({q}) AS {Q("~u")} WHERE {Q(info.Name)}.rowid = {Q("~u")}.{Q("~rid")}";
    }

    string Delete(DeleteStatement d)
    {
        var spec = d.DeleteSpecification;
        var outer = new Scope(null);
        string with = With(d.WithCtesAndXmlNamespaces, outer);
        // TOP and OUTPUT, both allowed on DELETE in SQL Server, end in the unsupported error here.
        if (spec.TopRowFilter != null || spec.OutputClause != null || spec.OutputIntoClause != null) throw Unsupported(spec);
        var target = spec.Target as NamedTableReference ?? throw Unsupported(spec.Target);
        string targetName = target.Alias?.Value ?? target.SchemaObject.BaseIdentifier.Value;
        var scope = new Scope(outer);
        if (spec.FromClause == null)
        {
            var info = s.Table(target.SchemaObject.BaseIdentifier.Value) ?? throw Conv.Error(208, $"Invalid object name '{FullName(target.SchemaObject)}'.");
            DmlTable = info.Name;
            var src = AddSource(scope, info.Name, info.Cols);
            string where = spec.WhereClause?.SearchCondition != null ? " WHERE " + Bool(spec.WhereClause.SearchCondition, scope) : "";
            return $"{with}DELETE FROM {Q(info.Name)} AS {Q(src.SqlAlias)}{where}";
        }
        string from = string.Join(", ", spec.FromClause.TableReferences.Select(t => TableRef(t, scope)));
        var found = scope.Sources.FirstOrDefault(x => x.Alias.Equals(targetName, StringComparison.OrdinalIgnoreCase));
        var named = FindNamed(spec.FromClause.TableReferences, targetName);
        if (found == null || named == null) throw Unsupported(spec);
        var table = s.Table(named.SchemaObject.BaseIdentifier.Value);
        DmlTable = table.Name;
        string cond = spec.WhereClause?.SearchCondition != null ? " WHERE " + Bool(spec.WhereClause.SearchCondition, scope) : "";
        return $"{with}DELETE FROM {Q(table.Name)} WHERE rowid IN (SELECT {Q(found.SqlAlias)}.rowid FROM {from}{cond})";
    }
}
