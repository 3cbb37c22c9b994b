// Stand-in for Mono.Android's Java.Lang binding: the Java object base and the boxed values the app uses.
using System;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        /// <summary>
        /// Always zero here, as no Java peer exists; in Mono.Android it is the JNI reference to the
        /// Java object.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { Dispose(true); }
        /// <summary>
        /// Releases nothing in this stub; Mono.Android frees the Java peer.
        /// </summary>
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

    /// <summary>As in Mono.Android, converts like the int it holds (Convert.ToInt32 of a view's tag).</summary>
    public sealed partial class Integer : Boxed<int>, IConvertible
    {
        public Integer(int value) : base(value) { }
        public static Integer ValueOf(int value) => new Integer(value);
        public int IntValue() => Value;

        IConvertible Int => Value;
        TypeCode IConvertible.GetTypeCode() => TypeCode.Int32;
        bool IConvertible.ToBoolean(IFormatProvider provider) => Int.ToBoolean(provider);
        byte IConvertible.ToByte(IFormatProvider provider) => Int.ToByte(provider);
        char IConvertible.ToChar(IFormatProvider provider) => Int.ToChar(provider);
        DateTime IConvertible.ToDateTime(IFormatProvider provider) => Int.ToDateTime(provider);
        decimal IConvertible.ToDecimal(IFormatProvider provider) => Int.ToDecimal(provider);
        double IConvertible.ToDouble(IFormatProvider provider) => Int.ToDouble(provider);
        short IConvertible.ToInt16(IFormatProvider provider) => Int.ToInt16(provider);
        int IConvertible.ToInt32(IFormatProvider provider) => Value;
        long IConvertible.ToInt64(IFormatProvider provider) => Int.ToInt64(provider);
        sbyte IConvertible.ToSByte(IFormatProvider provider) => Int.ToSByte(provider);
        float IConvertible.ToSingle(IFormatProvider provider) => Int.ToSingle(provider);
        string IConvertible.ToString(IFormatProvider provider) => Int.ToString(provider);
        object IConvertible.ToType(Type conversionType, IFormatProvider provider) => Int.ToType(conversionType, provider);
        ushort IConvertible.ToUInt16(IFormatProvider provider) => Int.ToUInt16(provider);
        uint IConvertible.ToUInt32(IFormatProvider provider) => Int.ToUInt32(provider);
        ulong IConvertible.ToUInt64(IFormatProvider provider) => Int.ToUInt64(provider);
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
