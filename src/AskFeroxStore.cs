/*
 * Keeps staff-written rules and saved questions in two tables of the main database, creating them
 * on demand. Every public method first calls EnsureTables, which runs the create script at most
 * once per connection string under a lock. Each method then sends one parameterised command
 * through Execute, Scalar or Read, and each of those opens and closes its own connection from
 * DbConfig.MainConnectionString. Incoming text passes through Clean, which rejects empty input and
 * cuts it to the column width. User stamps the current session name, cut to 50 characters. The two
 * small classes are the row shapes that Read fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using FeroxDataLib;

namespace RalneRa
{
    /// <summary>A standing instruction for Ask Ferox.</summary>
    public sealed class AskFeroxRule
    {
        public int ID { get; set; }
        public string RuleText { get; set; }
        public bool Active { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ChangedBy { get; set; }
        public DateTime? ChangedOn { get; set; }
    }

    /// <summary>A question saved for reuse.</summary>
    public sealed class AskFeroxSavedQuestion
    {
        public int ID { get; set; }
        public string Question { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }

        /// <summary>Shows the question text.</summary>
        public override string ToString() { return Question; }
    }

    /// <summary>
    /// Reading and writing dbo.AskFeroxRules and dbo.AskFeroxSavedQuestions.
    /// The tables are created the first time they are needed.
    /// </summary>
    public static class AskFeroxStore
    {
        /// <summary>
        /// These match the nvarchar(1000) columns in CreateTablesSql. Clean cuts text to these
        /// lengths, so an insert never exceeds its column.
        /// </summary>
        public const int MaxRuleLength = 1000;
        public const int MaxQuestionLength = 1000;

        private static readonly object Sync = new object();
        /// <summary>
        /// Holds the connection string the tables were last checked for. It is null until the first
        /// check and is read and written only inside the lock on Sync.
        /// </summary>
        private static string _ensuredFor;

        /// <summary>
        /// Each CREATE is guarded by OBJECT_ID, so running the script against a database that
        /// already has the tables does nothing. Active and CreatedOn take defaults, and ChangedBy
        /// and ChangedOn stay null until UpdateRule sets them.
        /// </summary>
        private const string CreateTablesSql =
            "IF OBJECT_ID(N'dbo.AskFeroxRules', N'U') IS NULL CREATE TABLE dbo.AskFeroxRules ("
            + " ID int IDENTITY(1,1) NOT NULL CONSTRAINT PK_AskFeroxRules PRIMARY KEY,"
            + " RuleText nvarchar(1000) NOT NULL,"
            + " Active bit NOT NULL CONSTRAINT DF_AskFeroxRules_Active DEFAULT (1),"
            + " CreatedBy nvarchar(50) NULL,"
            + " CreatedOn datetime NOT NULL CONSTRAINT DF_AskFeroxRules_CreatedOn DEFAULT (GETDATE()),"
            + " ChangedBy nvarchar(50) NULL,"
            + " ChangedOn datetime NULL);"
            + "IF OBJECT_ID(N'dbo.AskFeroxSavedQuestions', N'U') IS NULL CREATE TABLE dbo.AskFeroxSavedQuestions ("
            + " ID int IDENTITY(1,1) NOT NULL CONSTRAINT PK_AskFeroxSavedQuestions PRIMARY KEY,"
            + " Question nvarchar(1000) NOT NULL,"
            + " CreatedBy nvarchar(50) NULL,"
            + " CreatedOn datetime NOT NULL CONSTRAINT DF_AskFeroxSavedQuestions_CreatedOn DEFAULT (GETDATE()));";

        /// <summary>Creates the two tables if they are not there yet.</summary>
        public static void EnsureTables()
        {
            // Per connection string, so switching databases still gets the
            // tables in the right place.
            string connection = DbConfig.MainConnectionString;
            lock (Sync)
            {
                // Only the last connection checked is remembered, so moving from database A to B
                // and back to A runs the script again for A. This does no harm because the script
                // is guarded.
                if (_ensuredFor == connection)
                {
                    return;
                }
                Execute(CreateTablesSql);
                // This is set only after the script succeeds, so if the script throws, the next
                // call tries again.
                _ensuredFor = connection;
            }
        }

        public static List<AskFeroxRule> GetRules(bool activeOnly)
        {
            EnsureTables();
            List<AskFeroxRule> rules = new List<AskFeroxRule>();
            // Rows come back in ID order, which is the order they were added; RulesBlock keeps
            // that order when it lists rules and applies its cap. A null CreatedBy becomes an
            // empty string, while a null ChangedBy stays null.
            Read(
                "SELECT ID, RuleText, Active, CreatedBy, CreatedOn, ChangedBy, ChangedOn"
                + " FROM dbo.AskFeroxRules" + (activeOnly ? " WHERE Active = 1" : "") + " ORDER BY ID",
                r => rules.Add(new AskFeroxRule
                {
                    ID = r.GetInt32(0),
                    RuleText = r.GetString(1),
                    Active = r.GetBoolean(2),
                    CreatedBy = r.IsDBNull(3) ? "" : r.GetString(3),
                    CreatedOn = r.GetDateTime(4),
                    ChangedBy = r.IsDBNull(5) ? null : r.GetString(5),
                    ChangedOn = r.IsDBNull(6) ? (DateTime?)null : r.GetDateTime(6),
                }));
            return rules;
        }

        public static int AddRule(string ruleText)
        {
            EnsureTables();
            // The INSERT and SCOPE_IDENTITY run in one batch, so the ID returned belongs to the
            // row just inserted and not to a row inserted by another session.
            object id = Scalar(
                "INSERT INTO dbo.AskFeroxRules (RuleText, Active, CreatedBy)"
                + " VALUES (@text, 1, @user); SELECT CAST(SCOPE_IDENTITY() AS int);",
                Text("@text", Clean(ruleText, MaxRuleLength)),
                Text("@user", User()));
            return Convert.ToInt32(id);
        }

        public static void UpdateRule(int id, string ruleText, bool active)
        {
            EnsureTables();
            // ChangedBy and a server-time ChangedOn are set on every save. An ID that no longer
            // exists updates nothing and raises no error.
            Execute(
                "UPDATE dbo.AskFeroxRules SET RuleText = @text, Active = @active,"
                + " ChangedBy = @user, ChangedOn = GETDATE() WHERE ID = @id",
                Text("@text", Clean(ruleText, MaxRuleLength)),
                new SqlParameter("@active", SqlDbType.Bit) { Value = active },
                Text("@user", User()),
                new SqlParameter("@id", SqlDbType.Int) { Value = id });
        }

        public static void DeleteRule(int id)
        {
            EnsureTables();
            // Deleting an ID that is not there affects no rows and is not reported.
            Execute("DELETE FROM dbo.AskFeroxRules WHERE ID = @id",
                new SqlParameter("@id", SqlDbType.Int) { Value = id });
        }

        // ── Saved questions ─────────────────────────────────────────────

        public static List<AskFeroxSavedQuestion> GetSavedQuestions()
        {
            EnsureTables();
            List<AskFeroxSavedQuestion> questions = new List<AskFeroxSavedQuestion>();
            // Questions are sorted by their text, so the list reads alphabetically under the
            // database collation.
            Read(
                "SELECT ID, Question, CreatedBy, CreatedOn"
                + " FROM dbo.AskFeroxSavedQuestions ORDER BY Question",
                r => questions.Add(new AskFeroxSavedQuestion
                {
                    ID = r.GetInt32(0),
                    Question = r.GetString(1),
                    CreatedBy = r.IsDBNull(2) ? "" : r.GetString(2),
                    CreatedOn = r.GetDateTime(3),
                }));
            return questions;
        }

        /// <summary>Saves the question, unless the same wording is already there.</summary>
        public static int SaveQuestion(string question)
        {
            EnsureTables();
            string text = Clean(question, MaxQuestionLength);
            // The lookup uses the cleaned text, so extra spaces at either end and characters past
            // the 1000th do not create a second copy. Whether a difference only in letter case
            // counts as new wording depends on the column collation.
            object existing = Scalar(
                "SELECT TOP (1) ID FROM dbo.AskFeroxSavedQuestions WHERE Question = @q",
                Text("@q", text));
            // ExecuteScalar returns null when no row matches. When a row does match, its ID is
            // returned and nothing is inserted.
            if (existing != null && existing != DBNull.Value)
            {
                return Convert.ToInt32(existing);
            }
            object id = Scalar(
                "INSERT INTO dbo.AskFeroxSavedQuestions (Question, CreatedBy)"
                + " VALUES (@q, @user); SELECT CAST(SCOPE_IDENTITY() AS int);",
                Text("@q", text),
                Text("@user", User()));
            return Convert.ToInt32(id);
        }

        public static void DeleteSavedQuestion(int id)
        {
            EnsureTables();
            Execute("DELETE FROM dbo.AskFeroxSavedQuestions WHERE ID = @id",
                new SqlParameter("@id", SqlDbType.Int) { Value = id });
        }

        // ── Helpers ─────────────────────────────────────────────────────

        private static string User()
        {
            string name = AppSession.UserName;
            // A blank name is stored as an empty string, and a longer name is cut to 50 characters
            // to fit the nvarchar(50) CreatedBy and ChangedBy columns.
            return string.IsNullOrWhiteSpace(name) ? "" : (name.Length > 50 ? name.Substring(0, 50) : name);
        }

        private static string Clean(string text, int maxLength)
        {
            // Null and whitespace-only input both throw ArgumentException, so callers must be
            // ready to catch it. For example "  abc  " is stored as "abc".
            text = (text ?? "").Trim();
            if (text.Length == 0)
            {
                throw new ArgumentException("The text is empty.");
            }
            return text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }

        private static SqlParameter Text(string name, string value)
        {
            // Every text parameter is declared as nvarchar sized MaxRuleLength, which equals
            // MaxQuestionLength, so one helper serves both tables and the user name.
            return new SqlParameter(name, SqlDbType.NVarChar, MaxRuleLength) { Value = value ?? "" };
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            // A connection is opened and disposed for every call, so no connection outlives the
            // command; SqlClient's connection pooling keeps this cheap.
            using (SqlConnection conn = new SqlConnection(DbConfig.MainConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        private static object Scalar(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(DbConfig.MainConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Read takes no parameters, so every query passed to it is fixed text. onRow receives the
        /// reader positioned on each row in turn and must copy values out, not keep the reader
        /// after the call.
        /// </summary>
        private static void Read(string sql, Action<SqlDataReader> onRow)
        {
            using (SqlConnection conn = new SqlConnection(DbConfig.MainConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        onRow(reader);
                    }
                }
            }
        }
    }
}
