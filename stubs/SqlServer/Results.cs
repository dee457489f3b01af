/*
 * Stand-in for SQL Server: runs one statement on SQLite and sends its rows as COLMETADATA and ROW
 * tokens. The declared column type decides the TDS type; a computed column takes the type of its
 * values, and an unnamed one comes back with an empty name.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public enum TdsType { Int, BigInt, Bit, DateTime, Float, NVarChar, NVarCharMax }

public sealed record Column(string Name, TdsType Type);

public static class Results
{
    /// <summary>Runs the statement; returns the row count for DONE.</summary>
    public static int Write(SqliteConnection db, string sql, Dictionary<string, object> values, TokenWriter w)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var kv in values)
            if (Regex.IsMatch(sql, Regex.Escape(kv.Key) + @"\b", RegexOptions.IgnoreCase))
                cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
        using var reader = cmd.ExecuteReader();
        if (reader.FieldCount == 0) return reader.RecordsAffected;

        var declared = new string[reader.FieldCount];
        var names = new string[reader.FieldCount];
        for (int i = 0; i < reader.FieldCount; i++)
        {
            try { declared[i] = reader.GetDataTypeName(i).ToLowerInvariant(); } catch (InvalidOperationException) { declared[i] = ""; }
            names[i] = reader.GetName(i);
            // A name that is not a plain identifier, such as an alias with a space, is sent empty
            // here, while SQL Server sends any alias as written.
            if (!Regex.IsMatch(names[i], @"^[A-Za-z_#@][\w#@$]*$")) names[i] = "";
        }
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        var columns = names.Select((n, i) => new Column(n, TypeOf(declared[i], rows.Select(r => r[i])))).ToList();
        WriteTable(columns, rows, w);
        return rows.Count;
    }

    /// <summary>
    /// The type comes from SQLite's declared type or else from the returned values, so one query
    /// can give int on one call and bigint or nvarchar on another; SQL Server fixes column types
    /// from the query itself.
    /// </summary>
    static TdsType TypeOf(string declared, IEnumerable<object> values)
    {
        var present = values.Where(v => v != null && v is not DBNull).ToList();
        if (declared == "bigint") return TdsType.BigInt;
        if (declared == "bit") return TdsType.Bit;
        if (declared.Contains("date") || declared.Contains("time")) return TdsType.DateTime;
        if (declared.Contains("int") || (declared.Length == 0 || declared == "blob") && present.Count > 0 && present.All(v => v is long))
            return present.All(v => v is not long l || l >= int.MinValue && l <= int.MaxValue) ? TdsType.Int : TdsType.BigInt;
        if (Regex.IsMatch(declared, "decimal|numeric|money|float|real|double") || present.Count > 0 && present.All(v => v is double || v is long))
            return TdsType.Float;
        return present.Any(v => Convert.ToString(v, CultureInfo.InvariantCulture).Length > 4000) ? TdsType.NVarCharMax : TdsType.NVarChar;
    }

    public static void WriteTable(List<Column> columns, List<object[]> rows, TokenWriter w)
    {
        w.Byte(0x81);
        w.UInt16((ushort)columns.Count);
        foreach (Column c in columns)
        {
            // The user type and flags are fixed, so every column is marked nullable whatever its
            // definition, unlike SQL Server, which sends each column's own flags.
            w.Int32(0);
            w.UInt16(0x0001);
            switch (c.Type)
            {
                case TdsType.Int: w.Byte(0x26); w.Byte(4); break;
                case TdsType.BigInt: w.Byte(0x26); w.Byte(8); break;
                case TdsType.Bit: w.Byte(0x68); w.Byte(1); break;
                case TdsType.DateTime: w.Byte(0x6F); w.Byte(8); break;
                case TdsType.Float: w.Byte(0x6D); w.Byte(8); break;
                default:
                    w.Byte(0xE7); w.UInt16(c.Type == TdsType.NVarCharMax ? (ushort)0xFFFF : (ushort)8000);
                    w.Bytes(TdsSession.Collation);
                    break;
            }
            w.Bytes(w.BVarChar(c.Name));
        }
        foreach (object[] row in rows)
        {
            w.Byte(0xD1);
            for (int i = 0; i < columns.Count; i++) WriteValue(w, columns[i].Type, row[i]);
        }
    }

    static void WriteValue(TokenWriter w, TdsType type, object value)
    {
        bool isNull = value == null || value is DBNull;
        switch (type)
        {
            case TdsType.Int:
            case TdsType.BigInt:
                if (isNull) { w.Byte(0); break; }
                long n = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                if (type == TdsType.Int) { w.Byte(4); w.Int32((int)n); } else { w.Byte(8); w.Int64(n); }
                break;
            case TdsType.Bit:
                if (isNull) { w.Byte(0); break; }
                w.Byte(1); w.Byte((byte)(Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0 ? 1 : 0));
                break;
            case TdsType.Float:
                if (isNull) { w.Byte(0); break; }
                w.Byte(8); w.Int64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                break;
            case TdsType.DateTime:
                if (isNull) { w.Byte(0); break; }
                DateTime d = DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                w.Byte(8);
                w.Int32((d.Date - new DateTime(1900, 1, 1)).Days);
                w.Int32((int)Math.Min(25919999, Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3)));
                break;
            case TdsType.NVarChar:
                if (isNull) { w.UInt16(0xFFFF); break; }
                byte[] text = Encoding.Unicode.GetBytes(Text(value));
                w.UInt16((ushort)text.Length); w.Bytes(text);
                break;
            default:
                if (isNull) { w.Int64(-1); break; }
                byte[] plp = Encoding.Unicode.GetBytes(Text(value));
                w.Int64(plp.Length); w.Int32(plp.Length); w.Bytes(plp); w.Int32(0);
                break;
        }
    }

    /// <summary>
    /// Byte arrays go out as Base64 text in an nvarchar column, where SQL Server would send
    /// varbinary.
    /// </summary>
    static string Text(object value) => value is byte[] b ? Convert.ToBase64String(b) : Convert.ToString(value, CultureInfo.InvariantCulture);
}
