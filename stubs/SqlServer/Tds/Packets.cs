// Stand-in for SQL Server: TDS packets, messages made of them, and the TLS handshake carried in PRELOGIN packets.
using System.Buffers.Binary;
using System.Text;

namespace SqlServer;

static class PacketType
{
    public const byte SqlBatch = 0x01;
    public const byte Rpc = 0x03;
    public const byte Reply = 0x04;
    public const byte Attention = 0x06;
    public const byte TransactionManager = 0x0E;
    public const byte Login7 = 0x10;
    public const byte Prelogin = 0x12;
}

static class Packets
{
    public const int HeaderSize = 8;

    /// <summary>Reads one message (packets up to the one marked end of message); null when the client has closed.</summary>
    public static byte[] ReadMessage(Stream stream, out byte type)
    {
        type = 0;
        var message = new MemoryStream();
        var header = new byte[HeaderSize];
        while (true)
        {
            if (stream.ReadAtLeast(header, HeaderSize, throwOnEndOfStream: false) < HeaderSize)
            {
                if (message.Length == 0)
                    return null;
                throw new EndOfStreamException("The client closed the connection inside a message.");
            }
            type = header[0];
            int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            if (length < HeaderSize)
                throw new InvalidDataException("Bad TDS packet length " + length + ".");
            var payload = new byte[length - HeaderSize];
            stream.ReadExactly(payload);
            message.Write(payload);
            if ((header[1] & 0x01) != 0)
                return message.ToArray();
        }
    }
}

/// <summary>Writes one message, split into packets of the negotiated size; End sends the last one.</summary>
sealed class MessageWriter
{
    readonly Stream stream;
    readonly byte type;
    readonly int spid;
    readonly byte[] buffer;
    int length = Packets.HeaderSize;
    byte packetId = 1;

    public MessageWriter(Stream stream, byte type, int packetSize, int spid)
    {
        this.stream = stream;
        this.type = type;
        this.spid = spid;
        buffer = new byte[packetSize];
    }

    /// <summary>Bytes that still fit in the packet being filled.</summary>
    public int Room => buffer.Length - length;

    public int PacketPayload => buffer.Length - Packets.HeaderSize;

    public void Bytes(ReadOnlySpan<byte> data)
    {
        while (data.Length > 0)
        {
            if (length == buffer.Length)
                Send(last: false);
            int n = Math.Min(data.Length, buffer.Length - length);
            data[..n].CopyTo(buffer.AsSpan(length));
            length += n;
            data = data[n..];
        }
    }

    public void Byte(byte value) => Bytes([value]);

    public void UShort(int value)
    {
        Span<byte> b = stackalloc byte[2];
        BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)value);
        Bytes(b);
    }

    public void Int(int value)
    {
        Span<byte> b = stackalloc byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(b, value);
        Bytes(b);
    }

    public void Long(long value)
    {
        Span<byte> b = stackalloc byte[8];
        BinaryPrimitives.WriteInt64LittleEndian(b, value);
        Bytes(b);
    }

    /// <summary>B_VARCHAR: a byte with the length in characters, then UCS-2.</summary>
    public void BVarChar(string text)
    {
        text ??= "";
        if (text.Length > 255)
            text = text[..255];
        Byte((byte)text.Length);
        Bytes(Encoding.Unicode.GetBytes(text));
    }

    /// <summary>US_VARCHAR: two bytes with the length in characters, then UCS-2.</summary>
    public void USVarChar(string text)
    {
        text ??= "";
        if (text.Length > 65535)
            text = text[..65535];
        UShort(text.Length);
        Bytes(Encoding.Unicode.GetBytes(text));
    }

    public void End()
    {
        Send(last: true);
        stream.Flush();
    }

    void Send(bool last)
    {
        buffer[0] = type;
        buffer[1] = last ? (byte)0x01 : (byte)0x00;
        BinaryPrimitives.WriteUInt16BigEndian(buffer.AsSpan(2), (ushort)length);
        BinaryPrimitives.WriteUInt16BigEndian(buffer.AsSpan(4), (ushort)spid);
        buffer[6] = packetId++;
        buffer[7] = 0;
        stream.Write(buffer, 0, length);
        length = Packets.HeaderSize;
    }
}

/// <summary>Goes under the server's SslStream: while Handshaking, TLS bytes travel in TDS PRELOGIN packets
/// (as SQL Server does for TDS 7.x); afterwards the TLS records pass through as they are.</summary>
sealed class PreloginTlsStream : Stream
{
    readonly Stream inner;
    int left; // payload bytes left in the PRELOGIN packet being read

    public PreloginTlsStream(Stream inner) => this.inner = inner;

    public bool Handshaking { get; set; } = true;

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (!Handshaking)
            return inner.Read(buffer, offset, count);
        while (left == 0)
        {
            var header = new byte[Packets.HeaderSize];
            if (inner.ReadAtLeast(header, header.Length, throwOnEndOfStream: false) < header.Length)
                return 0;
            left = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - Packets.HeaderSize;
            if (left < 0)
                throw new InvalidDataException("Bad TDS packet length in the TLS handshake.");
        }
        int n = inner.Read(buffer, offset, Math.Min(count, left));
        left -= n;
        return n;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (!Handshaking)
        {
            inner.Write(buffer, offset, count);
            return;
        }
        var writer = new MessageWriter(inner, PacketType.Prelogin, 4096, 0);
        writer.Bytes(buffer.AsSpan(offset, count));
        writer.End();
    }

    public override void Flush() => inner.Flush();
    public override bool CanRead => true;
    public override bool CanWrite => true;
    public override bool CanSeek => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
}
