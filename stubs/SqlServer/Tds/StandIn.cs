// Stand-in for SQL Server: listens on the loopback address and serves each connection with its own Session.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace SqlServer;

public sealed class StandIn : IDisposable
{
    readonly Database database;
    readonly List<TcpListener> listeners = [];
    readonly List<Thread> threads = [];
    readonly HashSet<Connection> connections = [];
    readonly object loginGate = new();
    volatile bool stopped;

    StandIn(string folder, int port, bool seed)
    {
        Directory.CreateDirectory(folder);
        PemPath = Path.Combine(folder, Certificates.PemName);
        Certificate = Certificates.Ensure(folder);
        database = new Database(folder, seed);
        try
        {
            var v4 = new TcpListener(IPAddress.Loopback, port);
            v4.Start();
            listeners.Add(v4);
            Port = ((IPEndPoint)v4.LocalEndpoint).Port;
            if (Socket.OSSupportsIPv6)
            {
                var v6 = new TcpListener(IPAddress.IPv6Loopback, Port);
                try
                {
                    v6.Start();
                    listeners.Add(v6);
                }
                catch (SocketException)
                {
                    // No ::1 here, or its port is taken: 127.0.0.1 is enough.
                }
            }
        }
        catch
        {
            Dispose();
            throw;
        }
        foreach (var listener in listeners)
            Background(() => Accept(listener));
    }

    /// <summary>Makes or reuses the certificate in folder, opens the databases kept there (made on first start, with the
    /// seed rows unless seed is false) and listens on port (0: any free one).</summary>
    public static StandIn Start(string folder, int port, bool seed = true) => new(Path.GetFullPath(folder), port, seed);

    /// <summary>Runs a batch or a script as the owner, as tests and tools put their rows.</summary>
    public List<Result> Run(string batch) => database.Run(batch);

    public int Port { get; }

    /// <summary>The certificate for clients (PEM): set SSL_CERT_FILE to it in the client's environment.</summary>
    public string PemPath { get; }

    /// <summary>Told about each login and each connection that ends abnormally; null: nothing is told.</summary>
    public Action<string> Log { get; set; }

    internal X509Certificate2 Certificate { get; }

    internal string ServerName => database.ServerName;

    internal void Trace(string message) => Log?.Invoke(message);

    internal Session Login(string user, string password, string databaseName, string clientAddress)
    {
        lock (loginGate)
            return database.Login(user, password, databaseName, clientAddress);
    }

    void Accept(TcpListener listener)
    {
        while (!stopped)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (SocketException) when (!stopped)
            {
                continue; // a client that went away while being accepted
            }
            catch (Exception)
            {
                return; // stopped
            }
            client.NoDelay = true;
            var connection = new Connection(this, client);
            lock (connections)
            {
                if (stopped)
                {
                    client.Close();
                    return;
                }
                connections.Add(connection);
            }
            Background(() =>
            {
                try
                {
                    connection.Run();
                }
                finally
                {
                    lock (connections)
                        connections.Remove(connection);
                }
            });
        }
    }

    void Background(Action run)
    {
        var thread = new Thread(() => run()) { IsBackground = true, Name = "SQL Server stand-in" };
        lock (threads)
        {
            threads.RemoveAll(t => !t.IsAlive);
            threads.Add(thread);
        }
        thread.Start();
    }

    /// <summary>Stops listening, closes the client connections and closes the databases.</summary>
    public void Stop() => Dispose();

    public void Dispose()
    {
        if (stopped)
            return;
        stopped = true;
        foreach (var listener in listeners)
            listener.Stop();
        lock (connections)
            foreach (var connection in connections)
                connection.Close();
        Thread[] running;
        lock (threads)
            running = threads.ToArray();
        foreach (var thread in running)
            thread.Join(TimeSpan.FromSeconds(5));
        database?.Dispose();
        Certificate?.Dispose();
    }
}
