// Stand-in for the SMTP server (Settings.SmtpSend): the SmtpServer package with STARTTLS and sign-in, keeping each message as mail/N.eml.
using System.Buffers;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace Web;

sealed class SmtpHost : IDisposable
{
    private readonly SmtpServer.SmtpServer server;
    private readonly CancellationTokenSource stop = new();

    /// <summary>Listens on 127.0.0.1:port. STARTTLS is offered with the certificate; when a user is
    /// given, mail is taken only after signing in as that user.</summary>
    public SmtpHost(string folder, int port, X509Certificate2 certificate, WebOptions options)
    {
        var serverOptions = new SmtpServerOptionsBuilder()
            .ServerName("localhost")
            .Endpoint(endpoint => endpoint
                .Endpoint(new IPEndPoint(IPAddress.Loopback, port))
                .Certificate(certificate)
                .AllowUnsecureAuthentication(true)
                .AuthenticationRequired(options.SmtpUser != null))
            .Build();
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(new MailFolder(Path.Combine(folder, "mail")));
        services.Add(new DelegatingUserAuthenticator((user, password) =>
            options.SmtpUser != null && user == options.SmtpUser && password == (options.SmtpPassword ?? "")));
        server = new SmtpServer.SmtpServer(serverOptions, services);
        Task running = server.StartAsync(stop.Token);

        // StartAsync goes on listening in the background; wait until the port is open.
        var until = DateTime.UtcNow.AddSeconds(10);
        while (!IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners()
            .Any(e => e.Port == port && IPAddress.IsLoopback(e.Address)))
        {
            if (running.IsFaulted)
                throw running.Exception.InnerException;
            if (DateTime.UtcNow > until)
                throw new IOException($"The SMTP server did not start on port {port}.");
            Thread.Sleep(20);
        }
    }

    public void Dispose()
    {
        stop.Cancel();
        server.Shutdown();
        server.ShutdownTask.Wait(TimeSpan.FromSeconds(5));
    }

    private sealed class MailFolder : MessageStore
    {
        private readonly string folder;
        private readonly object gate = new();

        public MailFolder(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Mail is not passed on to its recipients, as an SMTP server would do. The raw message is
        /// kept as the next free N.eml, counting on from the number of .eml files already there,
        /// and every message is answered Ok.
        /// </summary>
        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            lock (gate)
            {
                int number = Directory.GetFiles(folder, "*.eml").Length + 1;
                while (File.Exists(Path.Combine(folder, number + ".eml")))
                    number++;
                File.WriteAllBytes(Path.Combine(folder, number + ".eml"), buffer.ToArray());
            }
            return Task.FromResult(SmtpResponse.Ok);
        }
    }
}
