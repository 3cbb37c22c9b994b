// Part of the stand-in for SQL Server: T-SQL data types, how they are stored in SQLite and how values convert.
using System.Globalization;

namespace SqlServer;

enum TypeKind { Unknown, String, Binary, Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Float, Time, Date, DateTime }

/// <summary>A T-SQL type as far as the stand-in keeps it: kind, length in characters (-1 = max), precision and scale.</summary>
sealed class TsType
{
    public readonly TypeKind Kind;
    public readonly int Length;
    public readonly int Precision;
    public readonly int Scale;
    public readonly string Name;

    public TsType(TypeKind kind, int length = 0, int precision = 0, int scale = 0, string name = null)
    {
        Kind = kind; Length = length; Precision = precision; Scale = scale;
        Name = name ?? kind switch
        {
            TypeKind.String => "nvarchar", TypeKind.Binary => "varbinary", TypeKind.Bit => "bit", TypeKind.TinyInt => "tinyint",
            TypeKind.SmallInt => "smallint", TypeKind.Int => "int", TypeKind.BigInt => "bigint", TypeKind.Decimal => "decimal",
            TypeKind.Float => "float", TypeKind.Time => "time", TypeKind.Date => "date", TypeKind.DateTime => "datetime", _ => "sql_variant"
        };
    }

    public static readonly TsType Unknown = new(TypeKind.Unknown);
    public static readonly TsType Int = new(TypeKind.Int);
    public static readonly TsType BigInt = new(TypeKind.BigInt);
    public static readonly TsType Bit = new(TypeKind.Bit);
    public static readonly TsType Float = new(TypeKind.Float);
    public static readonly TsType DateTime = new(TypeKind.DateTime);
    public static readonly TsType Date = new(TypeKind.Date);
    public static readonly TsType SysName = new(TypeKind.String, 128, name: "nvarchar");
    public static TsType Str(int length) => new(TypeKind.String, length == 0 ? 1 : length, name: "varchar");
    public static TsType Dec(int precision, int scale) => new(TypeKind.Decimal, 0, Math.Min(38, Math.Max(1, precision)), Math.Max(0, scale));

    public bool IsUnknown => Kind == TypeKind.Unknown;
    public bool IsString => Kind == TypeKind.String;
    public bool IsInteger => Kind is TypeKind.Bit or TypeKind.TinyInt or TypeKind.SmallInt or TypeKind.Int or TypeKind.BigInt;
    public bool IsNumeric => IsInteger || Kind is TypeKind.Decimal or TypeKind.Float;
    public bool IsDate => Kind is TypeKind.Date or TypeKind.DateTime or TypeKind.Time;

    /// <summary>T-SQL data type precedence (higher wins in an expression).</summary>
    public int Precedence => Kind switch
    {
        TypeKind.DateTime => 20, TypeKind.Date => 19, TypeKind.Time => 18, TypeKind.Float => 17, TypeKind.Decimal => 16,
        TypeKind.BigInt => 15, TypeKind.Int => 14, TypeKind.SmallInt => 13, TypeKind.TinyInt => 12, TypeKind.Bit => 11,
        TypeKind.String => 5, TypeKind.Binary => 4, _ => 0
    };

    /// <summary>Integer kinds and decimals seen as decimal(p, s) for T-SQL's result precision rules.</summary>
    public (int p, int s) AsDecimal() => Kind switch
    {
        TypeKind.Decimal => (Precision, Scale), TypeKind.BigInt => (19, 0), TypeKind.Int => (10, 0),
        TypeKind.SmallInt => (5, 0), TypeKind.TinyInt => (3, 0), TypeKind.Bit => (1, 0), _ => (18, 0)
    };

