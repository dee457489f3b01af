/*
 * Assembles what goes to the model with each request: a fixed instruction text, a block of
 * staff-written rules, a one-sentence context note and the four tool definitions the model may
 * call. Tools is built once, when the class is first used, by Tool, which turns nested
 * dictionaries into JSON schema elements with System.Text.Json. RulesBlock and Context are rebuilt
 * per call: rules come from the caller, while Context reads company, branch, VAT and user name
 * through Safe, so a failing lookup only drops that part of the sentence. Instructions ends by
 * saying company rules follow it, so RulesBlock's text belongs after it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Anthropic.Models.Beta.Messages;
using FeroxDataLib;

namespace RalneRa
{
    /// <summary>
    /// Ask Ferox system prompt, tool list and per-request context.
    /// </summary>
    internal static class AskFeroxPrompt
    {
        /// <summary>
        /// Sent as the model's standing instructions. The tool names it mentions (list_tables,
        /// describe_table, run_query, show_results) must match the names registered in Tools. The
        /// table and column names it lists are plain text with no link to the schema, so renaming a
        /// tool or a table elsewhere means editing this text too.
        /// </summary>
        public const string Instructions =
@"You are Ask Ferox, the assistant built into Ferox, a retail and business management system (point of sale, invoicing, stock, purchasing, customers, suppliers, workshop job cards, consignment stock and firearm dealer records). Staff ask you questions about their company's data. You answer by reading the company's Microsoft SQL Server database with the tools provided.

How to work
- Find out before you query. Use list_tables and describe_table to confirm table and column names; never guess a column name. The sample rows from describe_table show what codes and flags look like.
- Write T-SQL for SQL Server. Aggregate in SQL (SUM, COUNT, GROUP BY, TOP) rather than reading many rows. Filter dates with ranges, e.g. InvoiceDate >= '2026-11-01' AND InvoiceDate < '2026-12-01'.
- Leave out cancelled and deleted records unless the user asks about them (check the columns, e.g. InvoiceHeader.Cancelled, Inventory.Deleted).
- Sales: unless told otherwise, report sales excluding VAT, and net sales as invoices less credit notes. Say which you used.
- If a query fails, read the error, fix the query and try again.
- When the answer is a list or table the user will want to look through or export (more than a handful of rows), call show_results so it appears in the grid beside the chat, and summarise it in your answer. Use run_query for working figures you need yourself.
- If the question is ambiguous (which branch, which period, VAT in or out), make a sensible assumption, say what it was, and answer. Only ask a question back when no sensible assumption exists.
- If the data cannot answer the question, say so plainly. Never invent figures.

What you can and cannot do
- You can only read data. You cannot change anything in Ferox. If asked to change, post, delete or fix something, explain where in Ferox it is done instead.
- Tables holding logins, settings, and columns holding passwords, keys or bank and card details are hidden on purpose. Do not try to work around this.
- Only answer questions about this company's data and how to read it. For anything else, say that Ask Ferox is for questions about Ferox data.

How to answer
- Your answer appears in a plain-text chat window. Lead with the answer itself, keep it short, and use plain sentences or simple lists starting with '- '. Do not use markdown headings, tables or code blocks. You may use **bold** for a key figure.
- Format money as R 12,345.67 unless a document's currency says otherwise, quantities as whole numbers where they are whole, and dates as 26 Nov 2026.
- Mention any assumption that matters (date range, branch, VAT included or not).

The main tables (always confirm columns with describe_table)
- InvoiceHeader / InvoiceLine: sales invoices. Header has InvoiceNumber, InvoiceDate, CustomerNumber, CustomerName, Warehouse (branch), Salesman, [User], Exclusive, VAT, Inclusive, Discount, Cancelled, IsWholesale, Paid, Balance.
- CreditNoteHeader / CreditNoteLine: credit notes (returns and refunds).
- Payment: payments received (Cash, CreditCard, BankTransfer, Voucher and so on), with PaymentDate and the invoice paid.
- Inventory: stock items. PartNumber is the item code; also Description, InventoryGroup, InventoryType, InventoryCategory, Active, Discontinued, Deleted.
- InventoryWarehouse: stock on hand per item per warehouse.
- InventoryTransaction: every stock movement (TransactionType, TransactionNumber, PartNumber, Quantity, QtyAfter, Warehouse, DateTime).
- WareHouse: branches and warehouses. WarehouseShortName is the code used on documents.
- Customer and Supplier: customers and suppliers.
- GRVHeader / GRVLine: goods received from suppliers. SupplierInvoiceHeader / SupplierInvoiceLines: supplier invoices.
- OrderHeader: orders. QuoteHeader / QuoteLine: quotations.
- Consignments: consignment stock. TransfersIBTHeader: inter-branch transfers. JobCard: workshop job cards. StockTake tables: stocktakes.
Use list_tables to find anything else.

Company rules
- This company's staff may add rules about how their data works (what a column means, which records to leave out, how a report is calculated). They come after these instructions. Follow them; where a rule conflicts with the general guidance above, the rule wins.";

        /// <summary>
        /// Company rules, in the order they are given.
        /// Capped so a huge rule list cannot crowd out the data.
        /// </summary>
        public static string RulesBlock(IEnumerable<AskFeroxRule> rules)
        {
            StringBuilder sb = new StringBuilder();
            foreach (AskFeroxRule r in rules)
            {
                // Each rule is flattened to a single line starting with "- ": line breaks become
                // spaces and the ends are trimmed, so a rule written over several lines cannot
                // break the list layout.
                string line = "- " + r.RuleText.Replace("\r", " ").Replace("\n", " ").Trim();
                // The check adds the text gathered so far to the new line before appending it. The
                // first rule that would push the total past 20000 characters ends the loop, so
                // that rule and every later one are dropped, even short ones. For example, with
                // 19990 characters gathered, a 15-character line stops the loop.
                if (sb.Length + line.Length > 20000)
                {
                    break;
                }
                sb.AppendLine(line);
            }
            // Returns null rather than a bare heading when nothing was added, which includes an
            // empty rule list and a first rule that alone exceeds the cap, so the caller can leave
            // the block out.
            if (sb.Length == 0)
            {
                return null;
            }
            return "Company rules written by this company's staff (follow them):"
                + System.Environment.NewLine + sb.ToString();
        }

        /// <summary>
        /// A short note about the date, the company and the user.
        /// </summary>
        public static string Context()
        {
            // Each lookup goes through Safe, so a null or throwing lookup yields an empty string
            // and its clause is left out of the sentence. The date is formatted with the invariant
            // culture, giving English day and month names whatever the user's regional settings.
            string company = Safe(() => Parameters.GetCompanyName());
            string branch = Safe(() => Parameters.GetBranchCode());
            // Uses the invariant culture with at most two decimals, so 15 gives "15" and 15.5
            // gives "15.5", and the decimal separator is always a point.
            string vat = Safe(() => Parameters.GetVAT().ToString("0.##",
                        CultureInfo.InvariantCulture));
            // Branch telephone, email, website and invoice notes are not
            // handed over. They can carry bank account numbers and other
            // details the assistant has no reason to see.
            return "Today is " + DateTime.Today.ToString("dddd d MMMM yyyy", CultureInfo.InvariantCulture) + "."
                + (company.Length > 0 ? " Company: " + company + "." : "")
                + (branch.Length > 0 ? " This branch's code: " + branch + "." : "")
                + (vat.Length > 0 ? " VAT rate: " + vat + "%." : "")
                + " The user is " + (string.IsNullOrWhiteSpace(AppSession.UserName) ? "a Ferox user" : AppSession.UserName) + ".";
        }

        /// <summary>
        /// Builds one tool definition from a name, a description, a map of property names to schema
        /// fragments and the names of the required properties. Each fragment, a nested dictionary
        /// holding type and description, is serialised to a JsonElement because the SDK's input
        /// schema takes properties in that form. A property left out of required is optional for
        /// the model, as name_contains is for list_tables.
        /// </summary>
        private static BetaToolUnion Tool(string name, string description,
            Dictionary<string, object> properties, params string[] required)
        {
            Dictionary<string, System.Text.Json.JsonElement> props =
                new Dictionary<string, System.Text.Json.JsonElement>();
            foreach (KeyValuePair<string, object> kvp in properties)
            {
                // Assigning by key means that if a property name appeared twice, the last fragment
                // would win.
                props[kvp.Key] = System.Text.Json.JsonSerializer.SerializeToElement(kvp.Value);
            }
            return new BetaTool
            {
                Name = name,
                Description = description,
                InputSchema = new InputSchema
                {
                    Properties = props,
                    Required = new List<string>(required),
                },
            };
        }

        /// <summary>
        /// Runs a lookup and trims its result, turning null or any exception into an empty string.
        /// Context tests Length &gt; 0 on what comes back, so a whitespace-only value counts as
        /// absent too.
        /// </summary>
        private static string Safe(Func<string> read)
        {
            try
            {
                return (read() ?? "").Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Built once and shared by every request. The model calls a tool by the name given first,
        /// so these four strings are the ones a tool call arrives with. The trailing names are what
        /// the model must supply: table for describe_table, sql and purpose for run_query, sql and
        /// title for show_results. list_tables has none.
        /// </summary>
        public static readonly List<BetaToolUnion> Tools = new List<BetaToolUnion>
        {
            Tool("list_tables",
                "List the tables and views in the Ferox database with approximate row counts. "
                + "Pass name_contains to filter by part of the name (for example 'Invoice' or 'Stock').",
                new Dictionary<string, object>
                {
                    { "name_contains", new Dictionary<string, object> {
                        { "type", "string" },
                        { "description", "Optional part of a table name to filter on." } } },
                }),
            Tool("describe_table",
                "Show a table's or view's columns with their SQL types, plus three sample rows. "
                + "Use it before querying a table.",
                new Dictionary<string, object>
                {
                    { "table", new Dictionary<string, object> {
                        { "type", "string" },
                        { "description", "Table or view name, e.g. InvoiceHeader or dbo.InvoiceHeader." } } },
                },
                "table"),
            Tool("run_query",
                "Run one read-only T-SQL SELECT (it may start with WITH) and get up to 200 rows back as "
                + "tab-separated text. Use it for the figures you need to answer. Only SELECT is allowed.",
                new Dictionary<string, object>
                {
                    { "sql", new Dictionary<string, object> {
                        { "type", "string" },
                        { "description", "A single SELECT statement for SQL Server." } } },
                    { "purpose", new Dictionary<string, object> {
                        { "type", "string" },
                        { "description", "A few words the user sees while it runs, e.g. 'Adding up November sales by branch'." } } },
                },
                "sql", "purpose"),
            Tool("show_results",
                "Run one read-only T-SQL SELECT and show all its rows (up to the grid limit) to the user in the "
                + "results grid, where they can sort, filter and export to Excel. You get the row count and the "
                + "first rows back. Use it whenever the user would want to see or keep the list itself.",
                new Dictionary<string, object>
                {
                    { "sql", new Dictionary<string, object> {
                        { "type", "string" },
                        { "description", "A single SELECT statement for SQL Server. Give columns clear names with AS and sort the rows sensibly." } } },
                    { "title", new Dictionary<string, object> {
                        { "type", "string" },
                        { "description", "A short title for the grid, e.g. 'Items below minimum stock - JHB'." } } },
                },
                "sql", "title"),
        };
    }
}
