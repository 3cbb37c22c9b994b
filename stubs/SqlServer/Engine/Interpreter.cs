// Part of the stand-in for SQL Server: the interpreter of control of flow, variables, errors, transactions, procedures and cursors.
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServer;

sealed class Variable
{
    public string Name;
    public TsType Type;
    public object Value;
}

sealed class Cursor
{
    public SelectStatement Select;
    public List<object[]> Rows;
    public int Position;
}

/// <summary>The batch or a running procedure: its variables, cursors and the temp tables it made.</summary>
sealed class Frame
{
    public readonly string Proc;
    public readonly Dictionary<string, Variable> Vars = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, Cursor> Cursors = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<string> TempTables = new();
    public int? ReturnValue;
    public Frame(string proc) { Proc = proc; }
    public bool InProc => Proc != null;
}

enum Flow { Next, Break, Continue, Return }

public sealed partial class Session
{
    internal SqlError CurrentError => caught.Count > 0 ? caught.Peek() : null;

    static SqlError Unsupported(TSqlFragment f) =>
        Conv.Error(40515, $"The stand-in SQL Server does not support {f.GetType().Name.Replace("Statement", "")}: {Text(f)}");

    internal static string Text(TSqlFragment f)
    {
        if (f.ScriptTokenStream == null || f.FirstTokenIndex < 0) return f.GetType().Name;
        var sb = new System.Text.StringBuilder();
        for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex && sb.Length < 200; i++) sb.Append(f.ScriptTokenStream[i].Text);
        return sb.ToString().Trim();
    }

    /// <summary>T-SQL declares every variable of a batch or procedure before it runs, wherever the declare stands.</summary>
    void PreDeclare(IEnumerable<TSqlStatement> statements, Frame frame)
    {
        // Every variable becomes usable anywhere in the batch or procedure, even above its
        // declare. SQL Server raises error 137 when a variable is referenced before its DECLARE in
        // the text.
        foreach (var st in statements)
        {
            switch (st)
            {
                case DeclareVariableStatement d:
                    foreach (var v in d.Declarations)
                    {
                        if (frame.Vars.ContainsKey(v.VariableName.Value))
                            throw new SqlError(134, $"The variable name '{v.VariableName.Value}' has already been declared. Variable names must be unique within a query batch or stored procedure.", 15, 1, frame.Proc ?? "", d.StartLine);
                        frame.Vars[v.VariableName.Value] = new Variable { Name = v.VariableName.Value, Type = ResolveType(v.DataType) };
                    }
                    break;
                case BeginEndBlockStatement b: PreDeclare(b.StatementList.Statements, frame); break;
                case IfStatement i:
                    PreDeclare(new[] { i.ThenStatement }, frame);
                    if (i.ElseStatement != null) PreDeclare(new[] { i.ElseStatement }, frame);
                    break;
                case WhileStatement w: PreDeclare(new[] { w.Statement }, frame); break;
                case TryCatchStatement t:
                    PreDeclare(t.TryStatements.Statements, frame);
                    PreDeclare(t.CatchStatements.Statements, frame);
                    break;
            }
        }
    }

    internal TsType ResolveType(DataTypeReference dt)
    {
        switch (dt)
        {
            case SqlDataTypeReference s:
            {
                var args = s.Parameters.Select(p => p is MaxLiteral ? -1 : int.Parse(p.Value)).ToList();
                string name = s.SqlDataTypeOption.ToString().ToLowerInvariant();
                if (name == "numeric") name = "decimal";
                return TsType.FromName(name, args) ?? throw Conv.Error(2715, $"Column, parameter, or variable #1: Cannot find data type {name}.");
            }
            case XmlDataTypeReference:
                return TsType.FromName("xml", Array.Empty<int>());
            case UserDataTypeReference u:
            {
                string name = u.Name.BaseIdentifier.Value;
                var args = u.Parameters.Select(p => p is MaxLiteral ? -1 : int.Parse(p.Value)).ToList();
                return TsType.FromName(name, args) ?? Db.AliasType(name)
                    ?? throw Conv.Error(2715, $"Column, parameter, or variable #1: Cannot find data type {name}.");
            }
        }
        throw Unsupported(dt);
    }

    Flow RunList(IList<TSqlStatement> statements, Frame frame)
    {
        foreach (var st in statements)
        {
            var f = Run(st, frame);
            if (f != Flow.Next) return f;
        }
        return Flow.Next;
    }

    Flow Run(TSqlStatement st, Frame frame)
    {
        CheckCancel();
        NowText = DateTime.Now.ToString(Conv.StoreFormat, System.Globalization.CultureInfo.InvariantCulture);
        try
        {
            return Dispatch(st, frame);
        }
        catch (SqlError e) when (e.Line == 0)
        {
            throw new SqlError(e.Number, e.Message, e.Class, e.State, frame.Proc ?? "", st.StartLine);
        }
        catch (Exception e) when (e is not SqlError and not CancelledException)
        {
            throw new SqlError(50000, "The stand-in SQL Server failed on this statement: " + e.Message, 16, 1, frame.Proc ?? "", st.StartLine);
        }
    }

    Flow Dispatch(TSqlStatement st, Frame frame)
    {
        switch (st)
        {
            case BeginEndBlockStatement b:
                return RunList(b.StatementList.Statements, frame);
            case DeclareVariableStatement d:
                foreach (var v in d.Declarations)
                    if (v.Value != null)
                    {
                        var variable = frame.Vars[v.VariableName.Value];
                        variable.Value = Conv.To(Eval(v.Value, frame, out _), variable.Type);
                    }
                return Flow.Next;
            case SetVariableStatement s:
                SetVariable(s, frame);
                return Flow.Next;
            case IfStatement i:
                if (EvalBool(i.Predicate, frame)) return Run(i.ThenStatement, frame);
                return i.ElseStatement != null ? Run(i.ElseStatement, frame) : Flow.Next;
            case WhileStatement w:
                while (EvalBool(w.Predicate, frame))
                {
                    var f = Run(w.Statement, frame);
                    if (f == Flow.Break) break;
                    if (f == Flow.Return) return f;
                }
                return Flow.Next;
            case BreakStatement: return Flow.Break;
            case ContinueStatement: return Flow.Continue;
            case ReturnStatement r:
                if (r.Expression != null) frame.ReturnValue = (int?)Conv.To(Eval(r.Expression, frame, out _), TsType.Int);
                return Flow.Return;
            case TryCatchStatement tc:
                try
                {
                    return RunList(tc.TryStatements.Statements, frame);
                }
                catch (SqlError e) when (e.Class > 10 && e.Class < 20)
                {
                    caught.Push(e);
                    try { return RunList(tc.CatchStatements.Statements, frame); }
                    finally { caught.Pop(); }
                }
            case BeginTransactionStatement:
                if (TranCount == 0) NonQuery("begin immediate", null);
                TranCount++;
                return Flow.Next;
            case CommitTransactionStatement:
                if (TranCount == 0) throw Conv.Error(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                if (--TranCount == 0) NonQuery("commit", null);
                return Flow.Next;
            case RollbackTransactionStatement:
                if (TranCount == 0) throw Conv.Error(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                // Any savepoint name is ignored and the whole transaction rolls back. In SQL
                // Server, a rollback to a named savepoint undoes only the work after it and leaves
                // @@TRANCOUNT unchanged.
                TranCount = 0;
                NonQuery("rollback", null);
                return Flow.Next;
            case RaiseErrorStatement re:
                RaiseError(re, frame);
                return Flow.Next;
            // SQL Server rejects an explicit value for an identity column with error 544 unless
            // IDENTITY_INSERT is on for that table. This stub ignores the setting.
            case SetIdentityInsertStatement:
                return Flow.Next; // explicit ids are always taken
            case ExecuteStatement ex:
                ExecuteProcedure(ex.ExecuteSpecification, frame);
                return Flow.Next;
            case SelectStatement sel:
                Select(sel, frame);
                return Flow.Next;
            case InsertStatement or UpdateStatement or DeleteStatement:
            {
                var tr = new Translator(this, frame);
                long n = Modify(tr.Dml((DataModificationStatement)st), tr.Params, tr.DmlTable, st);
                RowCount = n;
                Emit(new Done(NoCount ? null : n, frame.InProc));
                return Flow.Next;
            }
            case DeclareCursorStatement dc:
                // Cursors belong to the frame that declares them, so a procedure cannot see its
                // caller's cursors, and all cursor options are dropped. SQL Server makes cursors
                // global by default through the CURSOR_DEFAULT database option.
                frame.Cursors[dc.Name.Value] = new Cursor { Select = dc.CursorDefinition.Select };
                return Flow.Next;
            case OpenCursorStatement oc:
            {
                // Opening a cursor that is already open just re-runs its query here, where SQL
                // Server raises error 16905. Rows are read once at open, so later table changes
                // are unseen, unlike SQL Server's default dynamic cursor.
                var c = CursorOf(oc.Cursor, frame);
                var tr = new Translator(this, frame);
                var q = tr.SelectQuery(c.Select);
                c.Rows = Query(q.Sql, tr.Params).Select(r => r.Select((v, i) => Conv.Read(Conv.FromDb(v), q.Cols[i].Type)).ToArray()).ToList();
                c.Position = -1;
                return Flow.Next;
            }
            case FetchCursorStatement fc:
            {
                var c = CursorOf(fc.Cursor, frame);
                if (c.Rows == null) throw Conv.Error(16917, "Cursor is not open.");
                // Every fetch moves exactly one row forward. PRIOR, FIRST, LAST, ABSOLUTE and
                // RELATIVE, which SQL Server honours on scrollable cursors, all act as NEXT here.
                c.Position++;
                if (c.Position < c.Rows.Count)
                {
                    for (int i = 0; i < fc.IntoVariables.Count; i++)
                    {
                        var v = VariableOf(fc.IntoVariables[i].Name, frame);
                        v.Value = Conv.To(c.Rows[c.Position][i], v.Type);
                    }
                    FetchStatus = 0;
                }
                else
                {
                    c.Position = c.Rows.Count;
                    FetchStatus = -1;
                }
                return Flow.Next;
            }
            case CloseCursorStatement cc:
                // Closing a declared cursor that is not open does nothing here; SQL Server raises
                // error 16917.
                CursorOf(cc.Cursor, frame).Rows = null;
                return Flow.Next;
            case DeallocateCursorStatement dc2:
                frame.Cursors.Remove(dc2.Cursor.Name.Value);
                return Flow.Next;
            default:
                return Ddl(st, frame);
        }
    }


    Cursor CursorOf(CursorId id, Frame frame) =>
        frame.Cursors.TryGetValue(id.Name.Value, out var c) ? c : throw Conv.Error(16916, $"A cursor with the name '{id.Name.Value}' does not exist.");

    internal static Variable VariableOf(string name, Frame frame) =>
        frame.Vars.TryGetValue(name, out var v) ? v : throw Conv.Error(137, $"Must declare the scalar variable \"{name}\".", 15);

    void SetVariable(SetVariableStatement s, Frame frame)
    {
        var v = VariableOf(s.Variable.Name, frame);
        if (s.Expression == null) throw Unsupported(s);
        ScalarExpression e = s.Expression;
        if (s.AssignmentKind != AssignmentKind.Equals)
            e = new BinaryExpression { FirstExpression = s.Variable, SecondExpression = s.Expression, BinaryExpressionType = Compound(s.AssignmentKind) };
        v.Value = Conv.To(Eval(e, frame, out _), v.Type);
        RowCount = 1;
    }

    internal static BinaryExpressionType Compound(AssignmentKind k) => k switch
    {
        AssignmentKind.AddEquals => BinaryExpressionType.Add, AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract,
        AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply, AssignmentKind.DivideEquals => BinaryExpressionType.Divide,
        AssignmentKind.ModEquals => BinaryExpressionType.Modulo, AssignmentKind.BitwiseAndEquals => BinaryExpressionType.BitwiseAnd,
        AssignmentKind.BitwiseOrEquals => BinaryExpressionType.BitwiseOr, _ => BinaryExpressionType.BitwiseXor
    };

    /// <summary>The value of an expression (constants and variables directly, the rest through SQLite).</summary>
    internal object Eval(ScalarExpression e, Frame frame, out TsType type)
    {
        switch (e)
        {
            case NullLiteral: type = TsType.Unknown; return null;
            case StringLiteral s: type = TsType.Str(s.Value.Length); return s.Value;
            case IntegerLiteral i when int.TryParse(i.Value, out int n): type = TsType.Int; return n;
            case VariableReference v:
            {
                var variable = VariableOf(v.Name, frame);
                type = variable.Type;
                return variable.Value;
            }
        }
        var tr = new Translator(this, frame);
        var x = tr.Scalar(e, new Scope(null));
        type = x.Type;
        var rows = Query("select " + x.Sql, tr.Params);
        return Conv.Read(Conv.FromDb(rows[0][0]), x.Type);
    }

    internal bool EvalBool(BooleanExpression b, Frame frame)
    {
        var tr = new Translator(this, frame);
        string sql = tr.Bool(b, new Scope(null));
        return Query($"select case when {sql} then 1 else 0 end", tr.Params)[0][0] is long l && l == 1;
    }

    void RaiseError(RaiseErrorStatement re, Frame frame)
    {
        object first = Eval(re.FirstParameter, frame, out _);
        int severity = (int)Conv.To(Eval(re.SecondParameter, frame, out _), TsType.Int);
        int state = (int)Conv.To(Eval(re.ThirdParameter, frame, out _), TsType.Int);
        var args = re.OptionalParameters.Select(p => Eval(p, frame, out _)).ToList();
        int number = 50000;
        string message;
        if (first is string fmt) message = Functions.Printf(fmt, args);
        else
        {
            // The number is never looked up, so even a message added with sp_addmessage gives
            // error 18054 here. SQL Server would raise that number with its stored text.
            number = (int)Conv.To(first, TsType.Int);
            message = $"Error {number}, severity {severity}, state {state} was raised, but no message with that error number was found in sys.messages. If error is larger than 50000, make sure the user-defined message is added using sp_addmessage.";
            number = 18054;
        }
        // Severities up to 10 return here without any message, where SQL Server sends the text to
        // the client as an informational message.
        if (severity <= 10) return;
        throw new SqlError(number, message, (byte)Math.Min(severity, 25), (byte)Math.Clamp(state, 0, 255), "", 0);
    }

    // ---- select ----

    void Select(SelectStatement sel, Frame frame)
    {
        var tr = new Translator(this, frame);
        if (sel.Into != null)
        {
            string name = sel.Into.BaseIdentifier.Value;
            var q0 = tr.SelectQuery(sel);
            if (Table(name) != null) throw Conv.Error(2714, $"There is already an object named '{name}' in the database.");
            bool temp = name.StartsWith('#');
            NonQuery($"create {(temp ? "temp " : "")}table {Translator.Q(name)} ({string.Join(", ", q0.Cols.Select(c => Translator.Q(c.Name) + " " + (c.Type.IsUnknown ? "int" : c.Type.SqliteDecl()) + (c.Type.IsString ? " collate nocase" : "")))})", null);
            if (temp && frame.InProc) frame.TempTables.Add(name);
            long n0 = NonQuery($"insert into {Translator.Q(name)} {q0.Sql}", tr.Params);
            RowCount = n0;
            Emit(new Done(NoCount ? null : n0, frame.InProc));
            return;
        }
        var q = tr.SelectQuery(sel);
        var rows = Query(q.Sql, tr.Params);
        if (q.Assignments != null)
        {
            foreach (var row in rows)
                for (int i = 0; i < q.Assignments.Count; i++)
                {
                    var v = q.Assignments[i];
                    v.Value = Conv.To(Conv.Read(Conv.FromDb(row[i]), q.Cols[i].Type), v.Type);
                }
            RowCount = rows.Count;
            return;
        }
        var columns = new List<Column>();
        var values = rows.Select(r => new object[r.Length]).ToList();
        for (int i = 0; i < q.Cols.Count; i++)
        {
            var t = q.Cols[i].Type;
            if (t.IsUnknown) t = TypeOfValues(rows.Select(r => Conv.FromDb(r[i])));
            for (int j = 0; j < rows.Count; j++) values[j][i] = Conv.Read(Conv.FromDb(rows[j][i]), t);
            var (p, s) = t.Kind == TypeKind.Decimal ? (t.Precision, t.Scale) : (0, 0);
            columns.Add(new Column(q.Cols[i].Name ?? "", t.ToSqlType(), (byte)p, (byte)s));
        }
        RowCount = rows.Count;
        Emit(new Rows(columns, values, frame.InProc));
        Emit(new Done(NoCount ? null : rows.Count, frame.InProc));
    }

    static TsType TypeOfValues(IEnumerable<object> values)
    {
        TsType t = TsType.Unknown;
        foreach (var v in values)
        {
            if (v == null) continue;
            var vt = TsType.OfValue(v);
            if (t.IsUnknown) t = vt;
            else if (t.Kind != vt.Kind)
                t = t.IsString || vt.IsString ? TsType.Str(-1) : t.IsNumeric && vt.IsNumeric ? (t.Kind == TypeKind.Float || vt.Kind == TypeKind.Float ? TsType.Float : TsType.BigInt) : TsType.Str(-1);
        }
        return t.IsUnknown ? TsType.Int : t.IsString ? TsType.Str(-1) : t;
    }

    // ---- procedures ----

    /// <summary>Runs a procedure; its result sets go to the client.</summary>
    int? ExecuteProcedure(ExecuteSpecification spec, Frame caller)
    {
        if (spec.ExecutableEntity is not ExecutableProcedureReference entity || entity.ProcedureReference.ProcedureReference == null)
            throw Unsupported(spec);
        string name = entity.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
        var obj = Db.Object(name);
        if (obj == null || obj.Kind != "P")
            throw Conv.Error(2812, $"Could not find stored procedure '{name}'.");
        var proc = (ProcedureStatementBody)Db.Parsed(obj);
        var args = entity.Parameters;
        if (args.Count > proc.Parameters.Count)
            throw Conv.Error(8144, $"Procedure or function {obj.Name} has too many arguments specified.");
        var frame = new Frame(obj.Name);
        var outputs = new List<(Variable inner, Variable outer)>();
        for (int i = 0; i < proc.Parameters.Count; i++)
        {
            var p = proc.Parameters[i];
            var type = ResolveType(p.DataType);
            // A named argument that matches no parameter is silently dropped here, where SQL
            // Server fails the call because it is not a parameter of the procedure.
            var arg = args.FirstOrDefault(a => a.Variable != null && a.Variable.Name.Equals(p.VariableName.Value, StringComparison.OrdinalIgnoreCase))
                ?? (i < args.Count && args[i].Variable == null ? args[i] : null);
            object value;
            if (arg == null || arg.ParameterValue is DefaultLiteral)
            {
                if (p.Value == null)
                    throw Conv.Error(201, $"Procedure or function '{obj.Name}' expects parameter '{p.VariableName.Value}', which was not supplied.");
                value = Eval(p.Value, frame, out _);
            }
            else value = Eval(arg.ParameterValue, caller, out _);
            var inner = new Variable { Name = p.VariableName.Value, Type = type, Value = Conv.To(value, type) };
            frame.Vars[inner.Name] = inner;
            // An OUTPUT argument given for a parameter not declared OUTPUT is passed in but not
            // copied back, where SQL Server rejects the call.
            if (arg != null && arg.IsOutput && p.Modifier == ParameterModifier.Output && arg.ParameterValue is VariableReference vr)
                outputs.Add((inner, VariableOf(vr.Name, caller)));
        }
        if (depth >= 32)
            throw Conv.Error(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
        depth++;
        try
        {
            PreDeclare(proc.StatementList.Statements, frame);
            RunList(proc.StatementList.Statements, frame);
        }
        finally
        {
            depth--;
            foreach (string t in frame.TempTables)
                try { NonQuery($"drop table if exists temp.{Translator.Q(t)}", null); } catch (SqlError) { }
        }
        foreach (var (inner, outer) in outputs)
            outer.Value = Conv.To(inner.Value, outer.Type);
        int rc = frame.ReturnValue ?? 0;
        if (spec.Variable != null)
            VariableOf(spec.Variable.Name, caller).Value = rc;
        return rc;
    }
}
