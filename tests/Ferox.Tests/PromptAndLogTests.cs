/*
 * Checks the text the ask window builds and the log it writes. It covers the rules block, with its
 * one-line flattening and size cap, and the tool definitions read back as JSON. It also covers the
 * dated context line, filled from the database and AppSession.UserName, and the monthly log file.
 * Each test calls the static members directly and compares exact strings.
 */
using System;
using System.IO;
using System.Linq;
using FeroxDataLib;
using RalneRa;
using Xunit;

namespace Ferox.Tests
{
    /// <summary>AskFeroxPrompt's rules block and context note, and AskFeroxLog's entries.</summary>
    public class PromptAndLogTests
    {
        private static AskFeroxRule Rule(string text) { return new AskFeroxRule { RuleText = text }; }

        [Fact]
        public void RulesBlockFlattensEachRuleToOneLine()
        {
            // Both "\r" and "\n" become a space, so "out\r\ncancelled" turns into "out  cancelled"
            // with two spaces, and the outer spaces are trimmed.
            string block = AskFeroxPrompt.RulesBlock(new[] { Rule(" Leave out\r\ncancelled invoices. "), Rule("Branch means Warehouse.") });
            string[] lines = block.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "Company rules written by this company's staff (follow them):", "- Leave out  cancelled invoices.", "- Branch means Warehouse." }, lines);
            // With no rules there is no block at all, not an empty header.
            Assert.Null(AskFeroxPrompt.RulesBlock(new AskFeroxRule[0]));
        }

        [Fact]
        public void RulesBlockStopsAtTheFirstRuleOverTheCap()
        {
            // The 19000-character rule fits, but adding the 2000 more goes over the cap. "short"
            // is left out even though it alone would fit, so the block ends at the first rule that
            // does not fit.
            string block = AskFeroxPrompt.RulesBlock(new[] { Rule(new string('a', 19000)), Rule(new string('b', 2000)), Rule("short") });
            Assert.Contains(new string('a', 19000), block);
            // The header contains "by", so removing it leaves any remaining 'b' to come only from
            // the second rule.
            Assert.DoesNotContain("b", block.Replace("by", "").Replace("(follow", ""));
            Assert.DoesNotContain("short", block);
            // A lone rule of 20001 characters is already over the cap, so nothing is left and the
            // result is null.
            Assert.Null(AskFeroxPrompt.RulesBlock(new[] { Rule(new string('c', 20001)) }));
        }

        [Fact]
        public void ToolsOfferTheFourToolsTheSessionRunsWithTheirRequiredInputs()
        {
            var tools = AskFeroxPrompt.Tools.Select(t => t.Json).ToList();
            Assert.Equal(new[] { "list_tables", "describe_table", "run_query", "show_results" }, tools.Select(t => t.GetProperty("name").GetString()));
            // Reads the "required" array from the input schema of the tool at index i.
            string[] Required(int i) => tools[i].GetProperty("input_schema").GetProperty("required").EnumerateArray().Select(e => e.GetString()).ToArray();
            Assert.Empty(Required(0));
            Assert.Equal(new[] { "table" }, Required(1));
            Assert.Equal(new[] { "sql", "purpose" }, Required(2));
            Assert.Equal(new[] { "sql", "title" }, Required(3));
            // list_tables requires nothing but offers an optional string filter.
            Assert.Equal("string", tools[0].GetProperty("input_schema").GetProperty("properties").GetProperty("name_contains").GetProperty("type").GetString());
        }

        [Fact]
        public void ContextNamesTheCompanyBranchVatAndUserFromTheDatabase()
        {
            AppSession.UserName = "tester";
            string context = AskFeroxPrompt.Context();
            // The date uses the invariant culture, so day and month names stay English whatever
            // the machine's culture.
            Assert.StartsWith("Today is " + DateTime.Today.ToString("dddd d MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture), context);
            Assert.Contains("Company: Ralne Outdoor (Pty) Ltd. This branch's code: JHB. VAT rate: 15%. The user is tester.", context);
        }

        [Fact]
        public void LogWritesOneTabSeparatedLinePerEntry()
        {
            AskFeroxLog.Write("tester", "QUESTION", "line one\r\nline two");
            AskFeroxLog.Write("tester", "ANSWER", null);
            // The log starts a new file each month: the name carries the local year and month.
            string file = Path.Combine(AskFeroxLog.Folder, "AskFerox-" + DateTime.Now.ToString("yyyy-MM") + ".log");
            string[] all = File.ReadAllLines(file);
            // The file keeps earlier runs' entries too, so only its last two lines are checked.
            string[] last = all.Skip(all.Length - 2).ToArray();
            // Each line-break character inside the text becomes a space, as in the rules block.
            Assert.EndsWith("\ttester\tQUESTION\tline one  line two", last[0]);
            // A null text still writes the tab and an empty last field.
            Assert.EndsWith("\ttester\tANSWER\t", last[1]);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\t", last[0]);
        }
    }
}
