/*
 * Stand-in for SQL Server: writing TDS tokens and reading the values of RPC parameters (MS-TDS).
 */
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn;

public sealed class TokenWriter
{
    readonly MemoryStream _out = new MemoryStream();

    public int Length => (int)_out.Length;
    public byte[] ToArray() => _out.ToArray();

    public void Byte(byte b) => _out.WriteByte(b);
    public void Bytes(byte[] b) => _out.Write(b);
    public void UInt16(ushort v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, v); _out.Write(b); }
    public void UInt16BE(ushort v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16BigEndian(b, v); _out.Write(b); }
    public void Int32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); _out.Write(b); }
    public void Int64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); _out.Write(b); }

    public byte[] BVarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
    public byte[] BVarByte(byte[] b) => new[] { (byte)b.Length }.Concat(b).ToArray();

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3);
        UInt16((ushort)(1 + newValue.Length + oldValue.Length));
        Byte(type); Bytes(newValue); Bytes(oldValue);
    }

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
    public void Done(byte token, ushort status, long count)
    {
        // The current-command field has one fixed value for every DONE token, whereas SQL Server
        // sets it from the statement that ran.
        Byte(token); UInt16(status); UInt16(0xC1); Int64(count);
    }

    public void Error(int number, string message)
    {
        var body = new TokenWriter();
        body.Int32(number); body.Byte(1); body.Byte(16);
        body.UInt16((ushort)message.Length); body.Bytes(Encoding.Unicode.GetBytes(message));
        body.Bytes(BVarChar("FEROX")); body.Bytes(BVarChar(""));
        body.Int32(1);
        Byte(0xAA); UInt16((ushort)body.Length); Bytes(body.ToArray());
    }
}

public sealed class TdsReader
{
    readonly byte[] _data;
    int _pos;

    public TdsReader(byte[] data, int pos) { _data = data; _pos = pos; }

    public bool End => _pos >= _data.Length;
    public void Skip(int n) => _pos += n;
    public byte Byte() => _data[_pos++];
    public ushort UInt16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(_pos)); _pos += 2; return v; }
    byte[] Take(int n) { var b = _data.AsSpan(_pos, n).ToArray(); _pos += n; return b; }

    public string BVarChar() => Encoding.Unicode.GetString(Take(Byte() * 2));

    /// <summary>A parameter's TYPE_INFO and value: the types SqlClient sends for nvarchar, bit and int.</summary>
    public object TypedValue()
    {
        byte type = Byte();
        if (type == 0xE7)
        {
            ushort max = UInt16();
            Skip(5);
            if (max == 0xFFFF) return Plp();
            ushort length = UInt16();
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(Take(length));
        }
        // Only nvarchar, intn and bitn parameters are read; any other type throws, where SQL
        // Server accepts all types.
        if (type != 0x26 && type != 0x68)
            throw new NotSupportedException("TDS type 0x" + type.ToString("X2") + " is not supported by the stand-in.");
        Byte();
        byte size = Byte();
        if (size == 0) return null;
        byte[] v = Take(size);
        if (type == 0x68) return v[0] != 0;
        return size switch { 1 => v[0], 2 => BitConverter.ToInt16(v), 4 => BitConverter.ToInt32(v), _ => BitConverter.ToInt64(v) };
    }

    string Plp()
    {
        ulong total = BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
        if (total == ulong.MaxValue) return null;
        var all = new MemoryStream();
        while (true)
        {
            int chunk = BinaryPrimitives.ReadInt32LittleEndian(Take(4));
            if (chunk == 0) break;
            all.Write(Take(chunk));
        }
        return Encoding.Unicode.GetString(all.ToArray());
    }
}
