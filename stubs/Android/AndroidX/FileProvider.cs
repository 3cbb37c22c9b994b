// Stand-in for AndroidX.Core.Content.FileProvider: maps a file to content://AUTHORITY/NAME/PATH and
// back, by the <paths> xml that the app's provider names in its FILE_PROVIDER_PATHS meta-data; as a
// content provider it answers a file's name, size and type, and deletes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Database;

namespace AndroidX.Core.Content
{
    public partial class FileProvider : ContentProvider
    {
        const string MetaDataFileProviderPaths = "android.support.FILE_PROVIDER_PATHS";

        public FileProvider() { }

        public override bool OnCreate() => true;

        public override ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var file = GetFileForUri(uri);
            var columns = (projection ?? new[] { "_display_name", "_size" }).Where(c => c is "_display_name" or "_size").ToArray();
            var cursor = new MatrixCursor(columns);
            cursor.AddRow(columns.Select(c => c == "_size" ? (object)file.Length() : file.Name).ToArray());
            return cursor;
        }

        public override string GetType(Android.Net.Uri uri)
        {
            var name = GetFileForUri(uri).Name;
            var dot = name.LastIndexOf('.');
            return (dot < 0 ? null : Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(name.Substring(dot + 1))) ?? "application/octet-stream";
        }

        public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values) => throw new NotSupportedException("No external inserts");
        public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs) => throw new NotSupportedException("No external updates");
        public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs) => GetFileForUri(uri).Delete() ? 1 : 0;

        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // The file's absolute path is used as given, while AndroidX matches roots against the
            // canonical path, so links are not resolved here before the longest root is chosen.
            var path = file.AbsolutePath;
            var root = Roots(context, authority)
                .Where(r => path == r.path || path.StartsWith(r.path.TrimEnd('/') + "/"))
                .OrderByDescending(r => r.path.Length).FirstOrDefault();
            if (root.name == null) throw new ArgumentException("Failed to find configured root that contains " + path);
            var relative = path.Substring(root.path.Length).TrimStart('/');
            var encoded = string.Join("/", relative.Split('/').Select(Android.Net.Uri.Encode));
            return Android.Net.Uri.Parse("content://" + authority + "/" + Android.Net.Uri.Encode(root.name) + "/" + encoded);
        }

        /// <summary>The file behind a content URI that GetUriForFile made (what the provider opens for a reader).</summary>
        public static Java.IO.File GetFileForUri(Android.Net.Uri uri)
        {
            var segments = uri.PathSegments;
            if (uri.Scheme != "content" || segments.Count == 0) throw new ArgumentException("Not a file provider URI: " + uri);
            var root = Roots(Application.Context, uri.Host).FirstOrDefault(r => r.name == segments[0]);
            if (root.name == null) throw new ArgumentException("Unable to find configured root for " + uri);
            var path = Path.GetFullPath(Path.Combine(new[] { root.path }.Concat(segments.Skip(1)).ToArray()));
            if (path != root.path && !path.StartsWith(root.path.TrimEnd('/') + "/"))
                throw new Java.Lang.Exception("Resolved path jumped beyond configured root");
            return new Java.IO.File(path);
        }

        /// <summary>The (name, folder) pairs of the provider that serves the authority.</summary>
        static List<(string name, string path)> Roots(Context context, string authority)
        {
            var provider = Android.Host.App?.GetTypes().FirstOrDefault(t => typeof(FileProvider).IsAssignableFrom(t)
                && t.GetCustomAttribute<ContentProviderAttribute>()?.Authorities.Contains(authority) == true);
            var xml = provider?.GetCustomAttributes<MetaDataAttribute>().FirstOrDefault(m => m.Name == MetaDataFileProviderPaths)?.Resource;
            if (xml == null) throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var name = xml.Substring(xml.IndexOf('/') + 1);
            var resource = Android.Host.App.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith("res/xml/" + name + "."))
                ?? throw new ArgumentException("Missing res/xml/" + name + ".xml");
            using var stream = Android.Host.App.GetManifestResourceStream(resource);
            var roots = new List<(string, string)>();
            foreach (var e in XDocument.Load(stream).Root.Elements())
            {
                var folder = e.Name.LocalName switch
                {
                    "root-path" => "/",
                    "files-path" => context.FilesDir.AbsolutePath,
                    "cache-path" => context.CacheDir.AbsolutePath,
                    "external-path" => Path.Combine(Android.Host.DataDir, "sdcard"), // the shared storage, as Android.OS.Environment.ExternalStorageDirectory
                    "external-files-path" => context.GetExternalFilesDir(null).AbsolutePath,
                    "external-cache-path" => context.ExternalCacheDir.AbsolutePath,
                    _ => null
                };
                // Tags not matched above are skipped, including external-media-path, which
                // AndroidX's FileProvider maps to the app's external media folder.
                if (folder == null) continue;
                var sub = (string)e.Attribute("path") ?? "";
                roots.Add(((string)e.Attribute("name"), Path.GetFullPath(Path.Combine(folder, sub))));
            }
            return roots;
        }
    }
}
