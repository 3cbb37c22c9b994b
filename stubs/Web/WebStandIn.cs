// Stand-in for the web hosts the app reaches: one HTTP port that is the app's proxy (APK; vendor service and SMS gateway over CONNECT) and the file store, and an SMTP port.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Web;

/// <summary>What the stand-in answers with and whom it lets in.</summary>
public sealed class WebOptions
{
    /// <summary>The version GetApkVersion answers.</summary>
    public int ApkVersion { get; set; }
    /// <summary>The file served as the APK download; null: 404.</summary>
    public string ApkFile { get; set; }
    /// <summary>The web user of the database's DbaSettings row, for the web service and the file store;
    /// null: anyone is let in.</summary>
    public string WebUser { get; set; }
    public string WebPassword { get; set; }
    /// <summary>0: the HTTP port + 1, or a free port when that is 0.</summary>
    public int SmtpPort { get; set; }
    /// <summary>The SMTP user of the ScrSettings row; null: mail is taken without sign-in.</summary>
    public string SmtpUser { get; set; }
    public string SmtpPassword { get; set; }
    /// <summary>The gateway login and API key that the app signs with (SmsMessage's constants).</summary>
    public string SmsLogin { get; set; } = "YOUR_LOGIN";
    public string SmsApiKey { get; set; } = "YOUR_API_KEY";
}

public sealed class WebStandIn : IDisposable
{
    private readonly TcpListener listener;
    private readonly X509Certificate2 gatewayCertificate;
    private readonly X509Certificate2 vendorCertificate;
    private readonly VendorService vendor;
    private readonly FileStore files;
    private readonly SmsGateway sms;
    private readonly SmtpHost smtp;
    private readonly ConcurrentDictionary<TcpClient, bool> clients = new();
    private volatile bool stopped;

    public string Folder { get; }
    /// <summary>What it answers with, read live: a change (ApkVersion, ApkFile...) holds from the next request.</summary>
    public WebOptions Options { get; }
    /// <summary>The HTTP port: proxy and file store.</summary>
    public int Port { get; }
    public int SmtpPort { get; }
    /// <summary>What the app process's http_proxy and https_proxy are set to.</summary>
    public string ProxyUrl => $"http://127.0.0.1:{Port}";
    /// <summary>The address for the FilesUrl setting.</summary>
    public string FilesUrl => $"http://localhost:{Port}{FileStore.UrlPath}";
    /// <summary>FOLDER/gateway.pem (sms.baltneta.lt), FOLDER/vendor.pem (ws.vendor.example) and FOLDER/smtp.pem
    /// (localhost, 127.0.0.1): what the app's SSL_CERT_FILE bundle must hold.</summary>
    public IReadOnlyList<string> PemPaths { get; }
    public string SmsFolder => Path.Combine(Folder, "sms");
    public string MailFolder => Path.Combine(Folder, "mail");
    public string FilesFolder => Path.Combine(Folder, "files");

    private WebStandIn(string folder, int port, WebOptions options)
    {
        Folder = Path.GetFullPath(folder);
        Directory.CreateDirectory(Folder);
        Options = options;
        gatewayCertificate = Certificates.Load(Folder, "gateway", SmsGateway.Host);
        vendorCertificate = Certificates.Load(Folder, "vendor", VendorService.ServiceHost);
        X509Certificate2 smtpCertificate = Certificates.Load(Folder, "smtp", "localhost", IPAddress.Loopback);
        PemPaths = new[] { Path.Combine(Folder, "gateway.pem"), Path.Combine(Folder, "vendor.pem"), Path.Combine(Folder, "smtp.pem") };
        vendor = new VendorService(options);
        files = new FileStore(Folder, options);
        sms = new SmsGateway(Folder, options);

        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        SmtpPort = options.SmtpPort != 0 ? options.SmtpPort : port != 0 ? port + 1 : FreePort();
        try
        {
            smtp = new SmtpHost(Folder, SmtpPort, smtpCertificate, options);
        }
        catch
        {
            listener.Stop();
            throw;
        }
        Task.Run(Accept);
    }

