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
        switch (type)
        {
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
            {
                ushort max = UInt16();
                Skip(5);
                Encoding text = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
                if (max == 0xFFFF) return Plp(text);
                ushort length = UInt16();
                return length == 0xFFFF ? null : text.GetString(Take(length));
            }
            case 0x26: case 0x68: case 0x6D: case 0x6F:
            {
                Byte();
                byte length = Byte();
                if (length == 0) return null;
                byte[] v = Take(length);
                if (type == 0x68) return v[0] != 0;
                if (type == 0x6D) return length == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
                if (type == 0x6F) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddMilliseconds(BitConverter.ToUInt32(v, 4) / 0.3);
                return length switch { 1 => v[0], 2 => BitConverter.ToInt16(v), 4 => BitConverter.ToInt32(v), _ => BitConverter.ToInt64(v) };
            }
            case 0x38: return BitConverter.ToInt32(Take(4));
            case 0x32: return Byte() != 0;
            default: throw new NotSupportedException("TDS type 0x" + type.ToString("X2") + " is not supported by the stand-in.");
        }
    }

    string Plp(Encoding text)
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
        return text.GetString(all.ToArray());
    }
}
