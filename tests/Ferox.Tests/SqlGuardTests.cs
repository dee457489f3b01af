/*
 * Runs SqlGuard.Check on sample queries and checks the message it returns, or null when the query
 * may run, and also tests the IsAllowedTable and IsSensitiveColumn helpers. Many refused queries
 * sit beside a near miss that passes, so both sides of the rule are pinned.
 */
using RalneRa;
using Xunit;

namespace Ferox.Tests
{
    /// <summary>SqlGuard's rules, one family per test.</summary>
    public class SqlGuardTests
    {
        [Fact]
        public void OnlyOneStatementIsAllowed()
        {
            // A semicolon followed by another statement is refused. Trailing semicolons with only
            // blanks between them pass.
            Assert.Equal("Only one statement is allowed: remove the semicolons.", SqlGuard.Check("SELECT 1; DROP TABLE Inventory"));
            Assert.Null(SqlGuard.Check("SELECT 1 AS One;  ;"));
            // A semicolon inside a string literal is not a separator.
            Assert.Null(SqlGuard.Check("SELECT ';' AS Semicolon"));
            Assert.Equal("The query is empty.", SqlGuard.Check("  "));
        }

        [Fact]
        public void TheQueryMustOpenWithSelectOrWith()
        {
            Assert.Equal("Only SELECT queries (optionally starting with WITH) are allowed.", SqlGuard.Check("EXEC sp_who"));
            // A bracketed [Update] is a name, not a keyword, yet the query still fails because it
            // does not open with SELECT or WITH.
            Assert.Equal("Only SELECT queries (optionally starting with WITH) are allowed.", SqlGuard.Check("[Update] SET a = 1"));
            // A leading block comment is skipped before the first keyword is read.
            Assert.Null(SqlGuard.Check("/* top sellers */ WITH t AS (SELECT PartNumber FROM InvoiceLine) SELECT PartNumber FROM t"));
        }

        [Fact]
        public void ForbiddenWordsCountOnlyAsWholeWordsOutsideStringsAndComments()
        {
            Assert.Equal("The query contains 'INTO', which is not allowed. Only plain SELECT queries can run.", SqlGuard.Check("SELECT a INTO #t FROM x"));
            // Matching ignores case: lowercase "waitfor" is reported as 'WAITFOR'.
            Assert.StartsWith("The query contains 'WAITFOR'", SqlGuard.Check("select 1 waitfor delay '0:0:5'"));
            // "updated_at" holds UPDATE only inside a longer word, "DELETE" sits in a string and
            // "DROP" in a line comment, so none of them count.
            Assert.Null(SqlGuard.Check("SELECT updated_at, 'DELETE me' AS note FROM x -- DROP it"));
        }

        [Fact]
        public void BracketedNamesLikeUpdateAreNotStatements()
        {
            Assert.Null(SqlGuard.Check("SELECT [Update], [Delete] FROM [Order]"));
            Assert.Null(SqlGuard.Check("SELECT \"Create\" FROM x"));
        }

        [Fact]
        public void SystemObjectsAreRefused()
        {
            const string refused = "System tables, system procedures and system functions cannot be queried.";
            Assert.Equal(refused, SqlGuard.Check("SELECT * FROM sys.tables"));
            // Brackets, double quotes and spaces around the dot do not hide the sys schema.
            Assert.Equal(refused, SqlGuard.Check("SELECT * FROM [sys] . objects"));
            Assert.Equal(refused, SqlGuard.Check("SELECT name FROM \"sys\".\"objects\""));
            Assert.Equal(refused, SqlGuard.Check("SELECT fn_virtualfilestats(1, 1)"));
            // A column that only starts with "sys" is allowed.
            Assert.Null(SqlGuard.Check("SELECT sysdate_col FROM x"));
        }

        [Fact]
        public void ThreePartNamesAreRefused()
        {
            Assert.Equal("Only this company's database can be queried: use one- or two-part names such as dbo.InvoiceHeader.",
                SqlGuard.Check("SELECT * FROM OtherDb.dbo.InvoiceHeader"));
            // An empty middle part, as in OtherDb..InvoiceHeader, still counts as a three-part
            // name.
            Assert.NotNull(SqlGuard.Check("SELECT * FROM OtherDb..InvoiceHeader"));
            Assert.NotNull(SqlGuard.Check("SELECT * FROM \"OtherDb\".\"dbo\".\"InvoiceHeader\""));
            // A two-part name with an alias passes.
            Assert.Null(SqlGuard.Check("SELECT h.InvoiceNumber FROM dbo.InvoiceHeader h"));
        }

        [Fact]
        public void LoginAndSettingsTablesAreBlocked()
        {
            Assert.Equal("'Users' holds logins or system settings and cannot be queried.", SqlGuard.Check("SELECT UserName FROM Users"));
            // dbo.[Parameters] is reported as 'Parameters', without schema or brackets.
            Assert.Equal("'Parameters' holds logins or system settings and cannot be queried.", SqlGuard.Check("SELECT * FROM dbo.[Parameters]"));
            Assert.False(SqlGuard.IsAllowedTable("[AppConfig]"));
            // UserLogins is refused as well as Users.
            Assert.False(SqlGuard.IsAllowedTable("UserLogins"));
            Assert.True(SqlGuard.IsAllowedTable("InvoiceHeader"));
        }

        [Fact]
        public void SensitiveColumnsAreBlocked()
        {
            Assert.Equal("'WebPassword' holds passwords, keys or bank/card details and cannot be queried.",
                SqlGuard.Check("SELECT WebPassword FROM Customer"));
            // Names in brackets with spaces, and names with underscores, are recognised.
            Assert.True(SqlGuard.IsSensitiveColumn("[Bank Account Number]"));
            Assert.True(SqlGuard.IsSensitiveColumn("PinCode"));
            Assert.True(SqlGuard.IsSensitiveColumn("api_key"));
            Assert.All(new[] { "PrivateKey", "[Encryption Key]", "licence_key" },
                column => Assert.NotNull(SqlGuard.Check("SELECT " + column + " FROM Branch")));
            // "Pinned" and "Passenger" pass, so a leading "Pin" or "Pass" alone does not make a
            // column sensitive.
            Assert.False(SqlGuard.IsSensitiveColumn("Pinned"));
            Assert.False(SqlGuard.IsSensitiveColumn("Passenger"));
        }

        [Fact]
        public void UnclosedCommentsStringsAndNamesAreRefused()
        {
            Assert.Equal("The query has an unclosed /* comment.", SqlGuard.Check("SELECT 1 /* a /* b */"));
            // The doubled quote is an escaped quote, so the string never closes.
            Assert.Equal("The query has an unclosed string (').", SqlGuard.Check("SELECT 'it''s"));
            Assert.Equal("The query has an unclosed [ identifier.", SqlGuard.Check("SELECT [Name FROM x"));
        }
    }
}
