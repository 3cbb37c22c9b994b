// Stand-in for Mono.Android's Java.IO.File: a path on this machine's file system.
using System.IO;
using System.Linq;

namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }
        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        /// <summary>
        /// Only made absolute here; Java's canonical path also resolves symbolic links.
        /// </summary>
        public string CanonicalPath => AbsolutePath;
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public File ParentFile => Parent == null ? null : new File(Parent);
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);
        public bool Exists() => IsFile || IsDirectory;
        public long Length() => IsFile ? new FileInfo(Path).Length : 0;
        public long LastModified() => IsFile ? new System.DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(Path)).ToUnixTimeMilliseconds() : 0;
        public bool Mkdirs() { if (IsDirectory) return false; Directory.CreateDirectory(Path); return true; }
        /// <summary>
        /// Makes missing parents here, unlike Java, whose mkdir fails when the parent does not
        /// exist.
        /// </summary>
        public bool Mkdir() => Mkdirs();
        public bool CreateNewFile() { if (Exists()) return false; System.IO.File.Create(Path).Dispose(); return true; }
        public bool Delete()
        {
            if (IsFile) { System.IO.File.Delete(Path); return true; }
            if (IsDirectory && !Directory.EnumerateFileSystemEntries(Path).Any()) { Directory.Delete(Path); return true; }
            return false;
        }
        public bool RenameTo(File dest) { if (!IsFile) return false; System.IO.File.Move(Path, dest.Path, true); return true; }
        public File[] ListFiles() => IsDirectory ? Directory.EnumerateFileSystemEntries(Path).Select(p => new File(p)).ToArray() : null;
        public string[] List() => IsDirectory ? Directory.EnumerateFileSystemEntries(Path).Select(System.IO.Path.GetFileName).ToArray() : null;
        /// <summary>
        /// Ignores permissions and is true for anything that exists; Java checks that the file may
        /// be read.
        /// </summary>
        public bool CanRead() => Exists();
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            var dir = directory?.Path ?? System.IO.Path.GetTempPath();
            Directory.CreateDirectory(dir);
            var path = System.IO.Path.Combine(dir, prefix + System.Guid.NewGuid().ToString("N") + (suffix ?? ".tmp"));
            System.IO.File.Create(path).Dispose();
            return new File(path);
        }
        public override string ToString() => Path;
        public override bool Equals(object obj) => obj is File f && f.AbsolutePath == AbsolutePath;
        public override int GetHashCode() => AbsolutePath.GetHashCode();
    }
}
