// Stand-in for the attachment file store (Dba.Settings' FilesUrl): a web folder that takes PUT, GET and DELETE with basic sign-in.
using System.Text;

namespace Web;

sealed class FileStore
{
    public const string UrlPath = "/files/";

    private readonly string root;
    private readonly WebOptions options;
    private readonly object gate = new();

    public FileStore(string folder, WebOptions options)
    {
        root = Path.Combine(folder, "files");
        Directory.CreateDirectory(root);
        this.options = options;
    }

    /// <summary>A file lives at /files/PATH and is kept as FOLDER/files/PATH. Names are matched without
    /// regard to case, as the app lower-cases them in the addresses it shows.</summary>
    public HttpAnswer Handle(HttpRequest request, string path)
    {
        int query = path.IndexOf('?');
        if (query >= 0)
            path = path.Substring(0, query);
        if (!path.StartsWith(UrlPath))
            return HttpAnswer.Plain(404);
        if (!SignedIn(request))
        {
            var answer = HttpAnswer.Plain(401);
            answer.Headers.Add(new("WWW-Authenticate", "Basic realm=\"files\""));
            return answer;
        }
        string[] segments = path.Substring(UrlPath.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
        if (segments.Any(s => s == "" || s == "." || s == ".." || s.Contains('\\') || s.Contains('/') || s.Contains('\0')))
            return HttpAnswer.Plain(400);

        lock (gate)
        {
            string file = Find(segments);
            switch (request.Method)
            {
                case "GET":
                    return file != null && File.Exists(file)
                        ? new HttpAnswer(200, "application/octet-stream", File.ReadAllBytes(file))
                        : HttpAnswer.Plain(404);
                case "PUT":
                    bool replaced = file != null;
                    if (file == null)
                        file = Create(segments);
                    if (Directory.Exists(file))
                        return HttpAnswer.Plain(405);
                    File.WriteAllBytes(file, request.Body);
                    return new HttpAnswer(replaced ? 204 : 201);
                case "DELETE":
                    if (file == null || !File.Exists(file))
                        return HttpAnswer.Plain(404);
                    File.Delete(file);
                    return new HttpAnswer(204);
                default:
                    var answer = HttpAnswer.Plain(405);
                    answer.Headers.Add(new("Allow", "GET, PUT, DELETE"));
                    return answer;
            }
        }
    }

    /// <summary>Basic sign-in as the web user, when the stand-in was given one.</summary>
    private bool SignedIn(HttpRequest request)
    {
        if (options.WebUser == null)
            return true;
        string authorization = request.Header("Authorization");
        if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            return false;
        string pair;
        try
        {
            pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
        }
        catch (FormatException)
        {
            return false;
        }
        int colon = pair.IndexOf(':');
        return colon >= 0 && pair.Substring(0, colon) == options.WebUser && pair.Substring(colon + 1) == (options.WebPassword ?? "");
    }

    /// <summary>The stored path of the segments, each matched exactly or else without regard to case; null
    /// when one is missing.</summary>
    private string Find(string[] segments)
    {
        string path = root;
        foreach (string segment in segments)
        {
            string next = Match(path, segment);
            if (next == null)
                return null;
            path = next;
        }
        return path;
    }

    /// <summary>A new file's path: its folders reuse what is there, the rest are made as named.</summary>
    private string Create(string[] segments)
    {
        string path = root;
        for (int i = 0; i < segments.Length; i++)
        {
            path = Match(path, segments[i]) ?? Path.Combine(path, segments[i]);
            if (i < segments.Length - 1)
                Directory.CreateDirectory(path);
        }
        return path;
    }

    private static string Match(string folder, string name)
    {
        if (!Directory.Exists(folder))
            return null;
        string exact = Path.Combine(folder, name);
        if (File.Exists(exact) || Directory.Exists(exact))
            return exact;
        return Directory.EnumerateFileSystemEntries(folder)
            .FirstOrDefault(e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase));
    }
}
