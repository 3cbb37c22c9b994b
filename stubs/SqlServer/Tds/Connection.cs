// Stand-in for SQL Server: one client connection: PRELOGIN, TLS, LOGIN7, then SQL batches and attentions.
using System.Buffers.Binary;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SqlServer;

sealed class Connection
{
    readonly StandIn server;
    readonly TcpClient client;
    readonly object gate = new();
    Stream stream;
    Session session;
    int packetSize = 4096;
    bool busy;       // a batch is running or its reply is being written
    bool attention;  // the client asked to stop the running batch
    Task running = Task.CompletedTask;

    public Connection(StandIn server, TcpClient client)
    {
        this.server = server;
        this.client = client;
    }

    public void Close()
    {
        try { client.Close(); } catch { }
    }

    public void Run()
    {
        try
        {
            var network = client.GetStream();
            var prelogin = Packets.ReadMessage(network, out byte type);
            if (prelogin == null || type != PacketType.Prelogin)
                return;
            Send(network, w => PreloginReply(w, prelogin));

            var tunnel = new PreloginTlsStream(network);
            var tls = new SslStream(tunnel, leaveInnerStreamOpen: true);
            tls.AuthenticateAsServer(new SslServerAuthenticationOptions
            {
                ServerCertificate = server.Certificate,
                EnabledSslProtocols = SslProtocols.Tls12, // as SQL Server for TDS 7.x: TLS 1.3 session tickets would come after the switch to raw TLS
                CertificateRevocationCheckMode = X509RevocationMode.NoCheck,
            });
            tunnel.Handshaking = false;
            stream = tls;

            var login = Packets.ReadMessage(stream, out type);
            if (login == null || type != PacketType.Login7 || !Login(login))
                return;

            while (true)
            {
                var message = Packets.ReadMessage(stream, out type);
                if (message == null)
                    return;
                if (type == PacketType.Attention)
                {
                    OnAttention();
                    continue;
                }
                running.Wait();
                if (type == PacketType.SqlBatch)
                    StartBatch(message);
                else if (type == PacketType.Rpc || type == PacketType.TransactionManager)
                    Refuse(type);
                else
                    return;
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException or InvalidDataException or AuthenticationException)
        {
            server.Trace("connection ended: " + e.Message);
        }
        catch (Exception e)
        {
            server.Trace("connection failed: " + e);
        }
        finally
        {
            Close();
            if (session != null)
            {
                if (!running.IsCompleted)
                    session.Cancel();
                try { running.Wait(); } catch { }
                session.Dispose();
            }
        }
    }

    void Send(Stream to, Action<MessageWriter> write)
    {
        var w = new MessageWriter(to, PacketType.Reply, packetSize, session?.Spid ?? 0);
        write(w);
        w.End();
    }

    static void PreloginReply(MessageWriter w, byte[] request)
    {
        // Options the client sent: VERSION 0, ENCRYPTION 1, INSTOPT 2, THREADID 3, MARS 4, TRACEID 5, FEDAUTHREQUIRED 6.
        bool fedAuth = false;
        for (int i = 0; i + 5 <= request.Length && request[i] != 0xFF; i += 5)
            fedAuth |= request[i] == 6;
        // The client's ENCRYPTION option is never read, so the reply is always ENCRYPT_ON and TLS
        // follows even for a client that offered none. SQL Server weighs the client's option
        // against its own setting and may leave the session unencrypted.
        var options = new List<(byte Token, byte[] Data)>
        {
            (0, [16, 0, 0x10, 0x27, 0, 0]), // version 16.0.4135
            (1, [0x01]),                    // ENCRYPT_ON: the whole session goes in TLS
            (2, [0x00]),
            (3, []),
            (4, [0x00]),
        };
        if (fedAuth)
            options.Add((6, [0x00]));
        int offset = options.Count * 5 + 1;
        foreach (var (token, data) in options)
        {
            w.Byte(token);
            w.Bytes([(byte)(offset >> 8), (byte)offset, (byte)(data.Length >> 8), (byte)data.Length]);
            offset += data.Length;
        }
        w.Byte(0xFF);
        foreach (var (_, data) in options)
            w.Bytes(data);
    }

    bool Login(byte[] login)
    {
        var data = login.AsSpan();
        int requestedSize = BinaryPrimitives.ReadInt32LittleEndian(data[8..]);
        bool extensions = (data[27] & 0x10) != 0;
        string host = LoginText(login, 36);
        string user = LoginText(login, 40);
        string app = LoginText(login, 48);
        string database = LoginText(login, 68);
        int passwordAt = BinaryPrimitives.ReadUInt16LittleEndian(data[44..]);
        var password = data.Slice(passwordAt, BinaryPrimitives.ReadUInt16LittleEndian(data[46..]) * 2).ToArray();
        for (int i = 0; i < password.Length; i++)
        {
            int b = password[i] ^ 0xA5;
            password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }
        string address = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
        server.Trace($"login user={user} database={database} host={host} app={app} packet={requestedSize} extensions={extensions}");

        try
        {
            session = server.Login(user, Encoding.Unicode.GetString(password), database, address);
        }
        catch (SqlError e)
        {
            lock (gate)
                Send(stream, w =>
                {
                    Tokens.Error(w, e.ToResult(), server.ServerName);
                    Tokens.Done(w, Tokens.DoneError, 0, 0);
                });
            return false;
        }

        int size = requestedSize is >= 512 and <= 32768 ? requestedSize : 4096;
        lock (gate)
            Send(stream, w =>
            {
                Tokens.EnvChange(w, 1, session.Database, "master");
                Tokens.CollationChange(w);
                Tokens.EnvChange(w, 2, "us_english", "");
                Tokens.EnvChange(w, 4, size.ToString(), "4096");
                Tokens.LoginAck(w);
                if (extensions)
                {
                    w.Byte(0xAE); // FEATUREEXTACK with no features acknowledged
                    w.Byte(0xFF);
                }
                Tokens.Done(w, Tokens.DoneFinal, 0, 0);
            });
        packetSize = size;
        return true;
    }

    static string LoginText(byte[] login, int at)
    {
        int offset = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(at));
        int chars = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(at + 2));
        return Encoding.Unicode.GetString(login, offset, chars * 2);
    }

    void OnAttention()
    {
        bool answerNow;
        lock (gate)
        {
            answerNow = !busy;
            if (busy)
            {
                attention = true;
                session.Cancel();
            }
            else
                Send(stream, w => Tokens.Done(w, Tokens.DoneAttention, 0, 0));
        }
        server.Trace("attention" + (answerNow ? " (nothing running)" : ""));
    }

    void StartBatch(byte[] message)
    {
        int headers = message.Length >= 4 ? BinaryPrimitives.ReadInt32LittleEndian(message) : 0;
        if (headers < 4 || headers > message.Length)
            headers = 0; // no ALL_HEADERS
        string text = Encoding.Unicode.GetString(message, headers, (message.Length - headers) & ~1);
        lock (gate)
        {
            busy = true;
            attention = false;
        }
        running = Task.Factory.StartNew(() => RunBatch(text), TaskCreationOptions.LongRunning);
    }

    void RunBatch(string text)
    {
        try
        {
            List<Result> results;
            try
            {
                results = Volatile.Read(ref attention) ? [] : session.Execute(text);
            }
            catch (SqlError e)
            {
                results = [e.ToResult()];
            }
            catch (Exception e)
            {
                server.Trace("engine failed: " + e);
                results = [new Error(50000, 1, 16, "The stand-in's engine failed: " + e.Message, "", 1)];
            }
            var w = new MessageWriter(stream, PacketType.Reply, packetSize, session.Spid);
            var final = Volatile.Read(ref attention) ? default : Reply(w, results);
            lock (gate)
            {
                if (attention)
                    Tokens.Done(w, Tokens.DoneAttention, 0, 0);
                else
                    Tokens.Done(w, final.Status, final.Command, final.Count, final.InProc);
                busy = false;
                attention = false;
                w.End();
            }
        }
        catch (Exception e)
        {
            server.Trace("reply failed: " + e.Message);
            Close();
        }
    }

    /// <summary>Writes the results as tokens, 1:1, except the last DONE, which it returns for the caller to write:
    /// the final DONE (without DONE_MORE), added when the results don't end with a DONE of the batch.
    /// Stops at a row boundary when an attention comes.</summary>
    (ushort Status, ushort Command, long Count, bool InProc) Reply(MessageWriter w, List<Result> results)
    {
        int last = results.Count - 1;
        bool endsWithDone = last >= 0 && results[last] is Done { InProc: false };
        bool error = false;
        bool afterRows = false;
        for (int i = 0; i <= last; i++)
        {
            if (Volatile.Read(ref attention))
                return default;
            switch (results[i])
            {
                case Rows rows when rows.Columns.Count > 0:
                    long count = Tokens.ResultSet(w, rows, () => Volatile.Read(ref attention));
                    afterRows = true;
                    if (i == last || results[i + 1] is not Done)
                        Tokens.Done(w, (ushort)(Tokens.DoneMore | Tokens.DoneCount), Tokens.CmdSelect, count, rows.InProc);
                    break;
                case Error e:
                    Tokens.Error(w, e, server.ServerName);
                    error = true;
                    afterRows = false;
                    break;
                case Done d:
                    ushort status = (ushort)((error ? Tokens.DoneError : 0) | (d.Count.HasValue ? Tokens.DoneCount : 0));
                    ushort command = afterRows ? Tokens.CmdSelect : Tokens.CmdOther;
                    if (i == last && endsWithDone)
                        return (status, command, d.Count ?? 0, false);
                    Tokens.Done(w, (ushort)(status | Tokens.DoneMore), command, d.Count ?? 0, d.InProc);
                    error = false;
                    afterRows = false;
                    break;
            }
        }
        return (error ? Tokens.DoneError : Tokens.DoneFinal, 0, 0, false);
    }

    void Refuse(byte type)
    {
        // SQL Server runs RPC requests, such as sp_executesql, and transaction manager requests.
        // This stub answers both with error 50000 and a DONE with the error bit set, and it leaves
        // the connection open for the next message.
        var e = new Error(50000, 1, 16, (type == PacketType.Rpc ? "RPC requests" : "Transaction manager requests")
            + " are not supported by the stand-in for SQL Server.", "", 1);
        lock (gate)
            Send(stream, w =>
            {
                Tokens.Error(w, e, server.ServerName);
                Tokens.Done(w, Tokens.DoneError, 0, 0);
            });
    }
}
