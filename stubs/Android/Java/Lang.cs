// Stand-in for Mono.Android's Java.Lang binding: the Java object base and the boxed values the app uses.
using System;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(long value) => new Boxed<long>(value);
        public static implicit operator Object(double value) => new Boxed<double>(value);
        public static implicit operator Object(decimal value) => new Boxed<decimal>(value);
        public static implicit operator Object(DateTime value) => new Boxed<DateTime>(value);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator int(Object value) => Convert.ToInt32(((IBoxed)value).Value);
        public static explicit operator bool(Object value) => Convert.ToBoolean(((IBoxed)value).Value);
        public static explicit operator long(Object value) => Convert.ToInt64(((IBoxed)value).Value);

        /// <summary>Wraps any .NET value so that it can travel where Android takes a Java object.</summary>
        public static Object FromValue(object value) => value == null ? null : value as Object ?? new Boxed<object>(value);
        /// <summary>The .NET value behind a wrapper, or the object itself.</summary>
        public static object ToValue(object value) => value is IBoxed b ? b.Value : value;
    }

    internal interface IBoxed { object Value { get; } }

    public partial class Boxed<T> : Object, IBoxed
    {
        public Boxed(T value) { Value = value; }
        public T Value { get; }
        object IBoxed.Value => Value;
        public override string ToString() => Value?.ToString();
        public override bool Equals(object obj) => obj is IBoxed b && Equals(Value, b.Value);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }

    public interface ICharSequence : IDisposable
    {
        int Length();
        string ToString();
    }

    public sealed partial class String : Boxed<string>, ICharSequence
    {
        public String(string value) : base(value) { }
        public int Length() => Value.Length;
    }

    /// <summary>As Mono.Android's, an Integer converts (IConvertible), so Convert.ToInt32 takes it.</summary>
    public sealed partial class Integer : Boxed<int>, IConvertible
    {
        public Integer(int value) : base(value) { }
        public static Integer ValueOf(int value) => new Integer(value);
        public int IntValue() => Value;

        IConvertible C => Value;
        public TypeCode GetTypeCode() => TypeCode.Int32;
        public bool ToBoolean(IFormatProvider p) => C.ToBoolean(p);
        public byte ToByte(IFormatProvider p) => C.ToByte(p);
        public char ToChar(IFormatProvider p) => C.ToChar(p);
        public DateTime ToDateTime(IFormatProvider p) => C.ToDateTime(p);
        public decimal ToDecimal(IFormatProvider p) => C.ToDecimal(p);
        public double ToDouble(IFormatProvider p) => C.ToDouble(p);
        public short ToInt16(IFormatProvider p) => C.ToInt16(p);
        public int ToInt32(IFormatProvider p) => Value;
        public long ToInt64(IFormatProvider p) => Value;
        public sbyte ToSByte(IFormatProvider p) => C.ToSByte(p);
        public float ToSingle(IFormatProvider p) => Value;
        public string ToString(IFormatProvider p) => C.ToString(p);
        public object ToType(Type t, IFormatProvider p) => C.ToType(t, p);
        public ushort ToUInt16(IFormatProvider p) => C.ToUInt16(p);
        public uint ToUInt32(IFormatProvider p) => C.ToUInt32(p);
        public ulong ToUInt64(IFormatProvider p) => C.ToUInt64(p);
    }

    public sealed partial class Boolean : Boxed<bool>
    {
        public Boolean(bool value) : base(value) { }
        public static Boolean ValueOf(bool value) => new Boolean(value);
        public bool BooleanValue() => Value;
    }

    public partial class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public partial class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public interface IRunnable { void Run(); }

    public partial class Runnable : Object, IRunnable
    {
        readonly Action action;
        public Runnable(Action action) { this.action = action; }
        public virtual void Run() => action?.Invoke();
    }

    public static class JavaSystem
    {
        /// <summary>Recorded by the host instead of ending the process.</summary>
        public static void Exit(int status) => Android.Host.Exit(status);
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.Util
{
    public partial class Locale : Java.Lang.Object
    {
        public Locale(string language) { Language = language; }
        public Locale(string language, string country) { Language = language; Country = country; }
        public static Locale Default { get; set; } = new Locale(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        public string Language { get; }
        public string Country { get; } = "";
        public static void SetDefault(Locale locale) => Default = locale;
        public override string ToString() => string.IsNullOrEmpty(Country) ? Language : Language + "_" + Country;
    }
}