    public SqlType ToSqlType() => Kind switch
    {
        TypeKind.Bit => SqlType.Bit, TypeKind.TinyInt or TypeKind.SmallInt or TypeKind.Int => SqlType.Int, TypeKind.BigInt => SqlType.BigInt,
        TypeKind.Decimal => SqlType.Decimal, TypeKind.Float => SqlType.Float, TypeKind.String => SqlType.NVarChar,
        TypeKind.Date or TypeKind.DateTime or TypeKind.Time => SqlType.DateTime, TypeKind.Binary => SqlType.VarBinary, _ => SqlType.Int
    };

    /// <summary>The declared type written into SQLite: it names the T-SQL type and gives the column the right affinity.</summary>
    public string SqliteDecl() => Kind switch
    {
        TypeKind.Bit => "bit", TypeKind.TinyInt => "tinyint", TypeKind.SmallInt => "smallint", TypeKind.Int => "int", TypeKind.BigInt => "bigint",
        TypeKind.Decimal => $"real decimal({Precision},{Scale})", TypeKind.Float => "float",
        TypeKind.String => $"nvarchar({Length})", TypeKind.Binary => $"blob varbinary({Length})",
        TypeKind.DateTime => "text datetime", TypeKind.Date => "text date", TypeKind.Time => "text time", _ => ""
    };

    /// <summary>Reads back a declared type written by SqliteDecl ("INTEGER" is an identity column).</summary>
    public static TsType FromDecl(string decl)
    {
        string d = (decl ?? "").Trim().ToLowerInvariant();
        foreach (string prefix in new[] { "real ", "text ", "blob " })
            if (d.StartsWith(prefix)) d = d.Substring(prefix.Length);
        string name = d; var args = new List<int>();
        int paren = d.IndexOf('(');
        if (paren >= 0)
        {
            name = d.Substring(0, paren).Trim();
            foreach (string a in d.Substring(paren + 1).TrimEnd(')').Split(','))
                args.Add(a.Trim() == "max" ? -1 : int.Parse(a.Trim(), CultureInfo.InvariantCulture));
        }
        return FromName(name, args) ?? Unknown;
    }

    /// <summary>A system type by name with its parameters; null if the name is no system type.</summary>
    public static TsType FromName(string name, IList<int> args)
    {
        int a0 = args.Count > 0 ? args[0] : 0, a1 = args.Count > 1 ? args[1] : 0;
        switch (name.ToLowerInvariant())
        {
            case "bit": return Bit;
            case "tinyint": return new TsType(TypeKind.TinyInt);
            case "smallint": return new TsType(TypeKind.SmallInt);
            case "int": case "integer": return Int;
            case "bigint": return BigInt;
            case "decimal": case "numeric": return args.Count == 0 ? Dec(18, 0) : Dec(a0, a1);
            case "money": return new TsType(TypeKind.Decimal, 0, 19, 4, "money");
            case "smallmoney": return new TsType(TypeKind.Decimal, 0, 10, 4, "smallmoney");
            case "float": return Float;
            // real is kept as a double-precision float here, unlike SQL Server, where real is a
            // 4-byte single-precision type; only SysTypeInfo still reports its 4-byte, 24-bit
            // figures.
            case "real": return new TsType(TypeKind.Float, name: "real");
            case "varchar": case "char": case "nvarchar": case "nchar":
                return new TsType(TypeKind.String, args.Count == 0 ? 1 : a0, name: name.ToLowerInvariant());
            case "sysname": return SysName;
            case "text": case "ntext": case "xml": return new TsType(TypeKind.String, -1, name: name.ToLowerInvariant());
            // uniqueidentifier is a plain 36-character string here, so it compares and sorts as
            // text, unlike SQL Server, where it is a 16-byte GUID type with its own ordering.
            case "uniqueidentifier": return new TsType(TypeKind.String, 36, name: "uniqueidentifier");
            case "varbinary": case "binary": return new TsType(TypeKind.Binary, args.Count == 0 ? 1 : a0, name: name.ToLowerInvariant());
            case "image": return new TsType(TypeKind.Binary, -1, name: "image");
            // All four names become the one DateTime kind, so datetimeoffset keeps no time-zone
            // offset here, unlike SQL Server, where it stores the offset with the value.
            case "datetime": case "smalldatetime": case "datetime2": case "datetimeoffset":
                return new TsType(TypeKind.DateTime, name: name.ToLowerInvariant());
            case "date": return Date;
            case "time": return new TsType(TypeKind.Time);
            default: return null;
        }
    }

