// Part of the stand-in for SQL Server: T-SQL built-ins that SQLite lacks, registered on each session's connection.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer;

static class Functions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly ConcurrentDictionary<string, TsType> Codes = new();

    static TsType TypeOf(object code) => code is string s && s != "" ? Codes.GetOrAdd(s, TsType.FromDecl) : TsType.Unknown;

    static object Db(object v) => v == null ? DBNull.Value : Conv.ToStorage(v);

    public static void Register(SqliteConnection c, Session s)
    {
        // Errors raised inside a function reach the statement as the session's pending error.
        T Guard<T>(Func<T> f)
        {
            try { return f(); }
            catch (SqlError e) { s.PendingError = e; throw; }
        }
        c.CreateFunction("ts_now", () => s.NowText);
        c.CreateFunction<object, object, object, object, object>("ts_cast", (x, target, style, source) => Guard(() =>
        {
            if (x is null or DBNull) return DBNull.Value;
            var from = TypeOf(source);
            object v = from.IsUnknown ? x : Conv.Read(x, from);
            return Db(Conv.To(v, TypeOf(target), Convert.ToInt32(style)));
        }), true);
        c.CreateFunction<object, object>("ts_nz", x => Guard(() =>
            x is long l && l == 0 || x is double d && d == 0 ? throw Conv.Error(8134, "Divide by zero error encountered.") : x), true);
        c.CreateFunction<object, object, object>("ts_add", (a, b) => Guard<object>(() =>
        {
            if (a is null or DBNull || b is null or DBNull) return DBNull.Value;
            if (a is string sa && b is string sb) return sa + sb;
            if (a is long la && b is long lb) return la + lb;
            // The sum of two operands that are not both strings or both integers always comes back
            // here as a double, while SQL Server gives a decimal result when both sides are
            // decimal.
            return Conv.ToDecimal(a) is var da && Conv.ToDecimal(b) is var db ? (double)(da + db) : 0.0;
        }), true);
        c.CreateFunction<object, object, object, object>("ts_datediff", (part, a, b) => Guard<object>(() =>
            a is null or DBNull || b is null or DBNull ? DBNull.Value : DateDiff((string)part, Conv.ToDateTime(a), Conv.ToDateTime(b))), true);
        c.CreateFunction<object, object, object, object>("ts_dateadd", (part, n, d) => Guard<object>(() =>
            n is null or DBNull || d is null or DBNull ? DBNull.Value : Db(DateAdd((string)part, Conv.ToDecimal(n), Conv.ToDateTime(d)))), true);
        c.CreateFunction<object, object, object>("ts_datepart", (part, d) => Guard<object>(() =>
            d is null or DBNull ? DBNull.Value : (long)DatePart((string)part, Conv.ToDateTime(d))), true);
        c.CreateFunction<object, object, object, object>("ts_datefromparts", (y, m, d) => Guard<object>(() =>
            y is null or DBNull || m is null or DBNull || d is null or DBNull ? DBNull.Value : Db(new DateTime(Convert.ToInt32(y), Convert.ToInt32(m), Convert.ToInt32(d)))), true);
        c.CreateFunction<object, object, object, object>("ts_charindex", (sub, str, start) =>
        {
            if (sub is null or DBNull || str is null or DBNull) return DBNull.Value;
            string a = (string)sub, b = (string)str;
            int from = Math.Max(1, start is null or DBNull ? 1 : Convert.ToInt32(start));
            if (a.Length == 0 || from > b.Length) return 0L;
            // The search here always ignores case. SQL Server's CHARINDEX follows the collation of
            // its inputs and is case-sensitive under a case-sensitive collation.
            return (long)(b.IndexOf(a, from - 1, StringComparison.OrdinalIgnoreCase) + 1);
        }, true);
        c.CreateFunction<object, object>("ts_isnumeric", x => x switch
        {
            null or DBNull => 0L, long or double => 1L,
            string str => str.Trim().Length > 0 && decimal.TryParse(str.Trim(), NumberStyles.Number | NumberStyles.AllowExponent | NumberStyles.AllowCurrencySymbol, Inv, out _) ? 1L : 0L,
            _ => 0L
        }, true);
        c.CreateFunction<object, object, object, object>("ts_replace", (str, a, b) =>
        {
            if (str is null or DBNull || a is null or DBNull || b is null or DBNull) return DBNull.Value;
            string x = Conv.ToText(str), y = Conv.ToText(a);
            // The match here always ignores case. SQL Server's REPLACE follows the input's
            // collation, so under a case-sensitive collation only exact-case matches are replaced.
            return y.Length == 0 ? x : x.Replace(y, Conv.ToText(b), StringComparison.OrdinalIgnoreCase);
        }, true);
        c.CreateFunction<object, object>("ts_lower", x => x is null or DBNull ? DBNull.Value : Conv.ToText(x).ToLowerInvariant(), true);
        c.CreateFunction<object, object, object, object>("ts_round", (x, n, f) =>
        {
            if (x is null or DBNull || n is null or DBNull) return DBNull.Value;
            int digits = Convert.ToInt32(n);
            bool truncate = f is long t && t != 0;
            if (x is long l)
            {
                if (digits >= 0) return l;
                long p = (long)Math.Pow(10, -digits);
                return truncate ? l / p * p : (long)Math.Round((decimal)l / p, MidpointRounding.AwayFromZero) * p;
            }
            double v = Convert.ToDouble(x, Inv);
            double scale = Math.Pow(10, digits);
            return truncate ? Math.Truncate(v * scale) / scale
                : digits >= 0 && digits <= 15 ? (double)Math.Round((decimal)v, digits, MidpointRounding.AwayFromZero) : Math.Round(v * scale, MidpointRounding.AwayFromZero) / scale;
        }, true);
        c.CreateFunction<object, object>("ts_ceiling", x => x switch { null or DBNull => DBNull.Value, long l => l, _ => Math.Ceiling(Convert.ToDouble(x, Inv)) }, true);
    }

    /// <summary>The datepart names and abbreviations of T-SQL, as one canonical name.</summary>
    public static string PartName(string p) => p.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "year",
        "quarter" or "qq" or "q" => "quarter",
        "month" or "mm" or "m" => "month",
        "dayofyear" or "dy" or "y" => "dayofyear",
        "day" or "dd" or "d" => "day",
        "week" or "wk" or "ww" => "week",
        "weekday" or "dw" or "w" => "weekday",
        "hour" or "hh" => "hour",
        "minute" or "mi" or "n" => "minute",
        "second" or "ss" or "s" => "second",
        "millisecond" or "ms" => "millisecond",
        _ => null
    };

    /// <summary>datediff counts the boundaries of the part crossed between a and b.</summary>
    static long DateDiff(string part, DateTime a, DateTime b) => part switch
    {
        "year" => b.Year - a.Year,
        "quarter" => (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3),
        "month" => (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month),
        "dayofyear" or "day" or "weekday" => (long)(b.Date - a.Date).TotalDays,
        "week" => (long)Math.Floor((b.Date - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7),
        "hour" => (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours,
        "minute" => (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes,
        "second" => (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds,
        _ => (long)(Trunc(b, TimeSpan.TicksPerMillisecond) - Trunc(a, TimeSpan.TicksPerMillisecond)).TotalMilliseconds
    };

    static DateTime Trunc(DateTime d, long ticks) => new(d.Ticks - d.Ticks % ticks);

    static DateTime DateAdd(string part, decimal n, DateTime d)
    {
        int k = (int)Math.Truncate(n);
        try
        {
            return part switch
            {
                "year" => d.AddYears(k), "quarter" => d.AddMonths(3 * k), "month" => d.AddMonths(k),
                "dayofyear" or "day" or "weekday" => d.AddDays(k), "week" => d.AddDays(7 * k),
                "hour" => d.AddHours(k), "minute" => d.AddMinutes(k), "second" => d.AddSeconds(k),
                _ => d.AddMilliseconds(k)
            };
        }
        catch (ArgumentOutOfRangeException)
        {
            throw Conv.Error(517, "Adding a value to a 'datetime' column caused an overflow.");
        }
    }

    /// <summary>
    /// Here weekday always counts Sunday as 1 and week always starts weeks on Sunday, which matches
    /// SQL Server only under the us_english default DATEFIRST of 7. SQL Server shifts both parts
    /// when SET DATEFIRST changes, and this code never consults that setting.
    /// </summary>
    static int DatePart(string part, DateTime d) => part switch
    {
        "year" => d.Year, "quarter" => (d.Month - 1) / 3 + 1, "month" => d.Month, "dayofyear" => d.DayOfYear, "day" => d.Day,
        "week" => (d.DayOfYear - 1 + (int)new DateTime(d.Year, 1, 1).DayOfWeek) / 7 + 1,
        "weekday" => (int)d.DayOfWeek + 1, "hour" => d.Hour, "minute" => d.Minute, "second" => d.Second, _ => d.Millisecond
    };

    /// <summary>raiserror's printf-style message: %s, %d, %i, %u, %x with flags, width and precision; %% is a percent sign.</summary>
    public static string Printf(string format, IList<object> args)
    {
        var sb = new StringBuilder();
        int next = 0;
        for (int i = 0; i < format.Length; i++)
        {
            char ch = format[i];
            if (ch != '%' || i + 1 >= format.Length) { sb.Append(ch); continue; }
            if (format[i + 1] == '%') { sb.Append('%'); i++; continue; }
            int j = i + 1;
            string flags = "";
            while (j < format.Length && "-+ 0#".Contains(format[j])) flags += format[j++];
            int width = 0, precision = -1;
            while (j < format.Length && char.IsDigit(format[j])) width = width * 10 + (format[j++] - '0');
            if (j < format.Length && format[j] == '.')
            {
                j++;
                precision = 0;
                while (j < format.Length && char.IsDigit(format[j])) precision = precision * 10 + (format[j++] - '0');
            }
            if (j < format.Length && (format[j] == 'h' || format[j] == 'l' || format[j] == 'I')) j++;
            if (j >= format.Length || !"sdiuoxX".Contains(format[j])) { sb.Append(ch); continue; }
            char type = format[j];
            object arg = next < args.Count ? args[next++] : null;
            string text;
            if (arg == null) text = "(null)";
            else if (type == 's') text = Conv.ToText(arg);
            else
            {
                long n = Convert.ToInt64(Conv.ToDecimal(arg is string str ? (decimal.TryParse(str, NumberStyles.Float, Inv, out var dd) ? dd : 0) : arg));
                text = type switch { 'x' => n.ToString("x", Inv), 'X' => n.ToString("X", Inv), 'o' => Convert.ToString(n, 8), _ => n.ToString(Inv) };
                if (flags.Contains('+') && n >= 0) text = "+" + text;
            }
            if (precision >= 0 && type == 's' && text.Length > precision) text = text.Substring(0, precision);
            if (text.Length < width) text = flags.Contains('-') ? text.PadRight(width) : text.PadLeft(width, flags.Contains('0') && type != 's' ? '0' : ' ');
            sb.Append(text);
            i = j;
        }
        return sb.ToString();
    }
}
