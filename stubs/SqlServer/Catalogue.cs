/*
 * Stand-in for SQL Server: answers the two catalogue queries the program sends (DataTools'
 * sys.objects listing and INFORMATION_SCHEMA.COLUMNS) from SQLite's own catalogue, matching names
 * without regard to case as SQL Server's default collation does.
 */
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class Catalogue
{
    /// <summary>The row count when the statement is a catalogue query, else null.</summary>
    public static int? TryAnswer(SqliteConnection db, string sql, Dictionary<string, object> values, TokenWriter w)
    {
        List<object[]> rows;
        List<Column> columns;
        // Only the presence of sys.objects is checked: whatever the select list, the answer has
        // these four columns, filtered by the @filter substring, whereas SQL Server runs the query
        // as written.
        if (Regex.IsMatch(sql, @"\bsys\.objects\b", RegexOptions.IgnoreCase))
        {
            string filter = values.TryGetValue("@filter", out var f) ? f as string ?? "" : "";
            columns = new List<Column> { new("name", TdsType.NVarChar), new("name", TdsType.NVarChar), new("", TdsType.NVarChar), new("", TdsType.BigInt) };
            rows = Objects(db)
                .Where(o => filter.Length == 0 || o.Name.Contains(filter, StringComparison.OrdinalIgnoreCase))
                .OrderBy(o => o.Name, StringComparer.OrdinalIgnoreCase)
                .Select(o => new object[] { "dbo", o.Name, o.IsView ? "view" : "table", o.IsView ? null : Scalar(db, "SELECT COUNT(*) FROM \"" + o.Name.Replace("\"", "\"\"") + "\"") })
                .ToList();
        }
        else if (Regex.IsMatch(sql, @"\bINFORMATION_SCHEMA\.COLUMNS\b", RegexOptions.IgnoreCase))
        {
            string name = values.TryGetValue("@name", out var n) ? n as string ?? "" : "";
            string schema = values.TryGetValue("@schema", out var s) ? s as string ?? "" : "";
            columns = new List<Column>
            {
                new("TABLE_SCHEMA", TdsType.NVarChar), new("TABLE_NAME", TdsType.NVarChar), new("COLUMN_NAME", TdsType.NVarChar),
                new("DATA_TYPE", TdsType.NVarChar), new("CHARACTER_MAXIMUM_LENGTH", TdsType.Int), new("NUMERIC_PRECISION", TdsType.Int),
                new("NUMERIC_SCALE", TdsType.Int), new("IS_NULLABLE", TdsType.NVarChar),
            };
            rows = new List<object[]>();
            var table = Objects(db).FirstOrDefault(o => o.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (table != default && (schema.Length == 0 || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase)))
            {
                using var cmd = db.CreateCommand();
                cmd.CommandText = "SELECT name, type, \"notnull\", pk FROM pragma_table_info(@t) ORDER BY cid";
                cmd.Parameters.AddWithValue("@t", table.Name);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    var type = Regex.Match(r.GetString(1).ToLowerInvariant(), @"^\s*(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+))?\s*\))?");
                    string dataType = type.Groups[1].Value == "integer" ? "int" : type.Groups[1].Value;
                    bool isText = Regex.IsMatch(dataType, "char|text");
                    // NUMERIC_PRECISION and NUMERIC_SCALE are filled only for decimal and numeric
                    // columns with a size, while SQL Server also fills them for integer and float
                    // columns.
                    bool isNumeric = dataType == "decimal" || dataType == "numeric";
                    string size = type.Groups[2].Value;
                    rows.Add(new object[]
                    {
                        "dbo", table.Name, r.GetString(0), dataType,
                        isText && size.Length > 0 ? (size == "max" ? -1 : int.Parse(size)) : null,
                        isNumeric && size.Length > 0 ? int.Parse(size) : null,
                        isNumeric && size.Length > 0 ? int.Parse(type.Groups[3].Success ? type.Groups[3].Value : "0") : null,
                        r.GetInt64(2) == 0 && r.GetInt64(3) == 0 ? "YES" : "NO",
                    });
                }
            }
        }
        else return null;
        Results.WriteTable(columns, rows, w);
        return rows.Count;
    }

    static List<(string Name, bool IsView)> Objects(SqliteConnection db)
    {
        var list = new List<(string, bool)>();
        using var cmd = db.CreateCommand();
        cmd.CommandText = "SELECT name, type FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%'";
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add((r.GetString(0), r.GetString(1) == "view"));
        return list;
    }

    static object Scalar(SqliteConnection db, string sql)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        return cmd.ExecuteScalar();
    }
}
