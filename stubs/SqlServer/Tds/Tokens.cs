// Stand-in for SQL Server: the TDS tokens of a reply (LOGINACK, ENVCHANGE, COLMETADATA, ROW, DONE, ERROR).
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServer;

static class Tokens
{
    public const ushort DoneFinal = 0x00;
    public const ushort DoneMore = 0x01;
    public const ushort DoneError = 0x02;
    public const ushort DoneCount = 0x10;
    public const ushort DoneAttention = 0x20;

    public const ushort CmdSelect = 0xC1;
    public const ushort CmdOther = 0xC5;

    /// <summary>Latin1_General_CI_AS as SQL Server sends it: LCID 0x0409, flags 0xD0 0x00, sort id 0x34.</summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    static readonly DateTime Epoch = new(1900, 1, 1);

    public static void Done(MessageWriter w, ushort status, ushort command, long count, bool inProc = false)
    {
        w.Byte(inProc ? (byte)0xFF : (byte)0xFD);
        w.UShort(status);
        w.UShort(command);
        w.Long(count);
    }

    public static void Error(MessageWriter w, Error e, string serverName)
    {
        string message = Cut(e.Message, 4000); // the token length is two bytes
        serverName = Cut(serverName, 255);
        string procedure = Cut(e.Procedure, 255);
        w.Byte(0xAA);
        w.UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + serverName.Length * 2 + 1 + procedure.Length * 2 + 4);
        w.Int(e.Number);
        w.Byte(e.State);
        w.Byte(e.Class);
        w.USVarChar(message);
        w.BVarChar(serverName);
        w.BVarChar(procedure);
        w.Int(e.Line);
    }

    static string Cut(string text, int length) => text == null ? "" : text.Length > length ? text[..length] : text;

    /// <summary>ENVCHANGE with text values (database 1, language 2, packet size 4).</summary>
    public static void EnvChange(MessageWriter w, byte type, string newValue, string oldValue)
    {
        w.Byte(0xE3);
        w.UShort(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
        w.Byte(type);
        w.BVarChar(newValue);
        w.BVarChar(oldValue);
    }

    public static void CollationChange(MessageWriter w)
    {
        w.Byte(0xE3);
        w.UShort(1 + 1 + Collation.Length + 1);
        w.Byte(7);
        w.Byte((byte)Collation.Length);
        w.Bytes(Collation);
        w.Byte(0);
    }

    public static void LoginAck(MessageWriter w)
    {
        const string program = "Microsoft SQL Server";
        w.Byte(0xAD);
        w.UShort(1 + 4 + 1 + program.Length * 2 + 4);
        w.Byte(1);                       // interface: SQL
        // TDS 7.4 is acknowledged whatever version the client's LOGIN7 asked for, whereas SQL
        // Server acknowledges the version it agrees on for the session.
        w.Bytes([0x74, 0x00, 0x00, 0x04]); // TDS 7.4
        w.BVarChar(program);
        w.Bytes([16, 0, 0x10, 0x27]);    // version 16.0.4135
    }

    /// <summary>COLMETADATA then one ROW per row. Returns the number of rows written (fewer when stop says so).</summary>
    public static long ResultSet(MessageWriter w, Rows rows, Func<bool> stop)
    {
        var columns = rows.Columns;
        // The declared length, 8000 bytes or MAX, is picked from this result's values. SQL Server
        // declares it from the column's type, so a MAX column holding only short values is still
        // sent as MAX there.
        var big = new bool[columns.Count];
        for (int i = 0; i < columns.Count; i++)
            big[i] = NeedsMax(columns[i].Type, rows.Values, i);

        w.Byte(0x81);
        w.UShort(columns.Count);
        for (int i = 0; i < columns.Count; i++)
        {
            w.Int(0);           // user type
            w.UShort(0x0009);   // nullable, updatable unknown
            TypeInfo(w, columns[i], big[i]);
            string name = columns[i].Name ?? "";
            w.BVarChar(name.Length > 128 ? name[..128] : name);
        }

        long count = 0;
        foreach (var row in rows.Values)
        {
            if (stop())
                break;
            w.Byte(0xD1);
            for (int i = 0; i < columns.Count; i++)
                Value(w, columns[i], big[i], i < row.Length ? row[i] : null);
            count++;
        }
        return count;
    }

    static bool NeedsMax(SqlType type, IReadOnlyList<object[]> values, int i)
    {
        if (type != SqlType.NVarChar && type != SqlType.VarBinary)
            return false;
        foreach (var row in values)
        {
            var v = i < row.Length ? row[i] : null;
            if (type == SqlType.NVarChar && v != null && Text(v).Length > 4000)
                return true;
            if (type == SqlType.VarBinary && v is byte[] b && b.Length > 8000)
                return true;
        }
        return false;
    }

    static (byte Precision, byte Scale) DecimalShape(Column c) =>
        c.Precision == 0 ? ((byte)38, c.Scale == 0 ? (byte)10 : c.Scale) : (c.Precision, c.Scale);

    static int DecimalSize(byte precision) => precision <= 9 ? 4 : precision <= 19 ? 8 : precision <= 28 ? 12 : 16;

    static void TypeInfo(MessageWriter w, Column c, bool max)
    {
        switch (c.Type)
        {
            case SqlType.Int: w.Byte(0x26); w.Byte(4); break;
            case SqlType.BigInt: w.Byte(0x26); w.Byte(8); break;
            case SqlType.Bit: w.Byte(0x68); w.Byte(1); break;
            case SqlType.Float: w.Byte(0x6D); w.Byte(8); break;
            case SqlType.DateTime: w.Byte(0x6F); w.Byte(8); break;
            case SqlType.Decimal:
                var (precision, scale) = DecimalShape(c);
                w.Byte(0x6A);
                w.Byte((byte)(DecimalSize(precision) + 1));
                w.Byte(precision);
                w.Byte(scale);
                break;
            case SqlType.NVarChar:
                w.Byte(0xE7);
                w.UShort(max ? 0xFFFF : 8000);
                w.Bytes(Collation);
                break;
            case SqlType.VarBinary:
                w.Byte(0xA5);
                w.UShort(max ? 0xFFFF : 8000);
                break;
        }
    }

    static string Text(object v) => v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture);

    static void Value(MessageWriter w, Column c, bool max, object v)
    {
        if (v == null || v is DBNull)
        {
            if (max)
                w.Long(-1);           // PLP null
            else if (c.Type == SqlType.NVarChar || c.Type == SqlType.VarBinary)
                w.UShort(0xFFFF);
            else
                w.Byte(0);
            return;
        }
        var culture = CultureInfo.InvariantCulture;
        switch (c.Type)
        {
            case SqlType.Int: w.Byte(4); w.Int(Convert.ToInt32(v, culture)); break;
            case SqlType.BigInt: w.Byte(8); w.Long(Convert.ToInt64(v, culture)); break;
            case SqlType.Bit: w.Byte(1); w.Byte(Convert.ToBoolean(v, culture) ? (byte)1 : (byte)0); break;
            case SqlType.Float: w.Byte(8); w.Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, culture))); break;
            case SqlType.DateTime: DateTimeValue(w, Convert.ToDateTime(v, culture)); break;
            case SqlType.Decimal: DecimalValue(w, Convert.ToDecimal(v, culture), DecimalShape(c)); break;
            case SqlType.NVarChar: Variable(w, Encoding.Unicode.GetBytes(Text(v)), max); break;
            case SqlType.VarBinary: Variable(w, (byte[])v, max); break;
        }
    }

    static void Variable(MessageWriter w, byte[] data, bool max)
    {
        if (!max)
        {
            w.UShort(data.Length);
            w.Bytes(data);
            return;
        }
        // PLP: total length, chunks, terminator. As SQL Server does, each chunk's data ends in the packet it
        // starts in (SqlClient can fail on a chunk that crosses packets).
        w.Long(data.Length);
        for (int at = 0; at < data.Length;)
        {
            int room = w.Room >= 5 ? w.Room - 4 : w.PacketPayload - (4 - w.Room);
            int n = Math.Min(room, data.Length - at);
            w.Int(n);
            w.Bytes(data.AsSpan(at, n));
            at += n;
        }
        w.Int(0);
    }

    static void DateTimeValue(MessageWriter w, DateTime v)
    {
        int days = (v.Date - Epoch).Days;
        long ticks = (v.TimeOfDay.Ticks * 3 + 50_000) / 100_000; // 1/300 s
        if (ticks >= 300L * 86400)
        {
            days++;
            ticks = 0;
        }
        w.Byte(8);
        w.Int(days);
        w.Int((int)ticks);
    }

    static void DecimalValue(MessageWriter w, decimal v, (byte Precision, byte Scale) shape)
    {
        v = Math.Round(v, Math.Min((int)shape.Scale, 28), MidpointRounding.AwayFromZero);
        var bits = decimal.GetBits(v);
        int scale = (bits[3] >> 16) & 0xFF;
        var mantissa = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
        mantissa *= BigInteger.Pow(10, shape.Scale - scale);
        var digits = mantissa.ToByteArray(isUnsigned: true);
        int size = DecimalSize(shape.Precision);
        // A value too wide for the declared precision is sent in 16 bytes here, against the length
        // in the column's metadata. SQL Server raises an arithmetic overflow error instead.
        if (digits.Length > size)
            size = 16;
        var data = new byte[size];
        digits.AsSpan(0, Math.Min(digits.Length, size)).CopyTo(data);
        w.Byte((byte)(size + 1));
        w.Byte(bits[3] < 0 && !mantissa.IsZero ? (byte)0 : (byte)1);
        w.Bytes(data);
    }
}
