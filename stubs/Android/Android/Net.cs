// Stand-in for Mono.Android's Android.Net.Uri: parsed with System.Uri rules, kept as written.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    public partial class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        /// <summary>
        /// A null string gives null here, while Android's Uri.Parse throws for null.
        /// </summary>
        public static Uri Parse(string text) => text == null ? null : new Uri(text);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        /// <summary>
        /// The segment is percent-encoded before it is appended, while Android's WithAppendedPath
        /// appends it as already-encoded text, so a segment such as a%20b comes out as a%2520b
        /// here.
        /// </summary>
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) => new Uri(baseUri.text.TrimEnd('/') + "/" + Encode(pathSegment));
        public static string Encode(string s) => s == null ? null : System.Uri.EscapeDataString(s);
        public static string Decode(string s) => s == null ? null : System.Uri.UnescapeDataString(s);

        int SchemeEnd => text.IndexOf(':') is var i && i > 0 && text.Take(i).All(c => char.IsLetterOrDigit(c) || c == '+' || c == '-' || c == '.') ? i : -1;
        public string Scheme => SchemeEnd < 0 ? null : text.Substring(0, SchemeEnd);
        public string SchemeSpecificPart => Decode(EncodedSchemeSpecificPart);
        public string EncodedSchemeSpecificPart { get { var s = SchemeEnd < 0 ? text : text.Substring(SchemeEnd + 1); var h = s.IndexOf('#'); return h < 0 ? s : s.Substring(0, h); } }
        bool Hierarchical => EncodedSchemeSpecificPart.StartsWith("/");
        public string Authority => EncodedSchemeSpecificPart.StartsWith("//") ? new string(EncodedSchemeSpecificPart.Substring(2).TakeWhile(c => c != '/' && c != '?' && c != '#').ToArray()) : null;
        public string Host { get { var a = Authority; if (a == null) return null; a = a.Substring(a.IndexOf('@') + 1); var c = a.LastIndexOf(':'); return c < 0 ? a : a.Substring(0, c); } }
        public int Port { get { var a = Authority; var c = a?.LastIndexOf(':') ?? -1; return c < 0 ? -1 : int.TryParse(a.Substring(c + 1), out var p) ? p : -1; } }
        public string EncodedPath
        {
            get
            {
                if (!Hierarchical) return null;
                var s = EncodedSchemeSpecificPart;
                if (s.StartsWith("//")) s = s.Substring(2 + Authority.Length);
                var q = s.IndexOf('?');
                return q < 0 ? s : s.Substring(0, q);
            }
        }
        public string Path => Decode(EncodedPath);
        public string LastPathSegment => PathSegments.LastOrDefault();
        public IList<string> PathSegments => (EncodedPath ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Decode).ToList();
        public string Query { get { var s = EncodedSchemeSpecificPart; var q = s.IndexOf('?'); return q < 0 ? null : Decode(s.Substring(q + 1)); } }
        public string GetQueryParameter(string key) =>
            (Query ?? "").Split('&').Select(p => p.Split('=', 2)).Where(p => p[0] == key).Select(p => p.Length > 1 ? p[1] : "").FirstOrDefault();
        public bool IsAbsolute => Scheme != null;
        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}
