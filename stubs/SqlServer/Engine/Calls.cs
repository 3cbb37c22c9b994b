// Part of the stand-in for SQL Server: built-in and user function calls written out for SQLite.
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServer;

sealed partial class Translator
{
    static string DatePart(ScalarExpression e)
    {
        string p = e switch
        {
            ColumnReferenceExpression c => c.MultiPartIdentifier.Identifiers[^1].Value,
            Literal l => l.Value,
            _ => throw Unsupported(e)
        };
        return Functions.PartName(p) ?? throw Conv.Error(155, $"'{p}' is not a recognized datepart option.");
    }

    Expr DateArg(ScalarExpression e, Scope scope)
    {
        var x = Scalar(e, scope);
        return x.Type.IsDate || x.Type.IsUnknown && !x.IsConst ? x : ConvertTo(x, TsType.DateTime);
    }

    Expr Function(FunctionCall f, Scope scope)
    {
        string name = f.FunctionName.Value.ToLowerInvariant();
        var args = f.Parameters;
        // Any call target that is a multi-part identifier, such as dbo.f(...), goes to a user
        // function looked up by its bare name, with the schema part dropped; SQL Server resolves
        // the name within that schema.
        if (f.CallTarget != null)
        {
            if (f.CallTarget is MultiPartIdentifierCallTarget) return UserFunction(f.FunctionName.Value, args, scope);
            throw Unsupported(f);
        }
        Expr A(int i) => Scalar(args[i], scope);
        void Count(int min, int max)
        {
            if (args.Count < min || args.Count > max)
                throw Conv.Error(174, $"The {name} function requires {min} argument(s).", 15);
        }
        if (f.OverClause != null) return Window(f, name, scope);
        switch (name)
        {
            case "isnull":
            {
                Count(2, 2);
                var a = A(0);
                var b = A(1);
                var t = a.Type.IsUnknown ? b.Type : a.Type;
                return new Expr($"coalesce({a.Sql}, {ConvertTo(b, t).Sql})", t);
            }
            case "getdate":
                return new Expr("ts_now()", TsType.DateTime);
            case "suser_sname":
                return Const(s.Login, TsType.SysName);
            case "db_name":
                return Const(s.Database, TsType.SysName);
            case "db_id":
                // Always 5 here, whatever the argument; SQL Server gives the id of the named
                // database or of the current one.
                return Const(5, new TsType(TypeKind.SmallInt));
            case "object_id":
            {
                var a = A(0);
                // Only a constant name is taken; SQL Server also accepts a name computed at run
                // time.
                if (!a.IsConst) throw Unsupported(f);
                return Const(s.ObjectId(a.Value as string), TsType.Int);
            }
            case "error_message":
                return Const(s.CurrentError?.Message, new TsType(TypeKind.String, 4000));
            case "error_severity":
                return Const(s.CurrentError == null ? null : (int?)s.CurrentError.Class, TsType.Int);
            case "scope_identity":
                // SQLite's rowid of the connection's last insert into any table, which is 0 when
                // no insert has happened. This differs from SCOPE_IDENTITY, which is NULL when no
                // identity value was inserted in the scope.
                return new Expr("last_insert_rowid()", TsType.Dec(38, 0));
            case "charindex":
            {
                Count(2, 3);
                return new Expr($"ts_charindex({Text(A(0)).Sql}, {Text(A(1)).Sql}, {(args.Count > 2 ? A(2).Sql : "1")})", TsType.Int);
            }
            case "isnumeric":
                Count(1, 1);
                return new Expr($"ts_isnumeric({A(0).Sql})", TsType.Int);
            case "len":
                Count(1, 1);
                return new Expr($"length(rtrim({Text(A(0)).Sql}))", TsType.Int);
            case "ltrim": case "rtrim":
            {
                Count(1, 1);
                var a = Text(A(0));
                return new Expr($"{name}({a.Sql}, ' ')", a.Type);
            }
            case "substring":
            {
                Count(3, 3);
                var a = Text(A(0));
                return new Expr($"substr({a.Sql}, {A(1).Sql}, {A(2).Sql})", a.Type);
            }
            case "replace":
            {
                Count(3, 3);
                var a = Text(A(0));
                return new Expr($"ts_replace({a.Sql}, {Text(A(1)).Sql}, {Text(A(2)).Sql})", new TsType(TypeKind.String, -1));
            }
            case "lower":
            {
                Count(1, 1);
                var a = Text(A(0));
                return new Expr($"ts_{name}({a.Sql})", a.Type);
            }
            case "char":
                Count(1, 1);
                return new Expr($"char({A(0).Sql})", TsType.Str(1));
            case "round":
            {
                Count(2, 3);
                var a = A(0);
                var t = a.Type.Kind == TypeKind.Decimal ? TsType.Dec(Math.Min(38, a.Type.Precision + 1), a.Type.Scale) : a.Type;
                return new Expr($"ts_round({a.Sql}, {A(1).Sql}, {(args.Count > 2 ? A(2).Sql : "0")})", t);
            }
            case "ceiling":
            {
                Count(1, 1);
                var a = A(0);
                var t = a.Type.Kind == TypeKind.Decimal ? TsType.Dec(a.Type.Precision, 0) : a.Type;
                return new Expr($"ts_{name}({a.Sql})", t);
            }
            case "datediff":
                Count(3, 3);
                return new Expr($"ts_datediff('{DatePart(args[0])}', {DateArg(args[1], scope).Sql}, {DateArg(args[2], scope).Sql})", TsType.Int);
            case "dateadd":
            {
                Count(3, 3);
                var d = DateArg(args[2], scope);
                return new Expr($"ts_dateadd('{DatePart(args[0])}', {A(1).Sql}, {d.Sql})", d.Type.IsDate ? d.Type : TsType.DateTime);
            }
            case "datepart":
                Count(2, 2);
                return new Expr($"ts_datepart('{DatePart(args[0])}', {DateArg(args[1], scope).Sql})", TsType.Int);
            case "year": case "month":
                Count(1, 1);
                return new Expr($"ts_datepart('{name}', {DateArg(args[0], scope).Sql})", TsType.Int);
            case "datefromparts":
                Count(3, 3);
                return new Expr($"ts_datefromparts({A(0).Sql}, {A(1).Sql}, {A(2).Sql})", TsType.Date);
            case "count":
            {
                var t = TsType.Int;
                if (args.Count == 1 && args[0] is ColumnReferenceExpression { ColumnType: ColumnType.Wildcard }) return new Expr("count(*)", t);
                return new Expr($"count({Distinct(f)}{A(0).Sql})", t);
            }
            case "sum":
            {
                var a = A(0);
                // A character column is summed as float here, whereas SQL Server rejects SUM over
                // character data with an operand type error.
                var t = a.Type.Kind switch
                {
                    TypeKind.Decimal => TsType.Dec(38, a.Type.Scale),
                    TypeKind.Bit or TypeKind.TinyInt or TypeKind.SmallInt => TsType.Int,
                    TypeKind.String => TsType.Float,
                    _ => a.Type
                };
                return new Expr($"sum({Distinct(f)}{a.Sql})", t);
            }
            case "min": case "max":
            {
                var a = A(0);
                return new Expr($"{name}({a.Sql})", a.Type);
            }
        }
        return UserFunction(f.FunctionName.Value, args, scope);
    }