    /// <summary>sys.types' max_length, precision and scale of this type.</summary>
    public (int maxLength, int precision, int scale) SysTypeInfo()
    {
        switch (Name)
        {
            case "money": return (8, 19, 4);
            case "smallmoney": return (4, 10, 4);
            case "real": return (4, 24, 0);
            case "smalldatetime": return (4, 16, 0);
            case "datetime2": return (8, 27, 7);
            case "datetimeoffset": return (10, 34, 7);
            case "text": case "ntext": case "image": return (16, 0, 0);
            case "xml": return (-1, 0, 0);
            case "uniqueidentifier": return (16, 0, 0);
            case "nvarchar": case "nchar": return (Length < 0 ? -1 : Length * 2, 0, 0);
            case "varchar": case "char": case "varbinary": case "binary": return (Length, 0, 0);
        }
        return Kind switch
        {
            TypeKind.Bit => (1, 1, 0), TypeKind.TinyInt => (1, 3, 0), TypeKind.SmallInt => (2, 5, 0), TypeKind.Int => (4, 10, 0),
            TypeKind.BigInt => (8, 19, 0), TypeKind.Float => (8, 53, 0), TypeKind.DateTime => (8, 23, 3), TypeKind.Date => (3, 10, 0),
            TypeKind.Time => (5, 16, 7),
            TypeKind.Decimal => (Precision <= 9 ? 5 : Precision <= 19 ? 9 : Precision <= 28 ? 13 : 17, Precision, Scale),
            _ => (0, 0, 0)
        };
    }

    /// <summary>The type of a value that carries no declared type (what SQLite returned).</summary>
    public static TsType OfValue(object v) => v switch
    {
        long l => l is >= int.MinValue and <= int.MaxValue ? Int : BigInt,
        int => Int, bool => Bit, double => Float, decimal => Dec(38, 10), string s => Str(Math.Max(1, s.Length)),
        System.DateTime => DateTime, byte[] b => new TsType(TypeKind.Binary, Math.Max(1, b.Length)), _ => Unknown
    };

    /// <summary>The type of both branches of a union, case or iif: the higher precedence wins, strings take the longer length.</summary>
    public static TsType Combine(TsType a, TsType b)
    {
        if (a == null || a.IsUnknown) return b ?? Unknown;
        if (b == null || b.IsUnknown) return a;
        if (a.IsString && b.IsString)
            return a.Length < 0 || b.Length < 0 ? new TsType(TypeKind.String, -1) : a.Length >= b.Length ? a : b;
        if (a.Kind == TypeKind.Decimal && b.IsNumeric && b.Kind != TypeKind.Float || b.Kind == TypeKind.Decimal && a.IsNumeric && a.Kind != TypeKind.Float)
        {
            var (p1, s1) = a.AsDecimal(); var (p2, s2) = b.AsDecimal();
            int s = Math.Max(s1, s2);
            return Dec(Math.Max(p1 - s1, p2 - s2) + s, s);
        }
        return a.Precedence >= b.Precedence ? a : b;
    }

    public override string ToString() => Kind == TypeKind.Decimal ? $"decimal({Precision},{Scale})" : IsString ? $"{Name}({Length})" : Name;
}

/// <summary>Value conversions with T-SQL's meaning. CLR values: int, long, bool, decimal, double, string, DateTime, byte[].</summary>
static class Conv
{
    public const string StoreFormat = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static SqlError Error(int number, string message, byte severity = 16) => new(number, message, severity, 1, "", 0);

