using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace RalneRa
{
    /// <summary>
    /// Decides whether a SQL string is safe for a READ-ONLY assistant.
    ///
    /// THIS IS THE SECURITY BOUNDARY between "the AI can talk" and "the
    /// AI can change or leak things". The system prompt asks politely;
    /// this enforces.
    ///
    /// Check(sql):
    ///   Lets a query through ONLY when all of these hold:
    ///     - A SINGLE statement. Anything after a semicolon is refused,
    ///       which is what stops "SELECT 1; DROP TABLE x".
    ///     - Starts with SELECT (after optional whitespace/comments) or
    ///       with a CTE ("WITH").
    ///     - Contains no write/DDL/exec keyword: INSERT, UPDATE, DELETE,
    ///       MERGE, DROP, ALTER, CREATE, TRUNCATE, EXEC, GRANT, REVOKE,
    ///       OPENROWSET, BULK ... Checked as WHOLE WORDS on the text with
    ///       string literals, comments and quoted identifiers taken out,
    ///       so a column that merely CONTAINS one of those letters
    ///       ("updated_at") is not refused, while a real UPDATE statement is.
    ///     - Never touches the system catalogue or an attached database:
    ///       no three-part names and no sys.*, xp_*, sp_* or fn_*
    ///       references.
    ///     - Names no blocked table and no sensitive column.
    ///
    /// IsAllowedTable(name) / IsSensitiveColumn(name):
    ///   This is a DATA-EXPOSURE boundary, not a write boundary. It stops
    ///   the assistant reading the tables that hold logins and settings,
    ///   and columns that hold passwords, keys or bank/card details.
    ///     - Blocked tables: Users, UsersNew, UserSignatures, UserEmails,
    ///       BranchConnections, Parameters, plus any table whose name
    ///       contains config, password, credential, secret, token, apikey
    ///       or login.
    ///     - Sensitive columns: names matching the password, pin, secret,
    ///       token, key, connection string, salt, hash, bank account,
    ///       card number, cvv/cvc or signature patterns.
    /// </summary>
    public static class SqlGuard
    {
        /// <summary>Words that mean this is not a plain SELECT.</summary>
        private static readonly HashSet<string> ForbiddenWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "INSERT", "UPDATE", "DELETE", "MERGE", "DROP", "ALTER", "CREATE",
            "TRUNCATE", "EXEC", "EXECUTE", "GRANT", "REVOKE", "DENY",
            "BACKUP", "RESTORE", "DBCC", "SHUTDOWN", "KILL", "RECONFIGURE",
            "OPENROWSET", "OPENQUERY", "OPENDATASOURCE", "OPENXML", "BULK",
            "INTO", "WAITFOR", "USE", "DECLARE", "SET", "GO",
            "READTEXT", "WRITETEXT", "UPDATETEXT", "ENABLE", "DISABLE",
            "TRIGGER",
        };

        /// <summary>
        /// Tables whose contents must never be shown to the model even
        /// though they are ordinary application tables and a model could
        /// query them. A deny-list rather than an allow-list so the
        /// assistant keeps working on every new table instead of going
        /// mysteriously deaf.
        /// </summary>
        private static readonly HashSet<string> BlockedTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Users", "UsersNew", "UserSignatures", "UserEmails",
            "BranchConnections", "Parameters",
        };

        /// <summary>
        /// Catch tables this build did not know existed yet: anything whose
        /// name announces that it holds configuration, passwords,
        /// credentials or secrets.
        /// </summary>
        private static readonly Regex SensitiveTablePattern = new Regex(
            "(config|password|credential|secret|token|apikey|login)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Column names that hold passwords, keys, secrets, connection
        /// strings, bank or card details, or signatures.
        /// </summary>
        private static readonly Regex SensitiveColumnPattern = new Regex(
            "(pass(word|wd)?$|pwd|^pin$|pin(code|no|number)$|secret|token|(api|private|encryption|licen[cs]e)_?key|" +
            "conn(ection)?_?str|salt$|hash$|bankaccountnumber|accountnumberbank|" +
            "cardnumber|^cvv|^cvc|signature$)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Any identifier, bracketed, double-quoted, or plain, for
        /// scanning the statement for blocked names.
        /// </summary>
        private static readonly Regex IdentifierPattern = new Regex(
            @"\[(?:[^\]]|\]\])*\]|""[^""]*""|[A-Za-z_@#][A-Za-z0-9_@#$]*",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Things that look like a reference to ANOTHER database or to the
        /// system catalogue: a chain of three or more dotted names
        /// (otherdb.dbo.users), or some word dot word dot word.
        /// </summary>
        private static readonly Regex MultiPartName = new Regex(
            @"(\[[^\]]*\]|""[^""]*""|[A-Za-z_][A-Za-z0-9_]*)\s*\.\s*(\[[^\]]*\]|""[^""]*""|[A-Za-z_][A-Za-z0-9_]*)?" +
            @"\s*\.\s*(\[[^\]]*\]|""[^""]*""|[A-Za-z_][A-Za-z0-9_]*)",
            RegexOptions.CultureInvariant);

        /// <summary>sys.*, xp_*, sp_* and fn_*.</summary>
        private static readonly Regex SystemObject = new Regex(
            @"(^|[^A-Za-z0-9_])([\[""]?sys[\]""]?\s*\.|(xp|sp)_[A-Za-z0-9_]+|fn_[A-Za-z0-9_]+)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>True when a table's contents may be shown.</summary>
        public static bool IsAllowedTable(string name)
        {
            string bare = Unquote(name);
            return !BlockedTables.Contains(bare)
                && !SensitiveTablePattern.IsMatch(bare);
        }

        /// <summary>True when a column's values must not be shown.</summary>
        public static bool IsSensitiveColumn(string name)
        {
            return SensitiveColumnPattern.IsMatch(Unquote(name).Replace(" ", ""));
        }

        /// <summary>
        /// Full rejection reason, or null when the query is allowed.
        /// </summary>
        public static string Check(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return "The query is empty.";

            //Strip comments and string literals first so that a forbidden
            //word appearing inside '...' or after -- is judged correctly,
            //and so that "1; DROP" hidden in a literal cannot matter.
            string stripped = StripCommentsAndStrings(sql, out string commentError);
            if (commentError != null)
                return commentError;

            stripped = stripped.Trim();
            while (stripped.EndsWith(";", StringComparison.Ordinal))
                stripped = stripped.Substring(0, stripped.Length - 1).TrimEnd();

            if (stripped.IndexOf(';') >= 0)
                return "Only one statement is allowed: remove the semicolons.";

            //Removing bracketed/quoted identifiers before reading the first word
            //means that a table or column named [Update] (common in ERP schemas)
            //is not mistaken for an UPDATE statement.
            string shape = Regex.Replace(stripped, @"\[(?:[^\]]|\]\])*\]|""[^""]*""", " _ident_ ");

            //Must open with the first statement keyword.
            Match first = Regex.Match(shape, @"^\s*([A-Za-z]+)");
            string opener = first.Success ? first.Groups[1].Value : "";
            if (!opener.Equals("SELECT", StringComparison.OrdinalIgnoreCase) &&
                !opener.Equals("WITH",   StringComparison.OrdinalIgnoreCase))
            {
                return "Only SELECT queries (optionally starting with WITH) are allowed.";
            }

            //No write/DDL/exec words as whole words. Scanning the text with
            //quoted identifiers removed keeps [Update]-style names from
            //being flagged.
            foreach (Match m in Regex.Matches(shape, @"[A-Za-z_][A-Za-z0-9_]*"))
            {
                if (ForbiddenWords.Contains(m.Value))
                    return "The query contains '" + m.Value.ToUpperInvariant()
                         + "', which is not allowed. Only plain SELECT queries can run.";
            }

            if (SystemObject.IsMatch(stripped))
                return "System tables, system procedures and system functions cannot be queried.";

            if (MultiPartName.IsMatch(stripped))
                return "Only this company's database can be queried: use one- or two-part names such as dbo.InvoiceHeader.";

            foreach (Match m in IdentifierPattern.Matches(stripped))
            {
                string name = Unquote(m.Value);
                if (IsSensitiveColumn(name))
                    return "'" + name + "' holds passwords, keys or bank/card details and cannot be queried.";

                if (!IsAllowedTable(name))
                    return "'" + name + "' holds logins or system settings and cannot be queried.";
            }

            return null;
        }

        private static string Unquote(string name)
        {
            string bare = (name ?? "").Trim();
            if (bare.Length >= 2 &&
                ((bare[0] == '[' && bare[bare.Length - 1] == ']') ||
                 (bare[0] == '"' && bare[bare.Length - 1] == '"')))
            {
                bare = bare.Substring(1, bare.Length - 2).Replace("]]", "]");
            }
            return bare;
        }

        /// <summary>
        /// Replace line comments, block comments and string literals with
        /// harmless placeholders, keeping bracketed and quoted identifiers
        /// as they are, so the keyword scan only looks at real SQL text.
        /// </summary>
        internal static string StripCommentsAndStrings(string sql, out string error)
        {
            error = null;
            StringBuilder sb = new StringBuilder(sql.Length);
            int i = 0;
            while (i < sql.Length)
            {
                char c  = sql[i];
                char c2 = (i + 1 < sql.Length) ? sql[i + 1] : '\0';

                //-- line comment
                if (c == '-' && c2 == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    sb.Append(' ');
                    continue;
                }
                //block comment, nested comments allowed
                if (c == '/' && c2 == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (i + 1 < sql.Length && sql[i] == '/' && sql[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < sql.Length && sql[i] == '*' && sql[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (depth > 0 && i < sql.Length);
                    if (depth > 0) { error = "The query has an unclosed /* comment."; return null; }
                    sb.Append(' ');
                    continue;
                }
                //string literal ' ... ' with '' escape
                if (c == '\'')
                {
                    i++;
                    bool closed = false;
                    while (i < sql.Length)
                    {
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == '\'') { i += 2; continue; }
                            closed = true;
                            i++;
                            break;
                        }
                        i++;
                    }
                    if (!closed) { error = "The query has an unclosed string (')."; return null; }
                    sb.Append("''");
                    continue;
                }
                //[bracketed] or "quoted" identifier: keep the name, it is
                //the bit we need to judge.
                if (c == '[' || c == '"')
                {
                    char close = (c == '[') ? ']' : '"';
                    int start = i;
                    i++;
                    bool closed = false;
                    while (i < sql.Length)
                    {
                        if (sql[i] == close)
                        {
                            if (close == ']' && i + 1 < sql.Length && sql[i + 1] == ']') { i += 2; continue; }
                            closed = true;
                            i++;
                            break;
                        }
                        i++;
                    }
                    if (!closed) { error = "The query has an unclosed " + c + " identifier."; return null; }
                    sb.Append(sql, start, i - start);
                    continue;
                }
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }
    }
}