    static string Distinct(FunctionCall f) => f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";

    Expr Window(FunctionCall f, string name, Scope scope)
    {
        var over = f.OverClause;
        var parts = new List<string>();
        if (over.Partitions.Count > 0) parts.Add("PARTITION BY " + string.Join(", ", over.Partitions.Select(p => Scalar(p, scope).Sql)));
        if (over.OrderByClause != null)
            parts.Add("ORDER BY " + string.Join(", ", over.OrderByClause.OrderByElements.Select(o =>
            {
                var e = Scalar(o.Expression, scope);
                return (e.Type.IsString && !e.IsColumn ? $"({e.Sql}) COLLATE NOCASE" : e.Sql) + (o.SortOrder == SortOrder.Descending ? " DESC" : "");
            })));
        // Frame clauses such as ROWS BETWEEN are refused, and the switch below takes only
        // ROW_NUMBER, though SQL Server also runs RANK, aggregates and others over a window.
        if (over.WindowFrameClause != null) throw Unsupported(over.WindowFrameClause);
        string window = $" OVER ({string.Join(" ", parts)})";
        switch (name)
        {
            case "row_number":
                return new Expr($"row_number(){window}", TsType.BigInt);
        }
        throw Unsupported(f);
    }

    /// <summary>A scalar user function, written out in place: its body's return expression with the arguments put in.</summary>
    Expr UserFunction(string name, IList<ScalarExpression> args, Scope scope)
    {
        var obj = s.Db.Object(name);
        if (obj == null || obj.Kind != "FN")
            throw Conv.Error(obj == null ? 195 : 4121, obj == null
                ? $"'{name}' is not a recognized built-in function name."
                : $"Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo.{name}\", or the name is ambiguous.");
        var fn = (FunctionStatementBody)s.Db.Parsed(obj);
        var ret = s.ResolveType(((ScalarFunctionReturnType)fn.ReturnType).DataType);
        var env = Arguments(fn, args, scope);
        var types = fn.Parameters.ToDictionary(p => p.VariableName.Value, p => s.ResolveType(p.DataType), StringComparer.OrdinalIgnoreCase);
        var saved = bindings;
        inline++;
        try
        {
            var result = Body(fn.StatementList.Statements.ToList(), env, types);
            var r = ConvertTo(result, ret);
            return new Expr("(" + r.Sql + ")", ret) { IsConst = r.IsConst, Value = r.Value };
        }
        finally { bindings = saved; inline--; }
    }

