using System;
using System.Data;
using System.Data.SqlClient;
using RalneRa;
using Xunit;

namespace Ferox.Tests
{
    /// <summary>DataTools against the SQL Server stand-in's sample company.</summary>
    public class DataToolsTests
    {
        [Fact]
        public void ListTablesCountsButHidesLoginAndSettingsTables()
        {
            // An empty filter lists every usable table with an approximate row count; login and
            // settings tables are left out and only counted in a closing note.
            string all = DataTools.ListTables("");
            Assert.Contains("dbo.InvoiceHeader (table, ~5 rows)", all);
            Assert.DoesNotContain("Users", all);
            Assert.DoesNotContain("Parameters", all);
            Assert.Contains("(2 tables holding logins or system settings are hidden.)", all);

            // The filter matches part of the name without regard to case: "invoice" finds exactly
            // InvoiceHeader and InvoiceLine.
            string invoices = DataTools.ListTables("invoice");
            Assert.StartsWith("2 tables/views:", invoices);
            Assert.Contains("dbo.InvoiceLine (table, ~6 rows)", invoices);
            Assert.Equal("No tables or views have 'zzz' in their name.", DataTools.ListTables("zzz"));
        }

        [Fact]
        public void DescribeTableListsColumnsHidesPasswordsAndShowsSamples()
        {
            // A lower-case name resolves to the table's own casing and schema.
            string invoice = DataTools.DescribeTable("dbo.invoiceheader");
            Assert.Contains("dbo.InvoiceHeader columns:", invoice);
            // A column that cannot be null has no suffix, so its line ends right after the type;
            // nullable columns end in " null".
            Assert.Contains("  InvoiceNumber nvarchar(20)" + Environment.NewLine, invoice);
            Assert.Contains("  Exclusive decimal(18,2) null", invoice);
            Assert.Contains("  InvoiceDate datetime null", invoice);
            Assert.Contains("Sample rows:", invoice);
            Assert.Contains("INV1001\t2026-11-03 09:15\tC001", invoice);

            string customer = DataTools.DescribeTable("Customer");
            Assert.Contains("Hidden (passwords, keys or bank/card details): WebPassword", customer);
            Assert.DoesNotContain("vw2026", customer);

            // Bracketed, schema-qualified names are unwrapped before the check, and a hidden table
            // gets a refusal instead of a description.
            Assert.Equal("'Users' holds logins or system settings and cannot be used.", DataTools.DescribeTable("[dbo].[Users]"));
            Assert.StartsWith("There is no table or view called 'Nope'.", DataTools.DescribeTable("Nope"));
        }

        [Fact]
        public void RunQueryTruncatesRefusesAndReportsDatabaseErrors()
        {
            // With a limit of 3, the table keeps exactly 3 rows and Truncated is set, so the total
            // is only reported as "more than 3".
            QueryResult result = DataTools.RunQuery("SELECT PartNumber FROM Inventory ORDER BY PartNumber", 3);
            Assert.Equal(3, result.Table.Rows.Count);
            Assert.True(result.Truncated);
            Assert.Contains("(showing 3 of more than 3 rows", DataTools.FormatRows(result, 200));

            var refused = Assert.Throws<InvalidOperationException>(() => DataTools.RunQuery("DELETE FROM Inventory", 10));
            Assert.Equal(SqlGuard.Check("DELETE FROM Inventory"), refused.Message);

            var error = Assert.Throws<SqlException>(() => DataTools.RunQuery("SELECT Nope FROM Inventory", 10));
            Assert.Contains("no such column: Nope", error.Message);
        }

        [Fact]
        public void ExecuteHidesSensitiveColumnsNamesUnnamedOnesAndRollsBack()
        {
            // The sensitive column is dropped from the table and named in HiddenColumns.
            QueryResult customers = DataTools.Execute("SELECT * FROM Customer", 10);
            Assert.Equal(new[] { "WebPassword" }, customers.HiddenColumns);
            Assert.False(customers.Table.Columns.Contains("WebPassword"));

            QueryResult count = DataTools.Execute("SELECT COUNT(*), MAX(Exclusive) AS Biggest FROM InvoiceHeader", 10);
            // A column with no name gets the DataTable default Column1, while the aliased one
            // keeps its alias.
            Assert.Equal("Column1", count.Table.Columns[0].ColumnName);
            Assert.Equal(5, count.Table.Rows[0][0]);

            // Execute rolls its work back: a later query still reads the original description.
            DataTools.Execute("UPDATE Inventory SET Description = 'changed' WHERE PartNumber = 'TENT-2P'", 1);
            QueryResult tent = DataTools.Execute("SELECT Description FROM Inventory WHERE PartNumber = 'TENT-2P'", 1);
            Assert.Equal("Two-person dome tent", tent.Table.Rows[0][0]);
        }

        [Fact]
        public void FormatRowsFlattensCellsForClaude()
        {
            var table = new DataTable();
            table.Columns.Add("When", typeof(DateTime));
            table.Columns.Add("Note", typeof(string));
            table.Columns.Add("Amount", typeof(decimal));
            // Row 1 has a date at midnight, a note with a tab and CR LF, and a decimal. Row 2 has
            // a time of day, a 250-character note and a null.
            table.Rows.Add(new DateTime(2026, 11, 3), "a\tb\r\nc", 1234.5m);
            table.Rows.Add(new DateTime(2026, 11, 3, 9, 15, 0), new string('x', 250), DBNull.Value);
            var result = new QueryResult { Table = table };
            result.HiddenColumns.Add("Password");

            // With a limit of 1, the output is the header, then row 1 with the midnight time
            // dropped and the decimal without trailing zeros. The tab, CR and LF each become a
            // space, so "a\tb\r\nc" turns into "a b  c". The truncation note and the hidden-column
            // note follow.
            string[] lines = DataTools.FormatRows(result, 1).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("When\tNote\tAmount", lines[0]);
            Assert.Equal("2026-11-03\ta b  c\t1234.5", lines[1]);
            Assert.StartsWith("(showing 1 of 2 rows", lines[2]);
            Assert.Equal("(hidden columns with passwords, keys or bank/card details: Password)", lines[3]);

            string both = DataTools.FormatRows(result, 5);
            // Row 2 keeps its time, cuts the note to 200 characters plus an ellipsis, and writes
            // the null as NULL; an empty clone gives "(no rows)".
            Assert.Contains("2026-11-03 09:15\t" + new string('x', 200) + "…\tNULL", both);
            Assert.Contains("(no rows)", DataTools.FormatRows(new QueryResult { Table = table.Clone() }, 5));
        }
    }
}
