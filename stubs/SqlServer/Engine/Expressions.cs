// Part of the stand-in for SQL Server: T-SQL expressions, predicates and built-in functions written out for SQLite, with their types.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServer;

sealed partial class Translator
{
    static Expr Const(object value, TsType type) => new(Literal(value), type) { IsConst = true, Value = value };

    public Expr Scalar(ScalarExpression e, Scope scope)
    {
        switch (e)
        {
            case IntegerLiteral i:
            {
                if (int.TryParse(i.Value, NumberStyles.None, Inv, out int n)) return Const(n, TsType.Int);
                if (long.TryParse(i.Value, NumberStyles.None, Inv, out long l)) return Const(l, TsType.BigInt);
                return Const(decimal.Parse(i.Value, Inv), TsType.Dec(i.Value.Length, 0));
            }
            case NumericLiteral num:
            {
                decimal d = decimal.Parse(num.Value, NumberStyles.Float, Inv);
                int dot = num.Value.IndexOf('.');
                int scale = dot < 0 ? 0 : num.Value.Length - dot - 1;
                int digits = num.Value.Count(char.IsDigit);
                return Const(d, TsType.Dec(Math.Max(digits, scale), scale));
            }
            case RealLiteral r:
                return Const(double.Parse(r.Value, NumberStyles.Float, Inv), TsType.Float);
            case MoneyLiteral m:
                return Const(decimal.Parse(m.Value.TrimStart('$'), NumberStyles.Float, Inv), TsType.FromName("money", Array.Empty<int>()));
            case StringLiteral str:
                return new Expr(Lit(str.Value), new TsType(TypeKind.String, Math.Max(1, str.Value.Length), name: str.IsNational ? "nvarchar" : "varchar")) { IsConst = true, Value = str.Value };
            case NullLiteral:
                return new Expr("NULL", TsType.Unknown) { IsConst = true };
            case VariableReference v:
                return Var(v.Name);
            case GlobalVariableExpression g:
                return Global(g);
            case ParenthesisExpression p:
            {
                var inner = Scalar(p.Expression, scope);
                return new Expr("(" + inner.Sql + ")", inner.Type) { IsConst = inner.IsConst, Value = inner.Value };
            }
            case UnaryExpression u:
            {
                var x = Scalar(u.Expression, scope);
                switch (u.UnaryExpressionType)
                {
                    case UnaryExpressionType.Negative:
                        if (x.IsConst && x.Value != null)
                            return Const(x.Value switch { int n => -n, long l => -l, decimal d => -d, double f => -f, var o => -Conv.ToDecimal(o) }, x.Type);
                        return new Expr($"(-{x.Sql})", x.Type);
                    case UnaryExpressionType.Positive: return x;
                    default: return new Expr($"(~{x.Sql})", x.Type);
                }
            }
            case BinaryExpression b:
                return Binary(b, scope);
            case ColumnReferenceExpression c:
                return Column(c, scope);
            case FunctionCall f:
                return Function(f, scope);
            case LeftFunctionCall lf:
            {
                var x = Text(Scalar(lf.Parameters[0], scope));
                // With a negative length, SQLite substr gives an empty string, whereas SQL
                // Server's LEFT raises an error.
                return new Expr($"substr({x.Sql}, 1, {Scalar(lf.Parameters[1], scope).Sql})", x.Type);
            }
            case ConvertCall cv:
                return Cast(Scalar(cv.Parameter, scope), Target(cv.DataType), cv.Style == null ? 0 : Convert.ToInt32(Scalar(cv.Style, scope).Value ?? 0));
            case IIfCall iif:
            {
                var a = Scalar(iif.ThenExpression, scope);
                var b2 = Scalar(iif.ElseExpression, scope);
                var t = TsType.Combine(a.Type, b2.Type);
                return new Expr($"CASE WHEN {Bool(iif.Predicate, scope)} THEN {ConvertTo(a, t).Sql} ELSE {ConvertTo(b2, t).Sql} END", t);
            }
            case SearchedCaseExpression sc:
            {
                var thens = sc.WhenClauses.Select(w => Scalar(w.ThenExpression, scope)).ToList();
                var other = sc.ElseExpression != null ? Scalar(sc.ElseExpression, scope) : null;
                var t = thens.Aggregate(other?.Type ?? TsType.Unknown, (acc, x) => TsType.Combine(acc, x.Type));
                var parts = sc.WhenClauses.Select((w, i) => $"WHEN {Bool(w.WhenExpression, scope)} THEN {ConvertTo(thens[i], t).Sql}");
                return new Expr($"CASE {string.Join(" ", parts)}{(other != null ? " ELSE " + ConvertTo(other, t).Sql : "")} END", t);
            }
            case SimpleCaseExpression sc:
            {
                var input = Scalar(sc.InputExpression, scope);
                var thens = sc.WhenClauses.Select(w => Scalar(w.ThenExpression, scope)).ToList();
                var other = sc.ElseExpression != null ? Scalar(sc.ElseExpression, scope) : null;
                var t = thens.Aggregate(other?.Type ?? TsType.Unknown, (acc, x) => TsType.Combine(acc, x.Type));
                var parts = sc.WhenClauses.Select((w, i) =>
                {
                    var (a, b2) = Harmonize(input, Scalar(w.WhenExpression, scope));
                    return $"WHEN {Collated(a, b2)} = {b2.Sql} THEN {ConvertTo(thens[i], t).Sql}";
                });
                return new Expr($"CASE {string.Join(" ", parts)}{(other != null ? " ELSE " + ConvertTo(other, t).Sql : "")} END", t);
            }
            case ScalarSubquery sq:
            {
                var q = Query(sq.QueryExpression, scope);
                if (q.Cols.Count != 1)
                    throw Conv.Error(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
                return new Expr("(" + q.Sql + ")", q.Cols[0].Type);
            }
            case ParameterlessCall pc:
                return pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp
                    ? new Expr("ts_now()", TsType.DateTime)
                    : new Expr(Lit(pc.ParameterlessCallType == ParameterlessCallType.SystemUser ? s.Login : "dbo"), TsType.SysName);
        }
        throw Unsupported(e);
    }

    TsType Target(DataTypeReference dt)
    {
        // convert(varchar, x) without a length is varchar(30)
        if (dt is SqlDataTypeReference sd && sd.Parameters.Count == 0 &&
            sd.SqlDataTypeOption is SqlDataTypeOption.VarChar or SqlDataTypeOption.NVarChar or SqlDataTypeOption.Char or SqlDataTypeOption.NChar)
            return new TsType(TypeKind.String, 30, name: sd.SqlDataTypeOption.ToString().ToLowerInvariant());
        return s.ResolveType(dt);
    }

    Expr Var(string name)
    {
        if (bindings != null)
        {
            if (bindings.TryGetValue(name, out var b)) return new Expr(b.Sql, b.Type) { IsConst = b.IsConst, Value = b.Value };
            throw Conv.Error(137, $"Must declare the scalar variable \"{name}\".", 15);
        }
        var v = Session.VariableOf(name, frame);
        if (!varNames.TryGetValue(v, out var p))
        {
            p = "@v" + varNames.Count;
            varNames[v] = p;
            Params[p] = Conv.ToStorage(v.Value);
        }
        return new Expr(p, v.Type);
    }

    Expr Global(GlobalVariableExpression g)
    {
        switch (g.Name.ToUpperInvariant())
        {
            case "@@ROWCOUNT": return Const((int)s.RowCount, TsType.Int);
            case "@@FETCH_STATUS": return Const(s.FetchStatus, TsType.Int);
            case "@@TRANCOUNT": return Const(s.TranCount, TsType.Int);
            case "@@SPID": return Const(s.Spid, new TsType(TypeKind.SmallInt));
            case "@@SERVERNAME": return Const(s.Db.ServerName, TsType.SysName);
            case "@@ERROR": return Const(s.CurrentError?.Number ?? 0, TsType.Int);
            // SQLite's last_insert_rowid() changes on an insert into any rowid table, not only one
            // with an identity column, which is all SQL Server's @@IDENTITY follows.
            case "@@IDENTITY": return new Expr("last_insert_rowid()", TsType.Dec(38, 0));
            // @@VERSION, @@LANGUAGE and @@DATEFIRST are constants here, so no SET statement
            // changes them as SET LANGUAGE and SET DATEFIRST do in SQL Server.
            case "@@VERSION": return Const("Microsoft SQL Server 2022 (stand-in on SQLite)", TsType.Str(-1));
            case "@@LANGUAGE": return Const("us_english", TsType.SysName);
            case "@@DATEFIRST": return Const(7, new TsType(TypeKind.TinyInt));
        }
        throw Unsupported(g);
    }

    Expr Column(ColumnReferenceExpression c, Scope scope)
    {
        if (c.ColumnType != ColumnType.Regular || c.MultiPartIdentifier == null) throw Unsupported(c);
        var ids = c.MultiPartIdentifier.Identifiers;
        string name = ids[^1].Value;
        if (ids.Count == 1)
        {
            for (var sc = scope; sc != null; sc = sc.Outer)
            {
                var found = sc.Sources.SelectMany(x => x.Cols).Where(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
                if (found.Count > 1) throw Conv.Error(209, $"Ambiguous column name '{name}'.");
                if (found.Count == 1) return new Expr(found[0].Sql, found[0].Type) { IsColumn = true };
            }
            throw Conv.Error(207, $"Invalid column name '{name}'.");
        }
        string alias = ids[^2].Value;
        var src = FindSource(scope, alias, false)
            ?? throw Conv.Error(4104, $"The multi-part identifier \"{string.Join(".", ids.Select(i => i.Value))}\" could not be bound.");
        var col = src.Cols.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            ?? throw Conv.Error(207, $"Invalid column name '{name}'.");
        return new Expr(col.Sql, col.Type) { IsColumn = true };
    }

    // ---- conversions ----

    /// <summary>T-SQL's implicit conversion of a value to the type of what receives it (column, variable, parameter).</summary>
    public Expr ConvertTo(Expr e, TsType t)
    {
        if (t.IsUnknown || e.Type.IsUnknown && !e.IsConst) return e;
        if (e.IsConst)
        {
            if (e.Value == null) return new Expr("NULL", t) { IsConst = true };
            object v = Conv.To(e.Value, t);
            return Const(v, t);
        }
        var from = e.Type;
        bool same = t.Kind switch
        {
            TypeKind.DateTime or TypeKind.Time => from.Kind is TypeKind.DateTime or TypeKind.Date or TypeKind.Time,
            TypeKind.Date => from.Kind == TypeKind.Date,
            TypeKind.String => from.IsString,
            TypeKind.Bit => from.Kind == TypeKind.Bit,
            TypeKind.TinyInt or TypeKind.SmallInt or TypeKind.Int or TypeKind.BigInt => from.IsInteger,
            TypeKind.Decimal => from.IsInteger || from.Kind == TypeKind.Decimal && from.Scale <= t.Scale,
            TypeKind.Float => from.IsNumeric,
            TypeKind.Binary => from.Kind == TypeKind.Binary,
            _ => false
        };
        if (same) return new Expr(e.Sql, t) { IsColumn = e.IsColumn };
        return new Expr($"ts_cast({e.Sql}, {Lit(Code(t))}, 0, {Lit(Code(from))})", t);
    }

    /// <summary>convert/cast: like ConvertTo, but strings are cut to the target length and numbers get their own text forms.</summary>
    Expr Cast(Expr e, TsType t, int style)
    {
        if (e.IsConst)
        {
            if (e.Value == null) return new Expr("NULL", t) { IsConst = true };
            object v = Conv.To(e.Value, t, style);
            return Const(v, t);
        }
        if (t.IsString && e.Type.IsString)
            return t.Length > 0 && (e.Type.Length < 0 || e.Type.Length > t.Length) ? new Expr($"substr({e.Sql}, 1, {t.Length})", t) : new Expr(e.Sql, t);
        if (t.IsString || t.IsDate && e.Type.IsString || style != 0)
            return new Expr($"ts_cast({e.Sql}, {Lit(Code(t))}, {style}, {Lit(Code(e.Type))})", t);
        return ConvertTo(e, t);
    }

    /// <summary>A value used as text (left, right, len…): numbers are written without SQLite's "2.0".</summary>
    Expr Text(Expr e) => e.Type.IsString ? e : Cast(e, new TsType(TypeKind.String, -1), 0);

    /// <summary>The two sides of a comparison brought to one type as T-SQL does (text to date, text to number).</summary>
    (Expr, Expr) Harmonize(Expr a, Expr b)
    {
        if (a.Type.IsDate && b.Type.IsString) b = ConvertTo(b, a.Type.Kind == TypeKind.Date ? TsType.DateTime : a.Type);
        else if (b.Type.IsDate && a.Type.IsString) a = ConvertTo(a, b.Type.Kind == TypeKind.Date ? TsType.DateTime : b.Type);
        else if (a.Type.IsNumeric && b.Type.IsString && (b.IsConst || !b.IsColumn)) b = b.IsConst ? ConvertTo(b, a.Type) : new Expr($"CAST({b.Sql} AS NUMERIC)", a.Type);
        else if (b.Type.IsNumeric && a.Type.IsString && (a.IsConst || !a.IsColumn)) a = a.IsConst ? ConvertTo(a, b.Type) : new Expr($"CAST({a.Sql} AS NUMERIC)", b.Type);
        return (a, b);
    }

    static string Collated(Expr a, Expr b) =>
        a.Type.IsString && !b.Type.IsNumeric && !b.Type.IsDate || b.Type.IsString && a.Type.IsUnknown ? $"({a.Sql}) COLLATE NOCASE" : a.Sql;

    // ---- operators ----

    Expr Binary(BinaryExpression b, Scope scope)
    {
        var a = Scalar(b.FirstExpression, scope);
        var c = Scalar(b.SecondExpression, scope);
        var op = b.BinaryExpressionType;
        if (op == BinaryExpressionType.Add)
        {
            if (a.Type.IsString && (c.Type.IsString || c.Type.IsUnknown) || c.Type.IsString && a.Type.IsUnknown)
            {
                int len = a.Type.Length < 0 || c.Type.Length < 0 || a.Type.IsUnknown || c.Type.IsUnknown ? -1 : Math.Min(8000, a.Type.Length + c.Type.Length);
                if (a.IsConst && c.IsConst)
                    return a.Value == null || c.Value == null ? new Expr("NULL", TsType.Str(len)) { IsConst = true } : Const((string)a.Value + (string)c.Value, new TsType(TypeKind.String, len));
                return new Expr($"({a.Sql} || {c.Sql})", new TsType(TypeKind.String, len));
            }
            if (a.Type.IsDate && (c.Type.IsNumeric || c.Type.IsString)) return new Expr($"ts_dateadd('day', {c.Sql}, {a.Sql})", a.Type);
            if (c.Type.IsDate && a.Type.IsNumeric) return new Expr($"ts_dateadd('day', {a.Sql}, {c.Sql})", c.Type);
            if (a.Type.IsUnknown && c.Type.IsUnknown) return new Expr($"ts_add({a.Sql}, {c.Sql})", TsType.Unknown);
        }
        if (op == BinaryExpressionType.Subtract)
        {
            if (a.Type.IsDate && c.Type.IsNumeric) return new Expr($"ts_dateadd('day', -({c.Sql}), {a.Sql})", a.Type);
            if (a.Type.IsDate && c.Type.IsDate) return new Expr($"ts_dateadd('millisecond', -ts_datediff('millisecond', '1900-01-01 00:00:00.000', {c.Sql}), {a.Sql})", TsType.DateTime);
        }
        if (a.Type.IsString && !c.Type.IsString && !a.IsColumn) a = new Expr($"CAST({a.Sql} AS NUMERIC)", c.Type);
        if (c.Type.IsString && !a.Type.IsString && !c.IsColumn) c = new Expr($"CAST({c.Sql} AS NUMERIC)", a.Type);
        var t = ArithType(a.Type, c.Type, op);
        switch (op)
        {
            case BinaryExpressionType.Add: return new Expr($"({a.Sql} + {c.Sql})", t);
            case BinaryExpressionType.Subtract: return new Expr($"({a.Sql} - {c.Sql})", t);
            case BinaryExpressionType.Multiply: return new Expr($"({a.Sql} * {c.Sql})", t);
            case BinaryExpressionType.Divide:
                return t.IsInteger || t.IsUnknown
                    ? new Expr($"({a.Sql} / ts_nz({c.Sql}))", t)
                    : new Expr($"(CAST({a.Sql} AS REAL) / ts_nz({c.Sql}))", t);
            // SQLite's % turns both operands into integers, so 5.5 % 2 gives 1 here, whereas SQL
            // Server gives 1.5.
            case BinaryExpressionType.Modulo: return new Expr($"({a.Sql} % ts_nz({c.Sql}))", t);
            case BinaryExpressionType.BitwiseAnd: return new Expr($"({a.Sql} & {c.Sql})", t);
            case BinaryExpressionType.BitwiseOr: return new Expr($"({a.Sql} | {c.Sql})", t);
            case BinaryExpressionType.BitwiseXor: return new Expr($"(({a.Sql} | {c.Sql}) - ({a.Sql} & {c.Sql}))", t);
        }
        throw Unsupported(b);
    }

    /// <summary>The result type of arithmetic, by T-SQL's precedence and decimal precision rules.</summary>
    static TsType ArithType(TsType a, TsType b, BinaryExpressionType op)
    {
        if (a.IsUnknown || a.IsString) return b.IsString ? TsType.Unknown : b;
        if (b.IsUnknown || b.IsString) return a;
        if (a.Kind == TypeKind.Float || b.Kind == TypeKind.Float) return TsType.Float;
        if (a.Kind != TypeKind.Decimal && b.Kind != TypeKind.Decimal)
        {
            var t = a.Precedence >= b.Precedence ? a : b;
            return t.Kind is TypeKind.Bit or TypeKind.TinyInt or TypeKind.SmallInt ? TsType.Int : t;
        }
        var (p1, s1) = a.AsDecimal();
        var (p2, s2) = b.AsDecimal();
        int p, s;
        switch (op)
        {
            case BinaryExpressionType.Multiply: p = p1 + p2 + 1; s = s1 + s2; break;
            case BinaryExpressionType.Divide: s = Math.Max(6, s1 + p2 + 1); p = p1 - s1 + s2 + s; break;
            case BinaryExpressionType.Modulo: s = Math.Max(s1, s2); p = Math.Min(p1 - s1, p2 - s2) + s; break;
            default: s = Math.Max(s1, s2); p = Math.Max(p1 - s1, p2 - s2) + s + 1; break;
        }
        if (p > 38)
        {
            int intDigits = p - s;
            s = Math.Max(Math.Min(s, 6), 38 - intDigits);
            if (s < 0) s = 0;
            p = 38;
        }
        return TsType.Dec(p, Math.Min(s, p));
    }

    // ---- predicates ----

    public string Bool(BooleanExpression b, Scope scope)
    {
        switch (b)
        {
            case BooleanComparisonExpression c:
            {
                var (x, y) = Harmonize(Scalar(c.FirstExpression, scope), Scalar(c.SecondExpression, scope));
                string op = c.ComparisonType switch
                {
                    BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                    BooleanComparisonType.GreaterThanOrEqualTo => ">=", BooleanComparisonType.LessThanOrEqualTo => "<=",
                    BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => "<>",
                    BooleanComparisonType.NotLessThan => ">=", BooleanComparisonType.NotGreaterThan => "<=",
                    BooleanComparisonType.IsDistinctFrom => "IS NOT", BooleanComparisonType.IsNotDistinctFrom => "IS",
                    _ => throw Unsupported(c)
                };
                return $"({Collated(x, y)} {op} {y.Sql})";
            }
            case BooleanBinaryExpression bb:
                return $"({Bool(bb.FirstExpression, scope)} {(bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? "AND" : "OR")} {Bool(bb.SecondExpression, scope)})";
            case BooleanNotExpression n:
                return $"(NOT {Bool(n.Expression, scope)})";
            case BooleanParenthesisExpression p:
                return Bool(p.Expression, scope);
            case BooleanIsNullExpression i:
                return $"({Scalar(i.Expression, scope).Sql} IS {(i.IsNot ? "NOT " : "")}NULL)";
            case ExistsPredicate ex:
                return $"(EXISTS ({Query(ex.Subquery.QueryExpression, scope).Sql}))";
            case InPredicate ip:
            {
                var x = Scalar(ip.Expression, scope);
                string not = ip.NotDefined ? "NOT " : "";
                if (ip.Subquery != null)
                {
                    var q = Query(ip.Subquery.QueryExpression, scope);
                    return $"({(x.Type.IsString && !x.IsColumn ? $"({x.Sql}) COLLATE NOCASE" : x.Sql)} {not}IN ({q.Sql}))";
                }
                var values = ip.Values.Select(v => Harmonize(x, Scalar(v, scope)).Item2.Sql);
                var left = x.Type.IsString && ip.Values.Count > 0 ? Harmonize(x, Scalar(ip.Values[0], scope)).Item1 : x;
                return $"({(left.Type.IsString && !left.IsColumn ? $"({left.Sql}) COLLATE NOCASE" : left.Sql)} {not}IN ({string.Join(", ", values)}))";
            }
            case LikePredicate lp:
            {
                var x = Scalar(lp.FirstExpression, scope);
                var pattern = Scalar(lp.SecondExpression, scope);
                string escape = lp.EscapeExpression != null ? " ESCAPE " + Scalar(lp.EscapeExpression, scope).Sql : "";
                // SQLite LIKE knows only % and _, so SQL Server patterns such as [a-z] or [^a]
                // match as literal brackets here, and its case folding again covers ASCII only.
                return $"({Text(x).Sql} {(lp.NotDefined ? "NOT " : "")}LIKE {pattern.Sql}{escape})";
            }
            case BooleanTernaryExpression bt:
            {
                var x = Scalar(bt.FirstExpression, scope);
                var (x1, lo) = Harmonize(x, Scalar(bt.SecondExpression, scope));
                var (_, hi) = Harmonize(x, Scalar(bt.ThirdExpression, scope));
                return $"({Collated(x1, lo)} {(bt.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? "NOT " : "")}BETWEEN {lo.Sql} AND {hi.Sql})";
            }
        }
        throw Unsupported(b);
    }
}
