// Stand-in for SQL Server: what a batch gives back, as the TDS layer sends it to the client.
namespace SqlServer;

/// <summary>The column types that the stand-in sends (TDS: INTN, BITN, DECIMALN, FLTN, NVARCHAR, DATETIMN, BIGVARBINARY).</summary>
public enum SqlType { Int, BigInt, Bit, Decimal, Float, NVarChar, DateTime, VarBinary }

public sealed record Column(string Name, SqlType Type, byte Precision = 0, byte Scale = 0);

public abstract record Result;

/// <summary>One result set. Each value is null or the CLR type of its column: int, long, bool, decimal,
/// double, string, DateTime or byte[].</summary>
public sealed record Rows(IReadOnlyList<Column> Columns, IReadOnlyList<object[]> Values, bool InProc) : Result;

/// <summary>A statement has ended (DONE, or DONEINPROC inside a procedure); Count is its row count where it has one.</summary>
public sealed record Done(long? Count, bool InProc) : Result;

/// <summary>An error as SQL Server reports it (ERROR token).</summary>
public sealed record Error(int Number, byte State, byte Class, string Message, string Procedure, int Line) : Result;

/// <summary>Thrown where SQL Server answers with an error: at login (18456, 4060) and while a batch runs.</summary>
public sealed class SqlError : Exception
{
    public SqlError(int number, string message, byte @class = 16, byte state = 1, string procedure = "", int line = 1)
        : base(message) { Number = number; Class = @class; State = state; Procedure = procedure; Line = line; }
    public int Number { get; }
    public byte Class { get; }
    public byte State { get; }
    public string Procedure { get; }
    public int Line { get; set; }
    public Error ToResult() => new(Number, State, Class, Message, Procedure, Line);
}