    /// <summary>Reads a scalar function's body as one expression: declare/set/select assignments become the
    /// expressions of their variables, if/else becomes CASE, return gives the result.</summary>
    Expr Body(List<TSqlStatement> list, Dictionary<string, Expr> env, Dictionary<string, TsType> types)
    {
        for (int i = 0; i < list.Count; i++)
        {
            var rest = list.Skip(i + 1).ToList();
            switch (list[i])
            {
                case BeginEndBlockStatement b:
                    return Body(b.StatementList.Statements.Concat(rest).ToList(), env, types);
                case DeclareVariableStatement d:
                    foreach (var v in d.Declarations)
                    {
                        var t = s.ResolveType(v.DataType);
                        types[v.VariableName.Value] = t;
                        env[v.VariableName.Value] = v.Value == null ? new Expr("NULL", t) { IsConst = true } : Bound(v.Value, env, t, new Scope(null));
                    }
                    break;
                case SetVariableStatement sv:
                {
                    var t = types.TryGetValue(sv.Variable.Name, out var tt) ? tt : throw Conv.Error(137, $"Must declare the scalar variable \"{sv.Variable.Name}\".", 15);
                    ScalarExpression value = sv.AssignmentKind == AssignmentKind.Equals ? sv.Expression
                        : new BinaryExpression { FirstExpression = sv.Variable, SecondExpression = sv.Expression, BinaryExpressionType = Session.Compound(sv.AssignmentKind) };
                    env[sv.Variable.Name] = Bound(value, env, t, new Scope(null));
                    break;
                }
                case SelectStatement { QueryExpression: QuerySpecification qs } sel when sel.Into == null && qs.SelectElements.All(x => x is SelectSetVariable):
                {
                    if (qs.FromClause == null && qs.WhereClause == null)
                    {
                        foreach (SelectSetVariable sv in qs.SelectElements)
                        {
                            var t = types[sv.Variable.Name];
                            env[sv.Variable.Name] = Bound(sv.Expression, env, t, new Scope(null));
                        }
                        break;
                    }
                    // select @v = expr from ... : the value of a matching row, or the variable unchanged when none matches
                    foreach (SelectSetVariable sv in qs.SelectElements)
                    {
                        var t = types[sv.Variable.Name];
                        var one = new QuerySpecification { FromClause = qs.FromClause, WhereClause = qs.WhereClause, GroupByClause = qs.GroupByClause, HavingClause = qs.HavingClause, OrderByClause = qs.OrderByClause };
                        one.SelectElements.Add(new SelectScalarExpression { Expression = sv.Expression });
                        bindings = env;
                        var q = Query(one, new Scope(null));
                        var old = env[sv.Variable.Name];
                        env[sv.Variable.Name] = new Expr($"(CASE WHEN EXISTS ({q.Sql}) THEN {ConvertTo(new Expr($"({q.Sql} LIMIT 1)", q.Cols[0].Type), t).Sql} ELSE {old.Sql} END)", t);
                    }
                    break;
                }
                case IfStatement ifs:
                {
                    bindings = env;
                    string cond = Bool(ifs.Predicate, new Scope(null));
                    var then = Body(new[] { ifs.ThenStatement }.Concat(rest).ToList(), new Dictionary<string, Expr>(env, StringComparer.OrdinalIgnoreCase), new Dictionary<string, TsType>(types, StringComparer.OrdinalIgnoreCase));
                    var other = Body((ifs.ElseStatement != null ? new[] { ifs.ElseStatement } : Array.Empty<TSqlStatement>()).Concat(rest).ToList(),
                        new Dictionary<string, Expr>(env, StringComparer.OrdinalIgnoreCase), new Dictionary<string, TsType>(types, StringComparer.OrdinalIgnoreCase));
                    var t = TsType.Combine(then.Type, other.Type);
                    return new Expr($"(CASE WHEN {cond} THEN {ConvertTo(then, t).Sql} ELSE {ConvertTo(other, t).Sql} END)", t);
                }
                case ReturnStatement r:
                    bindings = env;
                    return Scalar(r.Expression, new Scope(null));
                default:
                    // Statements other than BEGIN/END, DECLARE, SET, variable-only SELECT, IF and
                    // RETURN, such as WHILE, are unsupported here, though SQL Server runs them in
                    // a scalar function body.
                    throw Unsupported(list[i]);
            }
        }
        return new Expr("NULL", TsType.Unknown) { IsConst = true };
    }

    Expr Bound(ScalarExpression e, Dictionary<string, Expr> env, TsType t, Scope scope)
    {
        bindings = env;
        var x = ConvertTo(Scalar(e, scope), t);
        return new Expr(x.IsConst ? x.Sql : "(" + x.Sql + ")", t) { IsConst = x.IsConst, Value = x.Value };
    }
}

static class FragmentExtensions
{
    public static FunctionCall With(this FunctionCall f, IList<ScalarExpression> parameters)
    {
        foreach (var p in parameters) f.Parameters.Add(p);
        return f;
    }
}
