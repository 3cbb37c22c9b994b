// Stand-in for Mono.Android's Android.Graphics colours and drawables: plain values, nothing is drawn.
using System;

namespace Android.Graphics
{
    public partial struct Color
    {
        int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b) : this(255, r, g, b) { }
        public Color(int a, int r, int g, int b) { argb = (a << 24) | ((r & 255) << 16) | ((g & 255) << 8) | (b & 255); }
        public byte A { get => (byte)(argb >> 24); set => argb = (argb & 0x00ffffff) | (value << 24); }
        public byte R { get => (byte)(argb >> 16); set => argb = (int)((argb & 0xff00ffff) | (uint)(value << 16)); }
        public byte G { get => (byte)(argb >> 8); set => argb = (int)((argb & 0xffff00ff) | (uint)(value << 8)); }
        public byte B { get => (byte)argb; set => argb = (int)((argb & 0xffffff00) | value); }
        public int ToArgb() => argb;
        public static implicit operator int(Color c) => c.argb;
        public static Color Argb(int a, int r, int g, int b) => new Color(a, r, g, b);
        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);
        /// <summary>
        /// Only hex forms are read: colour names such as "red", which Android accepts, make Convert
        /// throw FormatException instead of Android's IllegalArgumentException.
        /// </summary>
        public static Color ParseColor(string text)
        {
            text = text.TrimStart('#');
            if (text.Length == 6) text = "ff" + text;
            return new Color((int)Convert.ToUInt32(text, 16));
        }
        public static int GetAlphaComponent(int color) => (color >> 24) & 255;
        public static int GetRedComponent(int color) => (color >> 16) & 255;
        public static int GetGreenComponent(int color) => (color >> 8) & 255;
        public static int GetBlueComponent(int color) => color & 255;
        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color Red => new Color(unchecked((int)0xffff0000));
        public static Color Green => new Color(unchecked((int)0xff00ff00));
        public static Color Blue => new Color(unchecked((int)0xff0000ff));
        public static Color Gray => new Color(unchecked((int)0xff888888));
        public static Color LightGray => new Color(unchecked((int)0xffcccccc));
        public static Color DarkGray => new Color(unchecked((int)0xff444444));
        public static Color Yellow => new Color(unchecked((int)0xffffff00));
        public static Color Orange => new Color(unchecked((int)0xffffa500));
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }
}

namespace Android.Graphics.Drawables
{
    public partial class Drawable : Java.Lang.Object
    {
        public int ResourceId { get; set; }
        public int Alpha { get; set; } = 255;
        /// <summary>
        /// SetColorFilter, SetTint and SetBounds do nothing here, so no filter, tint or bounds are
        /// kept as Android's Drawable keeps them.
        /// </summary>
        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void SetTint(int color) { }
        public void SetBounds(int left, int top, int right, int bottom) { }
        public virtual int IntrinsicWidth => 0;
        public virtual int IntrinsicHeight => 0;
        public Drawable Mutate() => this;
    }

    public partial class ColorDrawable : Drawable
    {
        public ColorDrawable() { }
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }
}

namespace Android.Graphics
{
    public partial class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Darken, Lighten, Multiply, Screen, Add, Overlay }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public partial class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed values instead of those Android reads from the display.
        /// </summary>
        public float Density { get; set; } = 2.625f;
        public float ScaledDensity { get; set; } = 2.625f;
        public int DensityDpi { get; set; } = 420;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2160;
        public float Xdpi { get; set; } = 420;
        public float Ydpi { get; set; } = 420;
    }

    public partial class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }
        public int Data { get; set; }
        /// <summary>
        /// Pt, In and Mm return the value unchanged, where Android converts them using Xdpi.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            _ => value
        };
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }
}

namespace Android.Graphics
{
    public partial class Canvas : Java.Lang.Object { }
}