    /// <summary>A CLR value in the form it is kept in SQLite (and bound as a parameter).</summary>
    public static object ToStorage(object v) => v switch
    {
        null => DBNull.Value, DBNull => DBNull.Value,
        bool b => b ? 1L : 0L, int i => (long)i, short s => (long)s, byte by => (long)by, long l => l,
        decimal d => (double)d, float f => (double)f, double d => d,
        DateTime dt => dt.ToString(StoreFormat, Inv), string s => s, byte[] b => b, Guid g => g.ToString().ToUpperInvariant(),
        _ => v.ToString()
    };

    /// <summary>A value read from SQLite: DBNull becomes null.</summary>
    public static object FromDb(object v) => v is DBNull ? null : v;

    static string TypeNameOf(object v) => v switch
    {
        string => "varchar", int or long => "int", decimal => "numeric", double => "float", DateTime => "datetime", bool => "bit", _ => "sql_variant"
    };

    /// <summary>Converts any value (CLR or SQLite storage) to the CLR value of type t, as T-SQL's convert does.</summary>
    public static object To(object v, TsType t, int style = 0)
    {
        if (v == null || v is DBNull) return null;
        switch (t.Kind)
        {
            case TypeKind.Unknown:
                return v;
            case TypeKind.Bit:
                if (v is string sb)
                {
                    sb = sb.Trim();
                    if (sb.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
                    if (sb.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
                    if (!decimal.TryParse(sb, NumberStyles.Float, Inv, out var db))
                        throw Error(245, $"Conversion failed when converting the varchar value '{sb}' to data type bit.");
                    return db != 0;
                }
                return ToDecimal(v) != 0;
            case TypeKind.TinyInt: case TypeKind.SmallInt: case TypeKind.Int: case TypeKind.BigInt:
            {
                long l;
                if (v is string blank && blank.Trim().Length == 0) l = 0;
                else if (v is string si)
                {
                    if (!long.TryParse(si.Trim(), NumberStyles.AllowLeadingSign, Inv, out l))
                        throw Error(245, $"Conversion failed when converting the {(t.Kind == TypeKind.BigInt ? "varchar" : "varchar")} value '{si}' to data type {t.Name}.");
                }
                else if (v is DateTime)
                    throw Error(529, $"Explicit conversion from data type datetime to {t.Name} is not allowed.");
                else if (v is double dd) l = (long)Math.Truncate(dd);
                else l = (long)Math.Truncate(ToDecimal(v));
                if (t.Kind == TypeKind.BigInt) return l;
                if (l < int.MinValue || l > int.MaxValue || t.Kind == TypeKind.SmallInt && (l < short.MinValue || l > short.MaxValue) || t.Kind == TypeKind.TinyInt && (l < 0 || l > 255))
                    throw Error(8115, $"Arithmetic overflow error converting expression to data type {t.Name}.");
                return (int)l;
            }
            case TypeKind.Decimal:
            {
                decimal d;
                if (v is string sd)
                {
                    if (!decimal.TryParse(sd.Trim(), NumberStyles.Float, Inv, out d))
                        throw Error(8114, "Error converting data type varchar to numeric.");
                }
                else if (v is DateTime) throw Error(529, "Explicit conversion from data type datetime to numeric is not allowed.");
                else d = ToDecimal(v);
                d = WithScale(Math.Round(d, t.Scale, MidpointRounding.AwayFromZero), t.Scale);
                if (t.Precision - t.Scale < 29 && Math.Abs(d) >= Pow10(t.Precision - t.Scale))
                    throw Error(8115, "Arithmetic overflow error converting numeric to data type numeric.");
                return d;
            }
            case TypeKind.Float:
                if (v is string blankf && blankf.Trim().Length == 0) return 0.0;
                if (v is string sf)
                {
                    if (!double.TryParse(sf.Trim(), NumberStyles.Float, Inv, out var f))
                        throw Error(8114, "Error converting data type varchar to float.");
                    return f;
                }
                if (v is DateTime) throw Error(529, "Explicit conversion from data type datetime to float is not allowed.");
                return v is double d2 ? d2 : (double)ToDecimal(v);
            case TypeKind.String:
            {
                string s = ToText(v, style);
                if (t.Length > 0 && s.Length > t.Length) s = s.Substring(0, t.Length);
                return s;
            }
            case TypeKind.Binary:
                // The target length is never applied, text always becomes UTF-16 bytes and a
                // number becomes the 8 little-endian bytes of a long, unlike SQL Server, where
                // convert(varbinary, 1) gives 0x00000001, convert(varbinary, 'A') gives 0x41 and a
                // longer value is cut to the declared length.
                return v is byte[] b ? b : v is string s2 ? System.Text.Encoding.Unicode.GetBytes(s2) : BitConverter.GetBytes(Convert.ToInt64(v));
            case TypeKind.DateTime: case TypeKind.Date: case TypeKind.Time:
            {
                DateTime dt = ToDateTime(v, style);
                if (t.Kind == TypeKind.Date) return dt.Date;
                if (t.Kind == TypeKind.Time) return new DateTime(1900, 1, 1) + dt.TimeOfDay;
                if (t.Name == "smalldatetime") return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0).AddMinutes(dt.Second >= 30 ? 1 : 0);
                // datetime keeps the full CLR tick precision here, unlike SQL Server, which rounds
                // datetime values to steps of .000, .003 or .007 seconds.
                return dt;
            }
        }
        return v;
    }