    /// <summary>Starts serving on 127.0.0.1:port (0: a free port) with its files in folder.</summary>
    public static WebStandIn Start(string folder, int port, WebOptions options) =>
        new WebStandIn(folder, port, options ?? new WebOptions());

    public void Dispose()
    {
        stopped = true;
        listener.Stop();
        foreach (TcpClient client in clients.Keys)
            client.Dispose();
        smtp.Dispose();
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task Accept()
    {
        while (!stopped)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception) when (stopped)
            {
                return;
            }
            catch (SocketException)
            {
                continue;
            }
            clients[client] = true;
            _ = Task.Run(() =>
            {
                try
                {
                    using (client)
                        Serve(client.GetStream(), null);
                }
                catch (Exception x) when (x is IOException || x is SocketException || x is ObjectDisposedException || x is System.Security.Authentication.AuthenticationException)
                {
                }
                finally
                {
                    clients.TryRemove(client, out _);
                }
            });
        }
    }

    /// <summary>Answers the requests of one connection in turn. tunnelHost is the host that a CONNECT
    /// opened this (TLS) stream for; null on the plain connection.</summary>
    private void Serve(Stream stream, string tunnelHost)
    {
        while (true)
        {
            HttpRequest request = HttpRequest.Read(stream);
            if (request == null)
                return;
            if (request.Method == "CONNECT")
            {
                string host = request.Target.EndsWith(":443") ? request.Target[..^4].ToLowerInvariant() : null;
                if (tunnelHost == null && (host == SmsGateway.Host || host == VendorService.ServiceHost))
                {
                    stream.Write("HTTP/1.1 200 Connection established\r\n\r\n"u8);
                    stream.Flush();
                    using var tls = new SslStream(stream, true);
                    tls.AuthenticateAsServer(new SslServerAuthenticationOptions
                    {
                        ServerCertificate = host == SmsGateway.Host ? gatewayCertificate : vendorCertificate,
                        ApplicationProtocols = new List<SslApplicationProtocol> { SslApplicationProtocol.Http11 },
                    });
                    Serve(tls, host);
                    return;
                }
                HttpAnswer.Plain(502).Write(stream, true);
                return;
            }
            HttpAnswer answer;
            try
            {
                answer = Route(request, tunnelHost);
            }
            catch (Exception x) when (x is not IOException)
            {
                answer = HttpAnswer.Text(500, "text/plain; charset=utf-8", x.Message);
            }
            answer.Write(stream, request.WantsClose);
            if (request.WantsClose)
                return;
        }
    }

    /// <summary>By host: through the tunnel, the gateway or the vendor's web service; an absolute http://
    /// address (a proxied request), the vendor's download or this machine; a plain path, this machine's file store.</summary>
    private HttpAnswer Route(HttpRequest request, string tunnelHost)
    {
        if (tunnelHost == VendorService.ServiceHost)
            return vendor.Soap(request, request.Target.Split('?')[0]);
        if (tunnelHost != null)
            return sms.Handle(request, request.Target);
        if (!request.Target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            return request.Target.StartsWith("/") ? files.Handle(request, request.Target) : HttpAnswer.Plain(400);

        if (!Uri.TryCreate(request.Target, UriKind.Absolute, out Uri uri))
            return HttpAnswer.Plain(400);
        string host = uri.Host.ToLowerInvariant();
        if (host == VendorService.DownloadHost)
            return vendor.Download(request, uri.AbsolutePath);
        if ((host == "localhost" || host == "127.0.0.1") && uri.Port == Port)
        {
            int path = request.Target.IndexOf('/', "http://".Length);
            return files.Handle(request, path < 0 ? "/" : request.Target.Substring(path));
        }
        return HttpAnswer.Plain(502);
    }
}
