// Stand-in for Mono.Android's Android.Webkit.MimeTypeMap: a table of common file types.
using System.Collections.Generic;
using System.Linq;

namespace Android.Webkit
{
    public partial class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only these thirty extensions are known, far fewer than Android's own table, so other
        /// extensions and types give null here where a device may give a value.
        /// </summary>
        static readonly Dictionary<string, string> types = new()
        {
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
            ["webp"] = "image/webp", ["heic"] = "image/heic", ["mp3"] = "audio/mpeg", ["m4a"] = "audio/mp4", ["aac"] = "audio/aac",
            ["wav"] = "audio/x-wav", ["ogg"] = "audio/ogg", ["amr"] = "audio/amr", ["3gp"] = "video/3gpp", ["mp4"] = "video/mp4",
            ["pdf"] = "application/pdf", ["txt"] = "text/plain", ["csv"] = "text/csv", ["htm"] = "text/html", ["html"] = "text/html",
            ["xml"] = "text/xml", ["json"] = "application/json", ["zip"] = "application/zip", ["apk"] = "application/vnd.android.package-archive",
            ["doc"] = "application/msword", ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["ppt"] = "application/vnd.ms-powerpoint", ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
        };

        MimeTypeMap() { }
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
        public string GetMimeTypeFromExtension(string extension) => extension == null ? null : types.GetValueOrDefault(extension.ToLowerInvariant());
        public string GetExtensionFromMimeType(string mimeType) => types.FirstOrDefault(t => t.Value == mimeType).Key;
    }
}