    /// <summary>The decimal with exactly that many digits after the point (2.5 in decimal(18,4) is 2.5000).</summary>
    static decimal WithScale(decimal d, int scale) => scale > 28 ? d : d + new decimal(0, 0, 0, false, (byte)scale);

    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }

    public static decimal ToDecimal(object v) => v switch
    {
        bool b => b ? 1 : 0, int i => i, long l => l, decimal d => d,
        double d => d is > (double)decimal.MaxValue or < (double)decimal.MinValue ? throw Error(8115, "Arithmetic overflow error converting float to data type numeric.") : (decimal)d,
        string s => decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out var r) ? r : throw Error(8114, "Error converting data type varchar to numeric."),
        _ => Convert.ToDecimal(v, Inv)
    };

    /// <summary>A value as text, the way convert(varchar, value[, style]) writes it.</summary>
    public static string ToText(object v, int style = 0) => v switch
    {
        string s => s,
        bool b => b ? "1" : "0",
        int or long => Convert.ToString(v, Inv),
        decimal d => d.ToString(Inv),
        double f => FloatText(f, style),
        DateTime dt => DateText(dt, style),
        byte[] b => "0x" + Convert.ToHexString(b),
        _ => Convert.ToString(v, Inv)
    };

    static string FloatText(double f, int style) =>
        style == 0 ? f.ToString("G6", Inv).Replace("E+0", "e+00").Replace("E-0", "e-00") : f.ToString("R", Inv);

    public static string DateText(DateTime dt, int style) => style switch
    {
        101 => dt.ToString("MM/dd/yyyy", Inv),
        102 => dt.ToString("yyyy.MM.dd", Inv),
        103 => dt.ToString("dd/MM/yyyy", Inv),
        104 => dt.ToString("dd.MM.yyyy", Inv),
        108 => dt.ToString("HH:mm:ss", Inv),
        112 => dt.ToString("yyyyMMdd", Inv),
        120 or 20 => dt.ToString("yyyy-MM-dd HH:mm:ss", Inv),
        121 or 21 => dt.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv),
        126 => dt.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv),
        23 => dt.ToString("yyyy-MM-dd", Inv),
        _ => dt.ToString("MMM dd yyyy h:mmtt", Inv).Replace(" 0", "  ")
    };

    public static bool TryParseStored(string s, out DateTime dt) =>
        DateTime.TryParseExact(s, StoreFormat, Inv, DateTimeStyles.None, out dt);

    static readonly string[] DateFormats =
    {
        "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff",
        "yyyy-MM-dd HH:mm:ss.ffffff", "yyyy-MM-dd HH:mm:ss.fffffff", "yyyy-MM-ddTHH:mm:ss.fffffff",
        "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm", "yyyyMMdd HH:mm:ss.fff",
        "M/d/yyyy H:mm:ss", "M/d/yyyy H:mm", "M/d/yyyy", "M/d/yyyy H:mm:ss.fff", "M/d/yyyy h:mm:ss tt", "M/d/yyyy h:mm tt",
        "M-d-yyyy H:mm:ss", "M-d-yyyy", "M.d.yyyy H:mm:ss", "M.d.yyyy", "M/d/yy", "M/d/yy H:mm:ss",
        "MMM d yyyy h:mmtt", "MMM d yyyy H:mm", "MMM d yyyy", "H:mm:ss", "H:mm", "H:mm:ss.fff"
    };

    /// <summary>A text as a date with the us_english (mdy) rules of SQL Server; also the ISO forms.</summary>
    public static bool TryParseDate(string s, out DateTime dt)
    {
        s = s.Trim();
        while (s.Contains("  ")) s = s.Replace("  ", " ");
        if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out dt))
        {
            if (s.Length <= 12 && s.Contains(':') && !s.Contains('-') && !s.Contains('/')) dt = new DateTime(1900, 1, 1) + dt.TimeOfDay;
            return true;
        }
        return false;
    }

    public static DateTime ToDateTime(object v, int style = 0)
    {
        switch (v)
        {
            case DateTime dt: return dt;
            case string s:
                if (TryParseStored(s, out var d0)) return d0;
                if (s.Trim().Length == 0) return new DateTime(1900, 1, 1);
                // Only styles 103 and 104 change how text is read; any other style falls through
                // to the mdy and ISO parsing below, unlike SQL Server, which honours each style,
                // for example 105 as dd-mm-yyyy.
                if (style == 103 && DateTime.TryParseExact(s.Trim(), new[] { "dd/MM/yyyy", "d/M/yyyy", "dd/MM/yyyy HH:mm:ss" }, Inv, DateTimeStyles.None, out d0)) return d0;
                if (style == 104 && DateTime.TryParseExact(s.Trim(), new[] { "dd.MM.yyyy", "d.M.yyyy", "dd.MM.yyyy HH:mm:ss" }, Inv, DateTimeStyles.None, out d0)) return d0;
                if (TryParseDate(s, out d0)) return d0;
                throw Error(241, "Conversion failed when converting date and/or time from character string.");
            case long or int or double or decimal:
                return new DateTime(1900, 1, 1).AddDays((double)ToDecimal(v));
            default:
                throw Error(529, $"Explicit conversion from data type {TypeNameOf(v)} to datetime is not allowed.");
        }
    }

    /// <summary>A SQLite value read back as the CLR value of the inferred type t (no type: by the value itself).</summary>
    public static object Read(object v, TsType t)
    {
        if (v == null || v is DBNull) return null;
        if (t.IsUnknown)
            return v is long l ? (l is >= int.MinValue and <= int.MaxValue ? (int)l : l) : v;
        if (t.Kind == TypeKind.Decimal && v is double d)
        {
            // Decimals come back from a SQLite double, so digits beyond about 15 significant
            // places are lost, unlike SQL Server, which keeps up to 38 exact digits.
            decimal m = (decimal)Math.Round(d, Math.Min(15, t.Scale), MidpointRounding.AwayFromZero);
            return WithScale(Math.Round(m, t.Scale, MidpointRounding.AwayFromZero), t.Scale);
        }
        if (t.IsString && v is double f) return NumberText(f);
        if (t.IsString && v is not string) return ToText(v);
        if (t.IsString) return v;
        return To(v, t);
    }

    /// <summary>A SQLite number written without "2.0" artefacts.</summary>
    public static string NumberText(object v) => v switch
    {
        double d => d == Math.Floor(d) && Math.Abs(d) < 1e15 ? ((long)d).ToString(Inv) : d.ToString("0.###############", Inv),
        _ => Convert.ToString(v, Inv)
    };
}
