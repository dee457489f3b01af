/*
 * Gives the AI read-only views of the main database, all returned as text capped at
 * MaxToolOutputChars. ListTables and DescribeTable read catalogue views and drop any table
 * SqlGuard does not allow. RunQuery checks AI-written SQL with SqlGuard.Check, then hands it to
 * Execute, which DescribeTable also uses for sample rows. Execute runs every statement inside a
 * transaction that is rolled back and leaves sensitive columns out of the DataTable. FormatRows
 * and FormatValue then flatten a QueryResult into tab-separated lines, cutting long cells and long
 * output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using FeroxDataLib;

namespace RalneRa
{
    /// <summary>
    /// Execute fills this object: the rows it kept, whether more rows existed, and the names of the
    /// columns it left out.
    /// </summary>
    public sealed class QueryResult
    {
        public DataTable Table { get; set; }
        /// <summary>True when there were more rows than the caller asked for.</summary>
        public bool Truncated { get; set; }
        /// <summary>Names of the columns that were left out of the result.</summary>
        public List<string> HiddenColumns { get; } = new List<string>();
    }

    /// <summary>The tools the AI uses to read the database. Every query runs in a transaction
    /// that is always rolled back, and sensitive columns never reach the result.</summary>
    public static class DataTools
    {
        /// <summary>Rows returned by run_query.</summary>
        public const int AssistantRowLimit = 200;

        /// <summary>
        /// Applied to every command here, so a slow query fails after a minute instead of holding
        /// the caller.
        /// </summary>
        private const int CommandTimeoutSeconds = 60;
        private const int MaxCellLength = 200;
        private const int MaxToolOutputChars = 40000;

        /// <summary>Tables and views with, in their name, the given text. An empty filter lists
        /// them all. Names and row counts only: no rows are read.</summary>
        public static string ListTables(string nameContains)
        {
            var names = new List<string>();
            int hidden = 0;

            // Row counts are summed from sys.partitions with index_id 0 (heap) or 1 (clustered
            // index), so each row is counted once; the count is approximate, hence the "~". A view
            // has no partitions, so its sum is NULL and no count is shown.
            var sql = "SELECT s.name, o.name, CASE o.type WHEN 'V' THEN 'view' ELSE 'table' END, " +
                      "       (SELECT SUM(p.rows) FROM sys.partitions p WHERE p.object_id = o.object_id AND p.index_id IN (0, 1)) " +
                      "FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id " +
                      "WHERE o.type IN ('U', 'V') AND o.is_ms_shipped = 0 " +
                      "  AND (@filter = N'' OR o.name LIKE N'%' + @filter + N'%') " +
                      "ORDER BY o.name";

            using (var conn = new SqlConnection(DbConfig.MainConnectionString))
            using (var cmd = new SqlCommand(sql, conn) { CommandTimeout = CommandTimeoutSeconds })
            {
                // An empty or whitespace filter becomes N'', which the WHERE clause treats as
                // "list everything".
                cmd.Parameters.Add(new SqlParameter("@filter", SqlDbType.NVarChar, 128) { Value = (nameContains ?? "").Trim() });
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var schema = reader.GetString(0);
                        var name = reader.GetString(1);
                        var kind = reader.GetString(2);

                        // Disallowed tables are counted, not named, so the reply can say that some
                        // exist without revealing them.
                        if (!SqlGuard.IsAllowedTable(name)) { hidden++; continue; }

                        // For example, 1234567 rows gives ", ~1,234,567 rows" whatever the machine
                        // culture is.
                        var rows = reader.IsDBNull(3) ? "" : ", ~" + Convert.ToInt64(reader.GetValue(3)).ToString("N0", CultureInfo.InvariantCulture) + " rows";
                        names.Add(schema + "." + name + " (" + kind + rows + ")");
                    }
                }
            }

            if (names.Count == 0)
                return string.IsNullOrWhiteSpace(nameContains) ? "No tables were found."
                                                               : "No tables or views have '" + nameContains + "' in their name.";

            var sb = new StringBuilder();
            sb.AppendLine(names.Count + " tables/views:");
            foreach (var n in names) sb.AppendLine(n);
            if (hidden > 0)
                sb.AppendLine("(" + hidden + " tables holding logins or system settings are hidden.)");
            return Limit(sb.ToString());
        }

        /// <summary>Columns and types of one table or view, read from INFORMATION_SCHEMA, plus up to
        /// three sample rows. Sensitive columns are only named, never read.</summary>
        public static string DescribeTable(string table)
        {
            string schema, name;
            // "dbo.InvoiceHeader" gives schema "dbo" and name "InvoiceHeader"; a bare
            // "InvoiceHeader" gives an empty schema, which matches any schema below.
            SplitName(table, out schema, out name);
            if (string.IsNullOrEmpty(name))
                return "Give the table name, for example InvoiceHeader or dbo.InvoiceHeader.";
            if (!SqlGuard.IsAllowedTable(name))
                return "'" + name + "' holds logins or system settings and cannot be used.";

            var readable = new List<string>();
            var lines = new List<string>();
            var hiddenColumns = new List<string>();
            string foundSchema = null;
            string foundTable = null;

            const string columnsSql =
                "SELECT c.TABLE_SCHEMA, c.TABLE_NAME, c.COLUMN_NAME, c.DATA_TYPE, c.CHARACTER_MAXIMUM_LENGTH, " +
                "       c.NUMERIC_PRECISION, c.NUMERIC_SCALE, c.IS_NULLABLE " +
                "FROM INFORMATION_SCHEMA.COLUMNS c " +
                "WHERE c.TABLE_NAME = @name AND (@schema = N'' OR c.TABLE_SCHEMA = @schema) " +
                "ORDER BY c.TABLE_SCHEMA, c.ORDINAL_POSITION";

            using (var conn = new SqlConnection(DbConfig.MainConnectionString))
            using (var cmd = new SqlCommand(columnsSql, conn) { CommandTimeout = CommandTimeoutSeconds })
            {
                cmd.Parameters.Add(new SqlParameter("@name", SqlDbType.NVarChar, 128) { Value = name });
                cmd.Parameters.Add(new SqlParameter("@schema", SqlDbType.NVarChar, 128) { Value = schema ?? "" });
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var rowSchema = reader.GetString(0);
                        var rowTable = reader.GetString(1);
                        // With no schema given, the same table name can exist in several schemas.
                        // Rows arrive ordered by schema, so the first schema seen wins and columns
                        // from the other schemas are skipped.
                        if (foundSchema == null) { foundSchema = rowSchema; foundTable = rowTable; }
                        else if (rowSchema != foundSchema) continue;

                        var column = reader.GetString(2);
                        // Sensitive columns are only listed by name and are left out of the sample
                        // query, so their values are never read.
                        if (SqlGuard.IsSensitiveColumn(column)) { hiddenColumns.Add(column); continue; }

                        var type = reader.GetString(3);
                        if (!reader.IsDBNull(4))
                        {
                            var length = Convert.ToInt32(reader.GetValue(4));
                            // INFORMATION_SCHEMA reports -1 for max types, so nvarchar with -1
                            // becomes "nvarchar(max)" and with 50 becomes "nvarchar(50)".
                            type += "(" + (length < 0 ? "max" : length.ToString(CultureInfo.InvariantCulture)) + ")";
                        }
                        else if (type == "decimal" || type == "numeric")
                        {
                            // For example, precision 18 and scale 2 give "decimal(18,2)"; a
                            // nullable column also gets " null" appended.
                            if (!reader.IsDBNull(5))
                                type += "(" + reader.GetValue(5) + "," + reader.GetValue(6) + ")";
                        }
                        if (reader.GetString(7) == "YES") type += " null";

                        readable.Add(column);
                        lines.Add(column + " " + type);
                    }
                }
            }

            // foundTable stays null only when no column row came back for this name and schema.
            if (foundTable == null)
                return "There is no table or view called '" + table + "'. Use list_tables to find the right name.";

            var sb = new StringBuilder();
            sb.AppendLine(foundSchema + "." + foundTable + " columns:");
            foreach (var line in lines) sb.AppendLine("  " + line);
            if (hiddenColumns.Count > 0)
                sb.AppendLine("Hidden (passwords, keys or bank/card details): " + string.Join(", ", hiddenColumns));

            if (readable.Count > 0)
            {
                // The statement is built from names read from the catalogue, passed through Quote.
                // It runs through Execute, so it gets the same rollback and column hiding as AI
                // queries.
                var sampleSql = "SELECT TOP (3) " + string.Join(", ", readable.Select(Quote)) +
                                " FROM " + Quote(foundSchema) + "." + Quote(foundTable);
                try
                {
                    var sample = Execute(sampleSql, 3);
                    sb.AppendLine();
                    sb.AppendLine("Sample rows:");
                    sb.Append(FormatRows(sample, 3));
                }
                catch (SqlException ex)
                {
                    // A failed sample is reported inside the text, so the column list is still
                    // returned.
                    sb.AppendLine("(Sample rows could not be read: " + ex.Message + ")");
                }
            }
            return Limit(sb.ToString());
        }

        /// <summary>Runs the AI's SELECT after SqlGuard has checked it. For run_query and show_results only.</summary>
        public static QueryResult RunQuery(string sql, int maxRows)
        {
            var problem = SqlGuard.Check(sql);
            // SqlGuard.Check returns null when the SQL is acceptable; otherwise its message
            // becomes the exception text.
            if (problem != null) throw new InvalidOperationException(problem);
            return Execute(sql, maxRows);
        }

        /// <summary>Renders a result as tab-separated text, the shape Claude reads.</summary>
        public static string FormatRows(QueryResult result, int maxRows)
        {
            var table = result.Table;
            var sb = new StringBuilder();
            // A statement that returns no result set leaves the table with no columns.
            if (table.Columns.Count == 0) return "(no columns)" + Environment.NewLine;

            sb.AppendLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            int rows = 0;
            foreach (DataRow row in table.Rows)
            {
                if (rows >= maxRows) break;
                sb.AppendLine(string.Join("\t", row.ItemArray.Select(FormatValue)));
                rows++;
                // Stops adding rows once the text passes the output cap; Limit below trims the
                // overflow.
                if (sb.Length > MaxToolOutputChars) break;
            }

            if (table.Rows.Count == 0) sb.AppendLine("(no rows)");
            else if (rows < table.Rows.Count || result.Truncated)
                sb.AppendLine("(showing " + rows + " of " + (result.Truncated ? "more than " : "") + table.Rows.Count + " rows - use TOP, GROUP BY or a narrower WHERE to see what matters)");
            if (result.HiddenColumns.Count > 0)
                sb.AppendLine("(hidden columns with passwords, keys or bank/card details: " + string.Join(", ", result.HiddenColumns) + ")");
            return Limit(sb.ToString());
        }

        internal static QueryResult Execute(string sql, int maxRows)
        {
            // Each call opens its own connection, so nothing is shared between tool calls.
            var result = new QueryResult { Table = new DataTable("Result") };

            using (var conn = new SqlConnection(DbConfig.MainConnectionString))
            {
                conn.Open();
                // The transaction is always rolled back, so nothing the query does is kept.
                using (var tx = conn.BeginTransaction(IsolationLevel.ReadUncommitted))
                try
                {
                    using (var cmd = new SqlCommand(sql, conn, tx) { CommandTimeout = CommandTimeoutSeconds })
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Banking and login columns are never placed in the result table, so the AI
                        // cannot see or repeat their values. The NAME of a banking column is still
                        // shown, to say the column was there and was left out.
                        var kept = new List<int>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Unnamed expressions such as COUNT(*) have an empty name, so the
                            // third column becomes "Column3".
                            var foundName = string.IsNullOrWhiteSpace(reader.GetName(i)) ? "Column" + (i + 1) : reader.GetName(i);
                            if (SqlGuard.IsSensitiveColumn(foundName)) { result.HiddenColumns.Add(foundName); continue; }

                            var uniqueName = foundName;
                            // DataTable needs distinct column names: three columns named "Id"
                            // become "Id", "Id2" and "Id3".
                            for (int suffix = 2; result.Table.Columns.Contains(uniqueName); suffix++)
                                uniqueName = foundName + suffix;

                            var type = reader.GetFieldType(i);
                            // Binary columns become string columns because their values are
                            // replaced by a placeholder below.
                            if (type == typeof(byte[]) || type == null) type = typeof(string);

                            result.Table.Columns.Add(uniqueName, type);
                            kept.Add(i);
                        }

                        while (reader.Read())
                        {
                            // The loop reads one row past the limit to learn that more exist. With
                            // maxRows 3, the fourth Read sets Truncated, and Cancel stops the
                            // server from sending the rest before the reader is disposed.
                            if (result.Table.Rows.Count >= maxRows)
                            {
                                result.Truncated = true;
                                cmd.Cancel();
                                break;
                            }

                            // Only the indexes in kept are copied, so hidden columns never reach
                            // the table and each value lines up with its added column.
                            var values = new object[kept.Count];
                            for (int i = 0; i < kept.Count; i++)
                            {
                                var value = reader.GetValue(kept[i]);
                                values[i] = value is byte[] ? "(binary data)" : value;
                            }
                            result.Table.Rows.Add(values);
                        }
                    }
                }
                finally
                {
                    // The rollback runs whether or not the read succeeded; its own errors are
                    // swallowed so they do not replace the query's exception.
                    try { tx.Rollback(); } catch (InvalidOperationException) { } catch (SqlException) { }
                }
            }

            return result;
        }

        private static string FormatValue(object v)
        {
            if (v == null || v is DBNull) return "NULL";
            string text;
            // Dates with a zero time show only the date; other values show the time down to the
            // minute, in one fixed format on every machine.
            if (v is DateTime dt) text = dt.TimeOfDay == TimeSpan.Zero ? dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : dt.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            else if (v is IFormattable f) text = f.ToString(null, CultureInfo.InvariantCulture);
            else text = v.ToString();

            // Tabs and line breaks would split a cell across columns or rows in the tab-separated
            // output, so they become spaces.
            text = text.Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");
            // A 250-character cell becomes its first 200 characters followed by "…".
            return text.Length <= MaxCellLength ? text : text.Substring(0, MaxCellLength) + "…";
        }

        private static string Limit(string text)
        {
            // Text over 40000 characters is cut at 40000, with a note telling the AI to narrow its
            // query.
            if (text.Length > MaxToolOutputChars)
                return text.Substring(0, MaxToolOutputChars) + Environment.NewLine + "(output cut short - narrow the query)";
            return text;
        }

        private static void SplitName(string table, out string schema, out string name)
        {
            var t = (table ?? "").Trim();
            int dot = t.LastIndexOf('.');
            // The split is at the last dot, so ".X" gives an empty schema and name "X", and
            // "[dbo].[A]]B]" gives "dbo" and "A]B".
            schema = dot > 0 ? Unbracket(t.Substring(0, dot)) : "";
            name = Unbracket(dot >= 0 ? t.Substring(dot + 1) : t);
        }

        /// <summary>Removes the brackets around a quoted identifier.</summary>
        private static string Unbracket(string s)
        {
            s = (s ?? "").Trim();
            if (s.StartsWith("[", StringComparison.Ordinal) && s.EndsWith("]", StringComparison.Ordinal) && s.Length >= 2)
                s = s.Substring(1, s.Length - 2).Replace("]]", "]");
            return s;
        }

        private static string Quote(string identifier)
        {
            // Doubling "]" keeps a name such as A]B from closing the brackets early: it becomes
            // "[A]]B]".
            return "[" + identifier.Replace("]", "]]") + "]";
        }
    }
}
