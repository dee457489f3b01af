/*
 * Checks printing the Ask Ferox chat and the dialog that teaches a rule, and builds the chat
 * report directly. Dialogs block the click that opens them, so WithDialog runs a step on the open
 * dialog from a timer while that click is still waiting.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraReports.UI;
using FeroxDataLib;
using RalneRa;
using RalneRa.Reports;
using Xunit;

namespace Ferox.Tests
{
    /// <summary>Print / Export of the chat, and teaching a rule, through the window.</summary>
    public class PrintAndTeachTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each one runs as the user "tester".
        /// </summary>
        public PrintAndTeachTests() { AppSession.UserName = "tester"; }

        /// <summary>Runs the action while a timer does the next step on the open dialog of type T.</summary>
        private static void WithDialog<T>(Action<T> step, Action action, Form owner = null) where T : Form
        {
            // A WinForms timer ticks through the message loop, so its steps still run while a
            // modal dialog opened by the action pumps messages. Disposing the timer when the
            // action returns stops it.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The owner is excluded so that, with T as Form, the window itself is never
                    // picked. Each tick runs the step again for as long as the dialog stays open,
                    // so the step must cope with repeated calls.
                    T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f != owner);
                    if (dialog != null) step(dialog);
                };
                timer.Start();
                action();
            }
        }

        [Fact]
        public void PrintShowsAHintFirstThenAPreviewOfTheChat()
        {
            Ui.Run(() =>
            {
                frmAskFerox window = Ui.Open(false);
                Assert.Equal(new[] { "Ask a question first; then the conversation can be printed or exported." },
                    Ui.Answering("OK", () => Ui.Click(window, "btnPrintChat")));

                Ui.Ask(window, "describe WareHouse");
                string title = null;
                int pages = 0;
                WithDialog<Form>(preview =>
                {
                    title = preview.Text;
                    // The preview's first control holds the page pictures, which are counted as
                    // pages.
                    pages = preview.Controls[0].Controls.OfType<PictureBox>().Count();
                    preview.Close();
                }, () => Ui.Click(window, "btnPrintChat"), window);
                // The title must be "Ask Ferox" followed by a date and a four-digit time.
                Assert.Matches(@"^Ask Ferox \d{4}-\d\d-\d\d \d{4}$", title);
                Assert.True(pages >= 1);
            });
        }

        [Fact]
        public void TheReportHoldsTheHeadingOverTheChatText()
        {
            string rtf;
            // The RTF comes from a real RichTextBox so the report gets genuine rich text; the text
            // read back must match once trailing line ends are trimmed.
            using (var box = new RichTextBox { Text = "You\ndescribe WareHouse\n\nAsk Ferox\n• Three warehouses › JHB." }) rtf = box.Rtf;
            using (var report = new rptAskFeroxChat("Ralne Outdoor (Pty) Ltd  ·  Asked by tester  ·  15 Dec 2026 10:00", rtf))
            {
                var controls = report.Bands.SelectMany(b => b.Controls).ToList();
                Assert.Equal("Ralne Outdoor (Pty) Ltd  ·  Asked by tester  ·  15 Dec 2026 10:00", controls.OfType<XRLabel>().Single().Text);
                Assert.Equal("You\ndescribe WareHouse\n\nAsk Ferox\n• Three warehouses › JHB.", controls.OfType<XRRichText>().Single().Text.TrimEnd());
                // The heading label sits in the report header, which must be the first band, and
                // rendering must give at least one page.
                Assert.IsType<ReportHeaderBand>(report.Bands[0]);
                Assert.NotEmpty(new ReportPrintTool(report, false).RenderPages());
            }
        }

        [Fact]
        public void TeachDraftsARuleThatTheNextQuestionSends()
        {
            Ui.Run(() =>
            {
                frmAskFerox window = Ui.Open(true);
                Ui.Ask(window, "describe InvoiceHeader");
                var hints = new System.Collections.Generic.List<string>();
                // The step runs on every tick, and hints.Count tells the ticks apart. The first
                // tick collects the two empty-input hints and asks for a draft; later ticks wait
                // until the draft fills the rule box and Save is enabled.
                WithDialog<frmTeachAskMelvinix>(teach =>
                {
                    var correction = Ui.Get<TextBox>(teach, "txtCorrection");
                    var rule = Ui.Get<TextBox>(teach, "txtRule");
                    var status = Ui.Get<Label>(teach, "lblStatus");
                    if (hints.Count == 0)
                    {
                        Ui.Click(teach, "btnDraft");
                        hints.Add(status.Text);
                        Ui.Click(teach, "btnSave");
                        hints.Add(status.Text);
                        correction.Text = "leave out cancelled invoices";
                        Ui.Click(teach, "btnDraft");
                    }
                    else if (rule.Text.Length > 0 && Ui.Get<Button>(teach, "btnSave").Enabled)
                    {
                        hints.Add(rule.Text);
                        // The draft is edited before saving, so the saved rule is the draft plus
                        // the added sentence.
                        rule.Text += " Cancelled = 1 marks them.";
                        Ui.Click(teach, "btnSave");
                    }
                }, () => Ui.Click(window, "btnTeach"));

                // Expected, in order: the hint for Draft with no correction, the hint for Save
                // with no rule, then the drafted rule.
                Assert.Equal(new[]
                {
                    "First say what was wrong and what is right.",
                    "There is no rule to save yet: click Draft the rule, or type it yourself.",
                    "Leave out cancelled invoices.",
                }, hints);
                Assert.Contains("› Rule saved: Leave out cancelled invoices. Cancelled = 1 marks them.", Ui.Get<RichTextBox>(window, "rtbChat").Text);
                // After teaching, the question box holds the last question again.
                Assert.Equal("describe InvoiceHeader", Ui.Get<TextBox>(window, "txtQuestion").Text);
                AskFeroxRule saved = AskFeroxStore.GetRules(true).Single(r => r.RuleText == "Leave out cancelled invoices. Cancelled = 1 marks them.");

                Ui.Ask(window, "describe InvoiceHeader");
                // The next answer notes how many company rules it followed, in the singular or the
                // plural.
                Assert.Matches(@"\(I followed \d+ company rules?\.\)", Ui.Get<RichTextBox>(window, "rtbChat").Text);
                AskFeroxStore.DeleteRule(saved.ID);
            });
        }
    }
}
