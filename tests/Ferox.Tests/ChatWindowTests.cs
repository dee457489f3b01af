/*
 * Drives the Ask Ferox window through its buttons, lists and private handlers, and checks what the
 * user sees. That covers the chat text and its formatting, the results list and grid with their
 * formats, sums and export, stopping a question, starting a new chat, and saving, picking and
 * deleting saved questions. Questions take the form "describe X" or "Title: SELECT ...", and the
 * assertions then read the chat box, the combo boxes and the grid. Saved questions and the
 * question log live outside the window, in AskFeroxStore and AskFeroxLog, so some tests set them
 * up before calling Ui.Open and read them back afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using FeroxDataLib;
using RalneRa;
using Xunit;

namespace Ferox.Tests
{
    /// <summary>The jobs of the Ask Ferox window, through its own handlers, against both stand-ins.</summary>
    public class ChatWindowTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts as the user "tester".
        /// The log lines and the saved-question ownership checks below expect that name.
        /// </summary>
        public ChatWindowTests() { AppSession.UserName = "tester"; }

        /// <summary>
        /// RichTextBox.Text uses "\n" for line breaks, which is why the expected chat strings use
        /// "\n" and not Environment.NewLine.
        /// </summary>
        private static string Chat(frmAskFerox window) { return Ui.Get<RichTextBox>(window, "rtbChat").Text; }

        private static DataGridView Grid(frmAskFerox window)
        {
            // Rows and columns are read from the one DataGridView inside the GridControl; Single
            // fails the test if there is none or more than one.
            return Ui.Get<GridControl>(window, "gridResults").Controls.OfType<DataGridView>().Single();
        }

        /// <summary>
        /// Returns the only child of type T, such as the sum label or find box inside the grid
        /// control; Single fails if there are none or several.
        /// </summary>
        private static T Part<T>(Control control) { return control.Controls.OfType<T>().Single(); }

        [Fact]
        public void EnterAsksTheQuestionAndTheAnswerShowsWithBoldAndBullets()
        {
            Ui.Run(() =>
            {
                frmAskFerox window = Ui.Open(false);
                var box = Ui.Get<TextBox>(window, "txtQuestion");
                box.Text = "describe Inventory";
                // The KeyDown handler is private, so it is called by reflection with the Return
                // key, as if Enter were pressed in the box. The two asserts after it catch the
                // window while the question is still running, with Stop shown and a status text
                // set.
                typeof(frmAskFerox).GetMethod("txtQuestion_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(window, new object[] { box, new KeyEventArgs(Keys.Return) });
                Assert.True(Ui.Get<Button>(window, "btnStop").Visible);
                Assert.NotEqual("", Ui.Get<Label>(window, "lblStatus").Text);
                Ui.WaitFor(() => !Ui.Busy(window));

                string chat = Chat(window);
                // Each message in the chat starts with the speaker's name on its own line.
                Assert.Contains("You\ndescribe Inventory\n", chat);
                Assert.Contains("Ask Ferox\ndescribe_table says:\n• dbo.Inventory columns:\n", chat);
                RichTextBox rtb = Ui.Get<RichTextBox>(window, "rtbChat");
                // Five characters at the start of "describe_table says:" must be bold. The log
                // below keeps the same name between ** markers, so the window shows those markers
                // as bold text.
                rtb.Select(chat.IndexOf("describe_table says:"), 5);
                Assert.True(rtb.SelectionFont.Bold);
                // An empty status label after the answer shows the busy text is cleared once the
                // work ends.
                Assert.Equal("", Ui.Get<Label>(window, "lblStatus").Text);

                string log = File.ReadAllText(Path.Combine(AskFeroxLog.Folder, "AskFerox-" + DateTime.Now.ToString("yyyy-MM") + ".log"));
                // Log lines are tab-separated: user, kind (QUESTION or ANSWER), then the text as
                // sent, with the markdown intact.
                Assert.Contains("\ttester\tQUESTION\tdescribe Inventory", log);
                Assert.Contains("\ttester\tANSWER\t**describe_table** says:", log);
            });
        }

        [Fact]
        public void AProblemShowsInRed()
        {
            // The current key is kept and restored in finally, so later tests get the right key
            // back even when an assert here fails.
            string key = Environment.GetEnvironmentVariable("ANTHROPIC_API_KEY");
            Environment.SetEnvironmentVariable("ANTHROPIC_API_KEY", "wrong-key");
            try
            {
                Ui.Run(() =>
                {
                    frmAskFerox window = Ui.Open(false);
                    Ui.Ask(window, "describe Inventory");
                    RichTextBox rtb = Ui.Get<RichTextBox>(window, "rtbChat");
                    // The error text follows the opening chat text and the question, so it can
                    // never be at index 0, and at > 0 also rules out -1.
                    int at = Chat(window).IndexOf("The Claude API key was not accepted.");
                    Assert.True(at > 0);
                    rtb.Select(at, 10);
                    // The error must be in the window's red (170, 40, 30). ToArgb compares only
                    // the colour values, because Color equality also compares how the colour was
                    // named.
                    Assert.Equal(Color.FromArgb(170, 40, 30).ToArgb(), rtb.SelectionColor.ToArgb());
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("ANTHROPIC_API_KEY", key);
            }
        }

        [Fact]
        public void StopForgetsTheQuestionAndTheChatGoesOn()
        {
            Ui.Run(() =>
            {
                frmAskFerox window = Ui.Open(false);
                Ui.Get<TextBox>(window, "txtQuestion").Text = "describe Customer";
                Ui.Get<Button>(window, "btnAsk").PerformClick();
                // Stop is clicked straight after Ask, while the question is still running.
                Ui.Get<Button>(window, "btnStop").PerformClick();
                Ui.WaitFor(() => !Ui.Busy(window));
                Assert.Contains("Stopped. The question has been forgotten", Chat(window));
                // After a stop the session reports no history, so the stopped question is not
                // carried into the next one.
                Assert.False(Ui.Get<AskMelvinixSession>(window, "_session").HasHistory);
                Assert.True(Ui.Get<Button>(window, "btnAsk").Visible);

                // Asking again after a stop must still give a full answer.
                Ui.Ask(window, "describe Customer");
                Assert.Contains("describe_table says:", Chat(window));

                // Closing the window stops a running question too, and the closed chat is left alone.
                Ui.Get<TextBox>(window, "txtQuestion").Text = "describe Customer";
                Ui.Get<Button>(window, "btnAsk").PerformClick();
                // The chat is taken right after Ask and must be the same once the closed window's
                // work ends. A question cut off by closing adds neither an answer nor a stop
                // message.
                string asked = Chat(window);
                window.Close();
                Ui.WaitFor(() => !Ui.Busy(window));
                Assert.Equal(asked, Chat(window));
            });
        }

        [Fact]
        public void NewChatClearsTheConversationAndTheLists()
        {
            Ui.Run(() =>
            {
                frmAskFerox window = Ui.Open(false);
                Ui.Ask(window, "Show the stock: SELECT PartNumber FROM Inventory");
                // A list question is asked first so that New chat has a results entry, grid
                // columns and an enabled Export button to reset. Afterwards the chat must hold
                // only the greeting.
                Ui.Click(window, "btnNewChat");
                Assert.Empty(Ui.Get<ComboBox>(window, "cboResults").Items);
                Assert.Empty(Grid(window).Columns);
                Assert.False(Ui.Get<Button>(window, "btnExport").Enabled);
                Assert.StartsWith("Ask Ferox\nHi! Ask me about your Ferox data", Chat(window));
                Assert.DoesNotContain("Show the stock", Chat(window));
                Assert.False(Ui.Get<AskMelvinixSession>(window, "_session").HasHistory);
            });
        }

        [Fact]
        public void AListShowsInTheGridWithFormatsSumsAndFind()
        {
            Ui.Run(() =>
            {
                frmAskFerox window = Ui.Open(false);
                Ui.Ask(window, "Show the invoices: SELECT InvoiceNumber, InvoiceDate, Exclusive FROM InvoiceHeader ORDER BY InvoiceNumber");
                Ui.Ask(window, "List the warehouses: SELECT WarehouseShortName FROM WareHouse");
                var results = Ui.Get<ComboBox>(window, "cboResults");
                // Each list gets one results entry, named by the text before the colon plus its
                // row count: five invoices and three warehouses.
                Assert.Equal(new object[] { "Show the invoices (5 rows)", "List the warehouses (3 rows)" }, results.Items.Cast<object>());
                Assert.Contains("› 'Show the invoices' is shown in the grid on the right.", Chat(window));

                // Choosing the first entry brings the invoices back into the grid, whichever list
                // was showing before.
                results.SelectedIndex = 0;
                DataGridView grid = Grid(window);
                Assert.Equal(new[] { "InvoiceNumber", "InvoiceDate", "Exclusive" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                // Money columns get the n2 format and date columns yyyy-MM-dd HH:mm, and the
                // formatted cell shows the time to the minute.
                Assert.Equal("n2", grid.Columns["Exclusive"].DefaultCellStyle.Format);
                Assert.Equal("yyyy-MM-dd HH:mm", grid.Columns["InvoiceDate"].DefaultCellStyle.Format);
                Assert.Equal("2026-11-03 09:15", grid.Rows[0].Cells["InvoiceDate"].FormattedValue);
                GridControl control = Ui.Get<GridControl>(window, "gridResults");
                // The label in the grid control sums the money column over the rows shown: all
                // five invoices give 5,950.00.
                Assert.Contains("Exclusive: 5,950.00", Part<Label>(control).Text);

                // The find box matches without regard to case, so "inv1002" keeps only INV1002,
                // and the sum follows the filter down to 1,500.00.
                Part<TextBox>(control).Text = "inv1002";
                Assert.Equal(1, grid.Rows.Count);
                Assert.Contains("Exclusive: 1,500.00", Part<Label>(control).Text);
            });
        }

        [Fact]
        public void ShowQueryGivesTheSqlAndTheHiddenColumns()
        {
            Ui.Run(() =>
            {
                frmAskFerox window = Ui.Open(false);
                Ui.Ask(window, "List the customers: SELECT * FROM Customer");
                DataGridView grid = Grid(window);
                // Sorting and noting the column widths before Show query lets the test check
                // afterwards that showing the SQL left the user's view of the grid unchanged.
                grid.Sort(grid.Columns["CustomerName"], System.ComponentModel.ListSortDirection.Ascending);
                int[] widths = grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Width).ToArray();
                // Only one message is shown: the SQL, a blank line, then the columns left out
                // because they hold sensitive data.
                var shown = Ui.Answering("OK", () => Ui.Click(window, "btnShowSql"));
                Assert.Equal("SELECT * FROM Customer" + Environment.NewLine + Environment.NewLine
                    + "Hidden columns (passwords, keys or bank/card details): WebPassword", Assert.Single(shown));
                // DoEvents lets any pending window work finish before the sort order and widths
                // are checked.
                Application.DoEvents();
                Assert.Equal("Cash Sale", grid.Rows[0].Cells["CustomerName"].Value);
                Assert.Equal(widths, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Width));
            });
        }

        [Fact]
        public void TheGridExportsToAWorkbook()
        {
            // A unique temp file keeps parallel or repeated runs apart. The workbook is read back
            // with ClosedXML after the window's work ends, and the file is deleted at the end.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            Ui.Run(() =>
            {
                frmAskFerox window = Ui.Open(false);
                Ui.Ask(window, "Show the December invoices: SELECT InvoiceNumber, InvoiceDate, Exclusive FROM InvoiceHeader WHERE InvoiceDate >= '2026-12-01' ORDER BY InvoiceNumber");
                Ui.Get<GridControl>(window, "gridResults").ExportToXlsx(file);
            });
            using (var book = new ClosedXML.Excel.XLWorkbook(file))
            {
                var sheet = book.Worksheet(1);
                // Row 1 holds the headers and rows 2 and 3 the two December invoices. Row 4 is a
                // totals row with no invoice number: 2,050 less INV1004's 800 means INV1005 is
                // 1,250. The total has the same #,##0.00 format as the cells above, and the empty
                // row 5 shows there is only one totals row.
                Assert.Equal("InvoiceNumber", sheet.Cell(1, 1).GetString());
                Assert.Equal("Exclusive", sheet.Cell(1, 3).GetString());
                Assert.Equal("INV1004", sheet.Cell(2, 1).GetString());
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), sheet.Cell(2, 2).GetDateTime());
                Assert.Equal(800.0, sheet.Cell(2, 3).GetDouble());
                Assert.Equal("#,##0.00", sheet.Cell(2, 3).Style.NumberFormat.Format);
                Assert.Equal("INV1005", sheet.Cell(3, 1).GetString());
                Assert.True(sheet.Cell(4, 1).IsEmpty());
                Assert.Equal(2050.0, sheet.Cell(4, 3).GetDouble());
                Assert.Equal("#,##0.00", sheet.Cell(4, 3).Style.NumberFormat.Format);
                Assert.True(sheet.Cell(5, 3).IsEmpty());
            }
            File.Delete(file);
        }

        [Fact]
        public void SaveQuestionKeepsTheTypedOrLastQuestionOnce()
        {
            Ui.Run(() =>
            {
                frmAskFerox window = Ui.Open(false);
                var saved = Ui.Get<ComboBox>(window, "cboSaved");
                // With an empty box and nothing asked yet, Save question shows this one hint and
                // saves nothing.
                Assert.Equal(new[] { "Type the question in the box (or ask it first), then click Save question." },
                    Ui.Answering("OK", () => Ui.Click(window, "btnSaveQuestion")));

                Ui.Get<TextBox>(window, "txtQuestion").Text = "Which items are discontinued?";
                // Saving the same typed text twice must leave it in the saved list only once.
                Ui.Click(window, "btnSaveQuestion");
                Ui.Click(window, "btnSaveQuestion");
                Assert.Single(saved.Items.Cast<AskFeroxSavedQuestion>(), q => q.Question == "Which items are discontinued?");
                Assert.Contains("› Saved \"Which items are discontinued?\". Everyone can pick it from Saved questions.", Chat(window));

                Ui.Ask(window, "describe WareHouse");
                // After a question is asked, Save question keeps that question as well.
                Ui.Click(window, "btnSaveQuestion");
                Assert.Contains(saved.Items.Cast<AskFeroxSavedQuestion>(), q => q.Question == "describe WareHouse");
            });
        }

        private static void Pick(frmAskFerox window, string question)
        {
            var saved = Ui.Get<ComboBox>(window, "cboSaved");
            // Setting SelectedItem is enough to ask the saved question, as the next test checks.
            saved.SelectedItem = saved.Items.Cast<AskFeroxSavedQuestion>().Single(q => q.Question == question);
            Ui.WaitFor(() => !Ui.Busy(window));
        }

        [Fact]
        public void PickingASavedQuestionAsksIt()
        {
            // The question is saved through the store before the window opens, and picking it
            // below shows the window lists it.
            AskFeroxStore.SaveQuestion("describe InvoiceLine");
            Ui.Run(() =>
            {
                frmAskFerox window = Ui.Open(false);
                Pick(window, "describe InvoiceLine");
                Assert.Contains("You\ndescribe InvoiceLine\n", Chat(window));
                Assert.Contains("• dbo.InvoiceLine columns:", Chat(window));
                // Once the question has been asked, the Saved list's selection is cleared.
                Assert.Null(Ui.Get<ComboBox>(window, "cboSaved").SelectedItem);
            });
        }

        [Fact]
        public void OwnSavedQuestionsAreDeletedAfterAskingAndOthersAreRefused()
        {
            // One question is saved as another user and one as tester, because who may delete a
            // question depends on who saved it.
            AppSession.UserName = "someone";
            AskFeroxStore.SaveQuestion("describe Customer");
            AppSession.UserName = "tester";
            AskFeroxStore.SaveQuestion("describe WareHouse");
            Ui.Run(() =>
            {
                frmAskFerox window = Ui.Open(false);
                Pick(window, "describe Customer");
                // tester did not save this question and has no Teach Ask Ferox right here, so
                // Delete only shows the refusal naming the owner, and the store still holds the
                // question.
                Assert.Equal(new[] { "Only someone or a user with the Teach Ask Ferox right can delete this question." },
                    Ui.Answering("OK", () => Ui.Click(window, "btnDeleteQuestion")));
                Assert.Contains(AskFeroxStore.GetSavedQuestions(), q => q.Question == "describe Customer");

                Pick(window, "describe WareHouse");
                // Answering No to the confirmation keeps the question. Answering Yes removes it
                // from both the store and the list, and leaves Delete disabled.
                Ui.Answering("No", () => Ui.Click(window, "btnDeleteQuestion"));
                Assert.Contains(AskFeroxStore.GetSavedQuestions(), q => q.Question == "describe WareHouse");
                Assert.Equal(new[] { "Remove this saved question for everyone?\n\ndescribe WareHouse" },
                    Ui.Answering("Yes", () => Ui.Click(window, "btnDeleteQuestion")));
                Assert.DoesNotContain(AskFeroxStore.GetSavedQuestions(), q => q.Question == "describe WareHouse");
                Assert.DoesNotContain(Ui.Get<ComboBox>(window, "cboSaved").Items.Cast<AskFeroxSavedQuestion>(), q => q.Question == "describe WareHouse");
                Assert.False(Ui.Get<Button>(window, "btnDeleteQuestion").Enabled);
            });
        }
    }
}
