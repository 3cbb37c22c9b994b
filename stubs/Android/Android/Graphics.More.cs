// Stand-in for Mono.Android's Android.Graphics bitmaps, drawing and drawables: bitmaps hold real ARGB pixels,
// the canvas rasterizes lines and paths into them, files are PNG (JPEG asked for is written as PNG too).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Android.Graphics
{
    public sealed partial class Bitmap : Java.Lang.Object
    {
        public enum Config { Alpha8, Rgb565, Argb4444, Argb8888 }
        public enum CompressFormat { Jpeg, Png, Webp }

        internal readonly int[] Pixels;
        Bitmap(int width, int height) { Width = width; Height = height; Pixels = new int[width * height]; }

        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }
        public void Recycle() => IsRecycled = true;
        /// <summary>
        /// Only the array bounds are checked. For example, x equal to Width with y below the last
        /// row reads the first pixel of the next row, and a recycled bitmap is still read, where
        /// Android throws for both.
        /// </summary>
        public int GetPixel(int x, int y) => Pixels[y * Width + x];
        public void SetPixel(int x, int y, int color) => Pixels[y * Width + x] = color;

        /// <summary>
        /// The config is ignored: every bitmap here stores 32-bit ARGB pixels, whereas Android
        /// allocates in the requested format.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("width and height must be > 0");
            return new Bitmap(width, height);
        }

        /// <summary>The source rectangle mapped through the matrix (nearest pixel).</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            m ??= new Matrix();
            var corners = new[] { (0f, 0f), (width, 0f), (0f, height), ((float)width, (float)height) }.Select(p => m.Map(p.Item1, p.Item2)).ToArray();
            float minX = corners.Min(c => c.x), minY = corners.Min(c => c.y);
            var result = new Bitmap((int)Math.Round(corners.Max(c => c.x) - minX), (int)Math.Round(corners.Max(c => c.y) - minY));
            var inverse = m.Invert();
            for (int dy = 0; dy < result.Height; dy++)
                for (int dx = 0; dx < result.Width; dx++)
                {
                    var (sx, sy) = inverse.Map(dx + minX + 0.5f, dy + minY + 0.5f);
                    int px = (int)Math.Floor(sx), py = (int)Math.Floor(sy);
                    if (px >= 0 && py >= 0 && px < width && py < height) result.Pixels[dy * result.Width + dx] = source.GetPixel(x + px, y + py);
                }
            return result;
        }

        /// <summary>
        /// The filter flag is ignored and sampling is always nearest pixel, where Android filters
        /// when it is true; for example, a 4-pixel-wide source scaled to 2 reads source columns 0
        /// and 2 (x * 4 / 2).
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var result = CreateBitmap(dstWidth, dstHeight, Config.Argb8888);
            for (int y = 0; y < dstHeight; y++)
                for (int x = 0; x < dstWidth; x++)
                    result.Pixels[y * dstWidth + x] = src.GetPixel(x * src.Width / dstWidth, y * src.Height / dstHeight);
            return result;
        }

        /// <summary>Writes the pixels as a PNG file (for every format: this stand-in has no JPEG encoder).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // The quality is ignored, a recycled bitmap is still written (Android throws) and the
            // result is always true.
            var raw = new byte[Height * (Width * 4 + 1)];
            for (int y = 0, i = 0; y < Height; y++)
            {
                raw[i++] = 0;
                for (int x = 0; x < Width; x++)
                {
                    int c = Pixels[y * Width + x];
                    raw[i++] = (byte)(c >> 16); raw[i++] = (byte)(c >> 8); raw[i++] = (byte)c; raw[i++] = (byte)(c >> 24);
                }
            }
            var zipped = new MemoryStream();
            using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true)) z.Write(raw);
            stream.Write(Png.Signature);
            var header = new byte[13];
            Png.Put(header, 0, Width); Png.Put(header, 4, Height);
            header[8] = 8; header[9] = 6;
            Png.WriteChunk(stream, "IHDR", header);
            Png.WriteChunk(stream, "IDAT", zipped.ToArray());
            Png.WriteChunk(stream, "IEND", Array.Empty<byte>());
            stream.Flush();
            return true;
        }

        internal static Bitmap FromPixels(int width, int height, int[] argb) { var b = new Bitmap(width, height); argb.CopyTo(b.Pixels, 0); return b; }
    }

    public partial class BitmapFactory : Java.Lang.Object
    {
        public partial class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            /// <summary>
            /// InPreferredConfig is never read by DecodeStream, so decoded bitmaps are ARGB
            /// whatever is asked, unlike Android.
            /// </summary>
            public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public string OutMimeType { get; set; }
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!System.IO.File.Exists(pathName)) return null;
            using var stream = System.IO.File.OpenRead(pathName);
            return DecodeStream(stream, opts);
        }
        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null);

        /// <summary>Reads PNG (the pixels) and JPEG (only its size: the pixels stay blank, there is no JPEG decoder here).</summary>
        static Bitmap DecodeStream(Stream stream, Options opts)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            var bytes = data.ToArray();
            int width, height; string mime;
            Func<Bitmap> decode;
            if (bytes.Length > 8 && bytes.AsSpan(0, 8).SequenceEqual(Png.Signature))
            {
                width = Png.Get(bytes, 16); height = Png.Get(bytes, 20); mime = "image/png";
                decode = () => Png.Decode(bytes);
            }
            else if (Jpeg.Size(bytes) is (int w, int h))
            {
                width = w; height = h; mime = "image/jpeg";
                decode = () => Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
            }
            else
            {
                // Any other format, WebP included, ends here with null, whereas Android decodes
                // WebP.
                if (opts != null) { opts.OutWidth = opts.OutHeight = -1; opts.OutMimeType = null; }
                return null;
            }
            int sample = 1;
            while (sample * 2 <= (opts?.InSampleSize ?? 1)) sample *= 2;
            if (opts != null) { opts.OutWidth = (width + sample - 1) / sample; opts.OutHeight = (height + sample - 1) / sample; opts.OutMimeType = mime; }
            if (opts?.InJustDecodeBounds == true) return null;
            var bitmap = decode();
            if (bitmap == null || sample == 1) return bitmap;
            var small = Bitmap.CreateBitmap(opts.OutWidth, opts.OutHeight, Bitmap.Config.Argb8888);
            for (int y = 0; y < small.Height; y++)
                for (int x = 0; x < small.Width; x++)
                    small.SetPixel(x, y, bitmap.GetPixel(x * sample, y * sample));
            return small;
        }
    }

    static class Png
    {
        public static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        public static int Get(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
        public static void Put(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

        public static void WriteChunk(Stream s, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            Put(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++) chunk[4 + i] = (byte)type[i];
            data.CopyTo(chunk, 8);
            Put(chunk, chunk.Length - 4, (int)Crc(chunk.AsSpan(4, data.Length + 4)));
            s.Write(chunk);
        }

        static uint Crc(ReadOnlySpan<byte> data)
        {
            uint c = 0xffffffff;
            foreach (var b in data) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1; }
            return ~c;
        }

        /// <summary>Non-interlaced PNG of any colour type and bit depth; null for what it cannot read.</summary>
        public static Bitmap Decode(byte[] b)
        {
            int width = Get(b, 16), height = Get(b, 20), depth = b[24], type = b[25];
            if (b[28] != 0) return null;
            byte[] palette = null, alphas = null;
            var idat = new MemoryStream();
            for (int i = 8; i + 8 <= b.Length;)
            {
                int len = Get(b, i);
                string name = System.Text.Encoding.ASCII.GetString(b, i + 4, 4);
                if (name == "PLTE") palette = b.AsSpan(i + 8, len).ToArray();
                else if (name == "tRNS") alphas = b.AsSpan(i + 8, len).ToArray();
                else if (name == "IDAT") idat.Write(b, i + 8, len);
                else if (name == "IEND") break;
                i += len + 12;
            }
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            var data = raw.ToArray();
            int channels = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0) return null;
            int bpp = Math.Max(1, channels * depth / 8), stride = (width * channels * depth + 7) / 8;
            var prev = new byte[stride]; var row = new byte[stride];
            var pixels = new int[width * height];
            int max = (1 << depth) - 1;
            for (int y = 0, p = 0; y < height; y++)
            {
                int filter = data[p++];
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? row[x - bpp] : 0, up = prev[x], c = x >= bpp ? prev[x - bpp] : 0;
                    int v = data[p++];
                    row[x] = (byte)(filter switch
                    {
                        1 => v + a,
                        2 => v + up,
                        3 => v + (a + up) / 2,
                        4 => v + Paeth(a, up, c),
                        _ => v
                    });
                }
                for (int x = 0; x < width; x++)
                {
                    int S(int ch) { int s = x * channels + ch; return depth == 16 ? row[s * 2] : depth == 8 ? row[s] : (row[s * depth >> 3] >> (8 - depth - (s * depth & 7))) & max; }
                    int S8(int ch) => depth < 8 ? S(ch) * 255 / max : S(ch);
                    int argb = type switch
                    {
                        0 => Gray(S8(0), 255),
                        4 => Gray(S8(0), S8(1)),
                        2 => (255 << 24) | (S8(0) << 16) | (S8(1) << 8) | S8(2),
                        6 => (S8(3) << 24) | (S8(0) << 16) | (S8(1) << 8) | S8(2),
                        _ => ((alphas != null && S(0) < alphas.Length ? alphas[S(0)] : 255) << 24) | (palette[S(0) * 3] << 16) | (palette[S(0) * 3 + 1] << 8) | palette[S(0) * 3 + 2]
                    };
                    pixels[y * width + x] = argb;
                }
                (prev, row) = (row, prev);
            }
            return Bitmap.FromPixels(width, height, pixels);
        }

        static int Gray(int g, int a) => (a << 24) | (g << 16) | (g << 8) | g;
        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }

    static class Jpeg
    {
        /// <summary>The size in a JPEG's start-of-frame segment.</summary>
        public static (int, int)? Size(byte[] b)
        {
            if (b.Length < 4 || b[0] != 0xff || b[1] != 0xd8) return null;
            for (int i = 2; i + 9 < b.Length && b[i] == 0xff;)
            {
                int marker = b[i + 1], len = (b[i + 2] << 8) | b[i + 3];
                if (marker >= 0xc0 && marker <= 0xcf && marker != 0xc4 && marker != 0xc8 && marker != 0xcc)
                    return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                i += 2 + len;
            }
            return null;
        }
    }

    /// <summary>An affine transform: x' = a*x + b*y + c, y' = d*x + e*y + f.</summary>
    public partial class Matrix : Java.Lang.Object
    {
        float a = 1, b, c, d, e = 1, f;
        internal (float x, float y) Map(float x, float y) => (a * x + b * y + c, d * x + e * y + f);
        public bool PostRotate(float degrees)
        {
            double r = degrees * Math.PI / 180;
            float cos = (float)Math.Round(Math.Cos(r), 6), sin = (float)Math.Round(Math.Sin(r), 6);
            (a, b, c, d, e, f) = (cos * a - sin * d, cos * b - sin * e, cos * c - sin * f, sin * a + cos * d, sin * b + cos * e, sin * c + cos * f);
            return true;
        }
        internal Matrix Invert()
        {
            float det = a * e - b * d;
            return new Matrix { a = e / det, b = -b / det, c = (b * f - e * c) / det, d = -d / det, e = a / det, f = (d * c - a * f) / det };
        }
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2, Dither = 4, UnderlineText = 8, StrikeThruText = 16, FakeBoldText = 32 }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public partial class Typeface : Java.Lang.Object
    {
        Typeface(TypefaceStyle style) { Style = style; }
        public TypefaceStyle Style { get; }
        public bool IsBold => (Style & TypefaceStyle.Bold) != 0;
        public bool IsItalic => (Style & TypefaceStyle.Italic) != 0;
        public static Typeface Default { get; } = new Typeface(TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = new Typeface(TypefaceStyle.Bold);
        /// <summary>
        /// The family argument is ignored and only the style is kept, where Android derives the new
        /// typeface from that family.
        /// </summary>
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(style);
    }

    public partial class Paint : Java.Lang.Object
    {
        public enum Style { Fill, Stroke, FillAndStroke }
        public enum Cap { Butt, Round, Square }
        public enum Join { Miter, Round, Bevel }

        public Paint() { }
        public Paint(PaintFlags flags) { Flags = flags; }
        public PaintFlags Flags { get; set; }
        public bool AntiAlias { get => Flags.HasFlag(PaintFlags.AntiAlias); set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias; }
        public bool Dither { get => Flags.HasFlag(PaintFlags.Dither); set => Flags = value ? Flags | PaintFlags.Dither : Flags & ~PaintFlags.Dither; }
        public Color Color { get; set; } = Color.Black;
        public Join StrokeJoin { get; set; }
        public Cap StrokeCap { get; set; }
        public float StrokeWidth { get; set; }
        Style style;
        public void SetStyle(Style style) => this.style = style;
        public Style GetStyle() => style;
    }

    /// <summary>Figures as polylines (curves are flattened into short segments).</summary>
    public partial class Path : Java.Lang.Object
    {
        internal readonly List<List<(float x, float y)>> Figures = new();
        (float x, float y) last;
        public bool IsEmpty => Figures.All(f => f.Count < 2);
        public void Reset() { Figures.Clear(); last = default; }
        public void MoveTo(float x, float y) { Figures.Add(new() { (x, y) }); last = (x, y); }
        public void LineTo(float x, float y)
        {
            if (Figures.Count == 0) Figures.Add(new() { last });
            Figures[^1].Add(last = (x, y));
        }
        public void QuadTo(float x1, float y1, float x2, float y2)
        {
            var (x0, y0) = last;
            for (int i = 1; i <= 8; i++)
            {
                float t = i / 8f, u = 1 - t;
                LineTo(u * u * x0 + 2 * u * t * x1 + t * t * x2, u * u * y0 + 2 * u * t * y1 + t * t * y2);
            }
        }
    }

    public partial class Canvas
    {
        readonly Bitmap bitmap;
        public Canvas(Bitmap bitmap) { this.bitmap = bitmap; }

        public void DrawColor(Color color) => Fill(color, (x, y) => true, 0, 0, bitmap?.Width ?? 0, bitmap?.Height ?? 0);

        /// <summary>
        /// The paint is ignored, so its alpha has no effect as it would on Android, and left and
        /// top are truncated to whole pixels.
        /// </summary>
        public void DrawBitmap(Bitmap source, float left, float top, Paint paint)
        {
            if (bitmap == null) return;
            for (int y = 0; y < source.Height; y++)
                for (int x = 0; x < source.Width; x++)
                    Blend(x + (int)left, y + (int)top, source.GetPixel(x, y));
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => Stroke(new[] { (startX, startY), (stopX, stopY) }, paint);

        /// <summary>Strokes each figure with round ends and joins (fill styles draw the outline as well).</summary>
        public void DrawPath(Path path, Paint paint)
        {
            foreach (var figure in path.Figures) Stroke(figure, paint);
        }

        /// <summary>
        /// AntiAlias, StrokeCap and StrokeJoin are never read. Each segment is a capsule of radius
        /// r and a pixel either takes the colour or not, unlike Android's antialiased, capped and
        /// joined strokes.
        /// </summary>
        void Stroke(IList<(float x, float y)> points, Paint paint)
        {
            float r = Math.Max(0.5f, paint.StrokeWidth / 2);
            for (int i = 0; i < Math.Max(1, points.Count - 1); i++)
            {
                var (x0, y0) = points[i];
                var (x1, y1) = points[Math.Min(i + 1, points.Count - 1)];
                float dx = x1 - x0, dy = y1 - y0, len2 = dx * dx + dy * dy;
                Fill(paint.Color, (px, py) =>
                {
                    float t = len2 == 0 ? 0 : Math.Clamp(((px - x0) * dx + (py - y0) * dy) / len2, 0, 1);
                    float ex = px - (x0 + t * dx), ey = py - (y0 + t * dy);
                    return ex * ex + ey * ey <= r * r;
                }, (int)Math.Floor(Math.Min(x0, x1) - r), (int)Math.Floor(Math.Min(y0, y1) - r), (int)Math.Ceiling(Math.Max(x0, x1) + r) + 1, (int)Math.Ceiling(Math.Max(y0, y1) + r) + 1);
            }
        }

        void Fill(Color color, Func<float, float, bool> inside, int x0, int y0, int x1, int y1)
        {
            if (bitmap == null) return;
            for (int y = Math.Max(0, y0); y < Math.Min(bitmap.Height, y1); y++)
                for (int x = Math.Max(0, x0); x < Math.Min(bitmap.Width, x1); x++)
                    if (inside(x + 0.5f, y + 0.5f)) Blend(x, y, color.ToArgb());
        }

        void Blend(int x, int y, int src)
        {
            if (x < 0 || y < 0 || x >= bitmap.Width || y >= bitmap.Height) return;
            int sa = (src >> 24) & 255;
            if (sa == 255) { bitmap.SetPixel(x, y, src); return; }
            if (sa == 0) return;
            int dst = bitmap.GetPixel(x, y), da = (dst >> 24) & 255;
            int oa = sa + da * (255 - sa) / 255;
            int Mix(int shift) => (((src >> shift) & 255) * sa + ((dst >> shift) & 255) * da * (255 - sa) / 255) / oa;
            bitmap.SetPixel(x, y, (oa << 24) | (Mix(16) << 16) | (Mix(8) << 8) | Mix(0));
        }
    }
}

namespace Android.Graphics.Drawables
{
    public partial class StateListDrawable : Drawable
    {
        /// <summary>State sets (attribute ids) with their drawables, in the order added: the first match wins.</summary>
        public List<(int[] states, Drawable drawable)> States { get; } = new();
        public void AddState(int[] stateSet, Drawable drawable) => States.Add((stateSet, drawable));
    }

    public partial class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public float CornerRadius { get; private set; }
        public void SetColor(int argb) => Color = argb;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
    }

    public partial class BitmapDrawable : Drawable
    {
        /// <summary>
        /// The resources are ignored, so IntrinsicWidth and IntrinsicHeight are the bitmap's pixel
        /// size, where Android scales them from the bitmap's density to the display density.
        /// </summary>
        public BitmapDrawable(Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public override int IntrinsicWidth => Bitmap?.Width ?? 0;
        public override int IntrinsicHeight => Bitmap?.Height ?? 0;
    }
}
