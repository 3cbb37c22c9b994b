// Stand-in for SQL Server: the program; serves FOLDER's databases on the loopback address at PORT until stopped.
namespace SqlServer;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[1], out int port))
        {
            Console.Error.WriteLine("usage: dotnet run --project stubs/SqlServer -- FOLDER PORT");
            return 2;
        }
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.Set();
        };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
        using var server = StandIn.Start(args[0], port);
        server.Log = message => Console.Error.WriteLine(message);
        Console.WriteLine("SSL_CERT_FILE=" + server.PemPath);
        Console.WriteLine("PORT=" + server.Port);
        stop.Wait();
        return 0;
    }
}
