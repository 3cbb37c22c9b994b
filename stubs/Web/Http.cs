// Stand-in for the web hosts' HTTP/1.1 framing: reads one request from a connection and writes one answer.
using System.Text;

namespace Web;

/// <summary>One request as the client sent it: request line, headers and the whole body.</summary>
sealed class HttpRequest
{
    public string Method;
    public string Target;
    public Dictionary<string, string> Headers = new(StringComparer.OrdinalIgnoreCase);
    public byte[] Body = Array.Empty<byte>();

    public string Header(string name) => Headers.TryGetValue(name, out string value) ? value : null;

    public bool WantsClose => string.Equals(Header("Connection"), "close", StringComparison.OrdinalIgnoreCase);

    /// <summary>Null when the client closed the connection before a new request.</summary>
    public static HttpRequest Read(Stream stream)
    {
        string line = ReadLine(stream);
        while (line == "")
            line = ReadLine(stream);
        if (line == null)
            return null;
        string[] parts = line.Split(' ');
        if (parts.Length != 3 || !parts[2].StartsWith("HTTP/1."))
            throw new IOException("Bad request line: " + line);
        var request = new HttpRequest { Method = parts[0], Target = parts[1] };
        while ((line = ReadLine(stream)) != "")
        {
            if (line == null)
                throw new IOException("Connection closed in the headers.");
            int colon = line.IndexOf(':');
            if (colon > 0)
                request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
        }
        // The body is read only after the client has been told to go on, when it asked.
        if (string.Equals(request.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
        {
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            stream.Flush();
        }
        if (string.Equals(request.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
            request.Body = ReadChunked(stream);
        else if (long.TryParse(request.Header("Content-Length"), out long length) && length > 0)
            request.Body = ReadBytes(stream, checked((int)length));
        return request;
    }

    private static byte[] ReadChunked(Stream stream)
    {
        var body = new MemoryStream();
        while (true)
        {
            string size = ReadLine(stream) ?? throw new IOException("Connection closed in a chunk.");
            int semicolon = size.IndexOf(';');
            int length = Convert.ToInt32((semicolon < 0 ? size : size.Substring(0, semicolon)).Trim(), 16);
            if (length == 0)
                break;
            body.Write(ReadBytes(stream, length));
            ReadLine(stream);
        }
        while (!string.IsNullOrEmpty(ReadLine(stream))) { }
        return body.ToArray();
    }

    private static byte[] ReadBytes(Stream stream, int length)
    {
        var bytes = new byte[length];
        stream.ReadExactly(bytes);
        return bytes;
    }

    /// <summary>A line without its CRLF, read a byte at a time so nothing past the headers is taken
    /// from the stream (after CONNECT the same stream carries TLS). Null at the end of the stream.</summary>
    private static string ReadLine(Stream stream)
    {
        var line = new List<byte>();
        while (true)
        {
            int b = stream.ReadByte();
            if (b < 0)
                return line.Count == 0 ? null : Encoding.Latin1.GetString(line.ToArray());
            if (b == '\n')
                break;
            line.Add((byte)b);
            if (line.Count > 65536)
                throw new IOException("Header line too long.");
        }
        if (line.Count > 0 && line[^1] == '\r')
            line.RemoveAt(line.Count - 1);
        return Encoding.Latin1.GetString(line.ToArray());
    }
}

/// <summary>One answer: status, content type, body and any further headers.</summary>
sealed class HttpAnswer
{
    public int Status;
    public string ContentType;
    public byte[] Body;
    public List<KeyValuePair<string, string>> Headers = new();

    public HttpAnswer(int status, string contentType = null, byte[] body = null)
    {
        Status = status;
        ContentType = contentType;
        Body = body ?? Array.Empty<byte>();
    }

    public static HttpAnswer Text(int status, string contentType, string text) =>
        new HttpAnswer(status, contentType, Encoding.UTF8.GetBytes(text));

    public static HttpAnswer Plain(int status) => Text(status, "text/plain; charset=utf-8", Reason(status));

    public void Write(Stream stream, bool close)
    {
        var head = new StringBuilder();
        head.Append($"HTTP/1.1 {Status} {Reason(Status)}\r\n");
        if (ContentType != null && Status != 204)
            head.Append($"Content-Type: {ContentType}\r\n");
        if (Status != 204)
            head.Append($"Content-Length: {Body.Length}\r\n");
        foreach (var header in Headers)
            head.Append($"{header.Key}: {header.Value}\r\n");
        if (close)
            head.Append("Connection: close\r\n");
        head.Append("\r\n");
        stream.Write(Encoding.ASCII.GetBytes(head.ToString()));
        if (Status != 204)
            stream.Write(Body);
        stream.Flush();
    }

    public static string Reason(int status) => status switch
    {
        200 => "OK",
        201 => "Created",
        204 => "No Content",
        400 => "Bad Request",
        401 => "Unauthorized",
        404 => "Not Found",
        405 => "Method Not Allowed",
        500 => "Internal Server Error",
        502 => "Bad Gateway",
        _ => "Status " + status,
    };
}
