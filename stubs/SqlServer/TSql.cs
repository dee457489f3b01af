/*
 * Stand-in for SQL Server: the T-SQL the program's own statements use, turned into SQLite. Only
 * that: everything else goes to SQLite as it is.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public static class TSql
{
    /// <summary>Splits a batch at the semicolons outside strings, names and comments.</summary>
    public static List<string> Split(string sql)
    {
        var parts = new List<string>();
        var current = new StringBuilder();
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            char close = c == '\'' ? '\'' : c == '[' ? ']' : c == '"' ? '"' : '\0';
            if (close != '\0')
            {
                int end = sql.IndexOf(close, i + 1);
                while (end >= 0 && end + 1 < sql.Length && sql[end + 1] == close) end = sql.IndexOf(close, end + 2);
                end = end < 0 ? sql.Length - 1 : end;
                current.Append(sql, i, end - i + 1);
                i = end;
            }
            else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                int end = sql.IndexOf('\n', i);
                i = end < 0 ? sql.Length - 1 : end;
                current.Append(' ');
            }
            else if (c == ';')
            {
                parts.Add(current.ToString());
                current.Clear();
            }
            else current.Append(c);
        }
        parts.Add(current.ToString());
        return parts.Where(p => p.Trim().Length > 0).ToList();
    }

    public static string Translate(string statement)
    {
        string sql = Regex.Replace(statement,
            @"\bIF\s+OBJECT_ID\s*\(\s*N?'[^']*'\s*,\s*N?'U'\s*\)\s+IS\s+NULL\s+CREATE\s+TABLE\b",
            "CREATE TABLE IF NOT EXISTS", RegexOptions.IgnoreCase);

        // Code and string literals, in turn; only the code is rewritten.
        var pieces = Regex.Split(sql, @"('(?:[^']|'')*')");
        for (int i = 0; i < pieces.Length; i += 2)
        {
            string code = pieces[i];
            code = Regex.Replace(code, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+(NOT\s+NULL\s+)?(CONSTRAINT\s+\w+\s+)?PRIMARY\s+KEY",
                "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\bCONSTRAINT\s+\w+\s+(?=DEFAULT\b)", "", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\bGETDATE\s*\(\s*\)", "datetime('now', 'localtime')", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"(\[dbo\]|\bdbo)\s*\.\s*", "", RegexOptions.IgnoreCase);
            if (i + 1 < pieces.Length) code = Regex.Replace(code, @"(?<![\w\]])N$", "");
            // + next to a string literal joins strings.
            if (i > 0) code = Regex.Replace(code, @"^(\s*)\+", "$1||");
            if (i + 1 < pieces.Length) code = Regex.Replace(code, @"\+(\s*)$", "||$1");
            pieces[i] = code;
        }
        sql = string.Concat(pieces);

        // TOP is rewritten only at the very start of a statement, with LIMIT appended at its end;
        // a TOP anywhere else reaches SQLite unchanged.
        var top = Regex.Match(sql, @"^\s*SELECT\s+(DISTINCT\s+)?TOP\s*(?:\(\s*(\d+)\s*\)|(\d+))", RegexOptions.IgnoreCase);
        if (top.Success)
            sql = "SELECT " + top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[2].Value + top.Groups[3].Value;
        return sql;
    }
}
