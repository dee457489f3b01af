/*
 * Stand-in for SQL Server: one client connection. Reads TDS messages (MS-TDS) and answers them;
 * every statement runs on this connection's own SQLite connection, so a transaction rolled back
 * here never touches another connection's writes.
 */
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class TdsSession
{
    const byte Batch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
    const ushort DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttention = 0x20;
    const int PacketSize = 4096;
    /// <summary>SQL_Latin1_General_CP1_CI_AS, sent at login and with every nvarchar column.</summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly TcpClient _client;
    readonly NetworkStream _stream;
    readonly SqliteConnection _db;
    readonly byte[] _transaction = new byte[8];
    long _transactions;

    public TdsSession(TcpClient client, string connection)
    {
        _client = client;
        _stream = client.GetStream();
        _db = new SqliteConnection(connection);
    }

    public void Run()
    {
        try
        {
            _db.Open();
            using var timeout = _db.CreateCommand();
            timeout.CommandText = "PRAGMA busy_timeout=10000;";
            timeout.ExecuteNonQuery();
            while (ReadMessage(out byte type, out byte[] data))
            {
                var reply = new TokenWriter();
                switch (type)
                {
                    case PreLogin: WritePreLogin(reply); break;
                    // The login record is never read, so any user name and password are accepted;
                    // SQL Server checks them and refuses a bad login.
                    case Login7: WriteLogin(reply); break;
                    case Batch: RunBatch(reply, Encoding.Unicode.GetString(data.AsSpan(SkipHeaders(data))), new Dictionary<string, object>(), false); break;
                    case Rpc: RunRpc(reply, data); break;
                    case TransactionManager: RunTransaction(reply, data); break;
                    case Attention: reply.Done(0xFD, DoneAttention, 0); break;
                    default: continue;
                }
                Send(reply.ToArray());
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        finally
        {
            _db.Dispose();
            _client.Close();
        }
    }

    // ── Packets ────────────────────────────────────────────────────────

    bool ReadMessage(out byte type, out byte[] data)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadExactly(header)) { data = null; return false; }
            type = header[0];
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!ReadExactly(body)) { data = null; return false; }
            message.Write(body);
            if ((header[1] & 1) != 0) break;
        }
        data = message.ToArray();
        return true;
    }

    bool ReadExactly(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = _stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    void Send(byte[] payload)
    {
        int offset = 0;
        byte id = 1;
        do
        {
            int size = Math.Min(PacketSize - 8, payload.Length - offset);
            var packet = new byte[size + 8];
            packet[0] = Reply;
            packet[1] = (byte)(offset + size >= payload.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[4] = 0; packet[5] = 52;
            packet[6] = id++;
            Array.Copy(payload, offset, packet, 8, size);
            _stream.Write(packet);
            offset += size;
        } while (offset < payload.Length);
    }

    static int SkipHeaders(byte[] data) => BinaryPrimitives.ReadInt32LittleEndian(data);

    // ── Login ──────────────────────────────────────────────────────────

    static void WritePreLogin(TokenWriter w)
    {
        // VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS; then the terminator and the data.
        byte[][] values = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            w.Byte((byte)i); w.UInt16BE((ushort)offset); w.UInt16BE((ushort)values[i].Length);
            offset += values[i].Length;
        }
        w.Byte(0xFF);
        foreach (byte[] v in values) w.Bytes(v);
    }

    static void WriteLogin(TokenWriter w)
    {
        w.EnvChange(1, w.BVarChar("Ferox"), w.BVarChar("master"));
        w.EnvChange(4, w.BVarChar(PacketSize.ToString()), w.BVarChar(PacketSize.ToString()));
        w.EnvChange(7, w.BVarByte(Collation), w.BVarByte(Array.Empty<byte>()));
        var ack = new TokenWriter();
        ack.Byte(1); ack.Bytes(new byte[] { 0x74, 0, 0, 4 });
        ack.Bytes(ack.BVarChar("Microsoft SQL Server"));
        ack.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
        w.Byte(0xAD); w.UInt16((ushort)ack.Length); w.Bytes(ack.ToArray());
        w.Done(0xFD, 0, 0);
    }

    // ── Transactions ───────────────────────────────────────────────────

    void RunTransaction(TokenWriter w, byte[] data)
    {
        int request = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(SkipHeaders(data)));
        if (request == 5)
        {
            Exec("BEGIN");
            BinaryPrimitives.WriteInt64LittleEndian(_transaction, ++_transactions);
            w.EnvChange(8, w.BVarByte(_transaction), w.BVarByte(Array.Empty<byte>()));
        }
        else if (request == 7 || request == 8)
        {
            Exec(request == 7 ? "COMMIT" : "ROLLBACK");
            w.EnvChange((byte)(request == 7 ? 9 : 10), w.BVarByte(Array.Empty<byte>()), w.BVarByte(_transaction));
        }
        w.Done(0xFD, 0, 0);
    }

    void Exec(string sql)
    {
        using var cmd = _db.CreateCommand();
        cmd.CommandText = sql;
        // A failing BEGIN, COMMIT or ROLLBACK is dropped here, and the caller still sends a
        // success reply. SQL Server reports an error instead, for example on a commit with no open
        // transaction.
        try { cmd.ExecuteNonQuery(); } catch (SqliteException) { }
    }

    // ── Requests ───────────────────────────────────────────────────────

    /// <summary>sp_executesql: @stmt, @params, then the values.</summary>
    void RunRpc(TokenWriter w, byte[] data)
    {
        var r = new TdsReader(data, SkipHeaders(data));
        int nameLength = r.UInt16();
        r.Skip(nameLength == 0xFFFF ? 2 : 2 * nameLength);
        r.UInt16();
        var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        string stmt = null;
        int index = 0;
        while (!r.End)
        {
            string name = r.BVarChar();
            r.Byte();
            object value = r.TypedValue();
            if (index == 0) stmt = (string)value;
            else if (index > 1) values[name] = value;
            index++;
        }
        RunBatch(w, stmt, values, true);
    }

    void RunBatch(TokenWriter w, string sql, Dictionary<string, object> values, bool isRpc)
    {
        byte done = isRpc ? (byte)0xFF : (byte)0xFD;
        List<string> statements = TSql.Split(sql);
        for (int i = 0; i < statements.Count; i++)
        {
            bool last = i == statements.Count - 1;
            try
            {
                int count = Catalogue.TryAnswer(_db, statements[i], values, w)
                    ?? Results.Write(_db, TSql.Translate(statements[i]), values, w);
                w.Done(done, (ushort)(DoneCount | (last ? 0 : DoneMore)), count);
            }
            catch (SqliteException ex)
            {
                // Every SQLite failure comes back as error 208 (for SQLite's generic code 1) or as
                // 50000, with the message trimmed to the text between quotes. SQL Server gives
                // each kind of fault its own number and text.
                w.Error(ex.SqliteErrorCode == 1 ? 208 : 50000, ex.Message.StartsWith("SQLite Error") ? ex.Message[(ex.Message.IndexOf('\'') + 1)..].TrimEnd('.', '\'') : ex.Message);
                w.Done(done, DoneError, 0);
                break;
            }
        }
        if (statements.Count == 0) w.Done(done, 0, 0);
        if (isRpc)
        {
            w.Byte(0x79); w.Int32(0);
            w.Done(0xFE, 0, 0);
        }
    }
}
