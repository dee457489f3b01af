/*
 * Runs a chat window that passes the user's questions one at a time to an AskMelvinixSession and
 * shows its answers in a read-only rich text box. Lists the session reports through ResultsReady
 * are collected into a results combo and shown in a grid, where they can be exported to Excel or
 * their SQL shown. Only one question is in flight at a time: _cancel is non-null from the moment
 * Ask starts until its finally block, and every handler that would touch the session checks it
 * first. Session events may arrive off the UI thread, so they go through RunOnUi. Saved questions
 * come from AskFeroxStore, and picking one asks it through the same path as a typed question.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using RalneRa.Reports;
using FeroxDataLib;

namespace RalneRa
{
    /// <summary>
    ///  "Ask Ferox" - ask questions about your Ferox data in plain English. Lists found appear
    ///  on the right, ready to export.
    /// </summary>
    public class frmAskFerox : XtraForm
    {
        /// <summary>
        /// Colour of the bold author line above each message; AssistantColour and UserColour tell
        /// the two speakers apart, ProblemColour marks error text and NoteColour the small italic
        /// notes.
        /// </summary>
        private static readonly Color UserColour = Color.FromArgb(31, 78, 140);
        private static readonly Color AssistantColour = Color.FromArgb(24, 110, 60);
        private static readonly Color ProblemColour = Color.FromArgb(170, 40, 30);
        private static readonly Color NoteColour = Color.Gray;

        /// <summary>
        /// Kept in step with cboResults: item i of the combo is the caption of _results[i], so the
        /// combo's SelectedIndex is used directly as an index here. Both are cleared together in
        /// btnNewChat_Click.
        /// </summary>
        private readonly List<ResultSet> _results = new List<ResultSet>();

        private AskMelvinixSession _session;
        /// <summary>
        /// Also the busy guard: Ask, New chat, picking a saved question and Teach all return early
        /// while it is set.
        /// </summary>
        private CancellationTokenSource _cancel;     // non-null while Claude is working
        private bool _loadingSaved;                  // suppress SelectedIndexChanged noise
        private AskFeroxSavedQuestion _pickedQuestion;  // question of the last choice in cboSaved picked from its list
        private readonly Font _boldFont;                    // the chat's author and bold runs, made once
        private readonly Font _noteFont;                    // the chat's notes, made once

        /// <summary>True when the user holds the Teach Ask Ferox right: can delete any saved question and teach and maintain rules. Set by the System menu entry.</summary>
        public bool CanTeach { get; set; }

        public frmAskFerox()
        {
            InitializeComponent();
            _boldFont = new Font(rtbChat.Font, FontStyle.Bold);
            _noteFont = new Font(rtbChat.Font.FontFamily, rtbChat.Font.Size - 1, FontStyle.Italic);
        }

        /// <summary>System menu entry: open (or re-focus) the single Ask Ferox window.</summary>
        public static void ShowAskFerox(bool allowed, bool canTeach)
        {
            // Users without the right get a message only; no window is created.
            if (!allowed)
            {
                XtraMessageBox.Show("You don't have the right to use Ask Ferox. A manager can give it to your rights group (General > Use Ask Ferox).",
                    "Ask Ferox", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Keeps a single window: if one is already open it is restored from minimised and
            // brought forward instead of opening a second.
            foreach (Form form in Application.OpenForms)
            {
                if (form is frmAskFerox existing)
                {
                    if (existing.WindowState == FormWindowState.Minimized)
                    {
                        existing.WindowState = FormWindowState.Normal;
                    }

                    existing.Activate();
                    return;
                }
            }

            var window = new frmAskFerox { CanTeach = canTeach };
            window.Show();
        }

        private void frmAskFerox_Load(object sender, EventArgs e)
        {
            // Teach and Rules are hidden, not just disabled, for users without CanTeach.
            btnTeach.Visible = btnRules.Visible = CanTeach;
            LoadSavedQuestions();

            string apiKey = AskMelvinixSettings.ApiKey;

            // With no key, _session stays null, so Ask, New chat, Teach and saved-question picks
            // all fall through their null checks and do nothing; the chat shows only the set-up
            // message.
            if (apiKey == null)
            {
                AppendProblem("Ask Ferox isn't set up on this PC yet. Add your Claude API key to ferox.exe.config " +
                              "as <add key=\"AskMelvinix.ApiKey\" value=\"...\" /> in appSettings (or set the " +
                              "ANTHROPIC_API_KEY environment variable), then open Ask Ferox again.");
                btnAsk.Enabled = false;
                txtQuestion.Enabled = false;
                return;
            }

            _session = new AskMelvinixSession(apiKey);
            // Both handlers are attached before any question is asked, and may be raised from a
            // worker thread, hence RunOnUi.
            _session.Progress += text => RunOnUi(() => lblStatus.Text = text);
            _session.ResultsReady += set => RunOnUi(() => AddResultSet(set));

            ShowWelcome();
            ActiveControl = txtQuestion;
        }

        private void ShowWelcome()
        {
            AppendMessage("Ask Ferox", AssistantColour,
                @"Hi! Ask me about your Ferox data, for example:
- What were our sales per branch this month, compared with last month?
- Which items haven't sold in the last 6 months but still have stock?
- Who are our top 20 customers this year?
- Which consignment items are older than 90 days?
I can only read data, never change it. Lists I find appear on the right, ready to export.");
        }

        // ------------------------------------------------------------ asking
        private async void btnAsk_Click(object sender, EventArgs e)
        {
            // Empty input, no session or a question already running all make the click a no-op,
            // which also covers Enter pressed while waiting.
            string question = (txtQuestion.Text ?? "").Trim();

            if (question.Length == 0 || _session == null || _cancel != null)
            {
                return;
            }

            // The box is cleared before the await, so the user can type the next question while
            // this one runs.
            txtQuestion.Text = "";
            AppendMessage("You", UserColour, question);
            SetBusy(true);
            _cancel = new CancellationTokenSource();

            try
            {
                // Cancellation comes from Stop or from closing the form; either surfaces here as
                // OperationCanceledException. A problem answer is shown in red without an author
                // line.
                AskMelvinixAnswer answer = await _session.AskAsync(question, _cancel.Token);
                // An answer that arrives just after the form closed has no chat left to go to.
                if (IsDisposed)
                {
                    return;
                }

                if (answer.IsProblem)
                {
                    AppendProblem(answer.Text);
                }
                else
                {
                    AppendMessage("Ask Ferox", AssistantColour, answer.Text);
                }
            }
            catch (OperationCanceledException)
            {
                // After a close there is no chat left to write the note to.
                if (!IsDisposed)
                {
                    AppendNote("Stopped. The question has been forgotten, so you can ask it again or ask something else.");
                }
            }
            finally
            {
                // Disposing and nulling _cancel is what lets the next Ask through; SetBusy and the
                // focus call check IsDisposed because the form may have closed while waiting.
                _cancel.Dispose();
                _cancel = null;
                SetBusy(false);

                if (!IsDisposed)
                {
                    txtQuestion.Focus();
                }
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            _cancel?.Cancel();
            // Only a placeholder; SetBusy(false) clears it once the ask finishes.
            lblStatus.Text = "Stopping…";
        }

        private void btnNewChat_Click(object sender, EventArgs e)
        {
            if (_cancel != null || _session == null)
            {
                return;
            }

            // Results list, combo and grid are all emptied so no index in cboResults points past
            // _results. Teach is disabled here and only re-enabled by SetBusy after the next
            // question.
            _session.Reset();
            _results.Clear();
            cboResults.Properties.Items.Clear();
            cboResults.EditValue = null;
            gridResults.DataSource = null;
            viewResults.Columns.Clear();
            btnExport.Enabled = btnShowSql.Enabled = false;
            btnTeach.Enabled = false;
            rtbChat.Clear();
            ShowWelcome();
            txtQuestion.Focus();
        }

        private void txtQuestion_KeyDown(object sender, KeyEventArgs e)
        {
            // Only a plain Enter sends; Shift+Enter and Ctrl+Enter fall through to the memo and
            // insert a new line.
            if (e.KeyCode == Keys.Return && !e.Shift && !e.Control)
            {
                e.SuppressKeyPress = true;       // no beep / newline in the box
                btnAsk.PerformClick();
            }
        }

        private void frmAskFerox_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancels a running question so the awaiting Ask handler finishes through its catch
            // and finally blocks.
            _cancel?.Cancel();
        }

        // ------------------------------------------------------------ busy state
        private void SetBusy(bool busy)
        {
            if (IsDisposed)
            {
                return;
            }

            // btnAsk and btnStop sit at the same place in the designer, so showing one and hiding
            // the other swaps them in place.
            btnAsk.Visible = !busy;
            btnStop.Visible = busy;
            btnNewChat.Enabled = !busy;
            cboSaved.Enabled = !busy;
            // Teach needs a finished question to correct, so it stays off until the session has a
            // LastQuestion.
            btnTeach.Enabled = !busy && _session != null && _session.LastQuestion != null;
            progressWorking.Visible = busy;
            lblStatus.Text = busy ? "Thinking…" : "";
        }

        // ------------------------------------------------------------ saved questions
        private void LoadSavedQuestions()
        {
            List<AskFeroxSavedQuestion> all;

            try
            {
                // On a database or configuration error the box shows the message as its prompt and
                // keeps whatever items it had.
                all = AskFeroxStore.GetSavedQuestions();
            }
            catch (Exception ex) when (ex is SqlException || ex is ConfigurationErrorsException)
            {
                cboSaved.Properties.NullValuePrompt = "Saved questions could not be loaded: " + ex.Message;
                return;
            }

            // Clearing the items and setting EditValue raise SelectedIndexChanged; the flag stops
            // that handler from treating it as a pick and asking a question.
            _loadingSaved = true;

            try
            {
                cboSaved.Properties.Items.Clear();

                foreach (AskFeroxSavedQuestion saved in all)
                {
                    cboSaved.Properties.Items.Add(saved);
                }

                cboSaved.EditValue = null;
            }
            finally
            {
                _loadingSaved = false;
            }
        }

        private void cboSaved_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_loadingSaved)
            {
                return;
            }

            // Items are the AskFeroxSavedQuestion objects themselves, so the selected item can be
            // cast back; a pick while a question is running is ignored.
            var saved = cboSaved.SelectedItem as AskFeroxSavedQuestion;

            if (saved == null || _session == null || _cancel != null)
            {
                return;
            }

            // Remember the list row (it is deselected as soon as we set the box back to null
            // below) so Delete can target it.
            _pickedQuestion = saved;
            btnDeleteQuestion.Enabled = true;
            btnDeleteQuestion.ToolTip = "Remove \"" + saved.Question + "\" from the saved questions";

            // Reset to the prompt text, then ask the saved question exactly as typed.
            _loadingSaved = true;

            try
            {
                cboSaved.EditValue = null;
            }
            finally
            {
                _loadingSaved = false;
            }

            // The question goes through the text box so btnAsk_Click trims, echoes and sends it
            // exactly as if typed.
            txtQuestion.Text = saved.Question;
            btnAsk.PerformClick();
        }

        private void btnSaveQuestion_Click(object sender, EventArgs e)
        {
            string question = (txtQuestion.Text ?? "").Trim();

            // An empty box falls back to the session's last question; if both are empty the user
            // gets the hint below.
            if (question.Length == 0 && _session != null)
            {
                question = _session.LastQuestion ?? "";      // save the last question if the box is empty
            }

            if (question.Length == 0)
            {
                XtraMessageBox.Show(this, "Type the question in the box (or ask it first), then click Save question.",
                    "Save question", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                AskFeroxStore.SaveQuestion(question);
            }
            catch (Exception ex) when (ex is SqlException || ex is ConfigurationErrorsException)
            {
                XtraMessageBox.Show(this, "The question could not be saved: " + ex.Message, "Save question",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Reloading lists the new entry and resets the box to its prompt.
            LoadSavedQuestions();
            AppendNote("› Saved \"" + question + "\". Everyone can pick it from Saved questions.");
        }

        private void btnDeleteQuestion_Click(object sender, EventArgs e)
        {
            AskFeroxSavedQuestion saved = _pickedQuestion;

            if (saved == null)
            {
                return;   // nothing picked (a fresh Ask Ferox window has none)
            }

            // Ownership compares CreatedBy with the current user ignoring case; anyone else needs
            // CanTeach.
            bool isOwn = string.Equals(saved.CreatedBy, AppSession.UserName, StringComparison.OrdinalIgnoreCase);

            if (!isOwn && !CanTeach)
            {
                // When CreatedBy is empty the message names no one and says the person who saved
                // it instead.
                XtraMessageBox.Show(this, "Only " + (string.IsNullOrEmpty(saved.CreatedBy) ? "the person who saved it" : saved.CreatedBy) +
                    " or a user with the Teach Ask Ferox right can delete this question.", "Delete question",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (XtraMessageBox.Show(this, "Remove this saved question for everyone?\n\n" + saved.Question, "Delete question",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            try
            {
                AskFeroxStore.DeleteSavedQuestion(saved.ID);
            }
            catch (SqlException ex)
            {
                XtraMessageBox.Show(this, "The question could not be deleted: " + ex.Message, "Delete question",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The picked question is forgotten so a second Delete click has nothing to act on
            // until another pick.
            _pickedQuestion = null;
            btnDeleteQuestion.Enabled = false;
            LoadSavedQuestions();
        }

        private void btnTeach_Click(object sender, EventArgs e)
        {
            if (_session == null || _session.LastQuestion == null || _cancel != null)
            {
                return;
            }

            // The dialog is given the session so it can work from the last question and answer;
            // only an OK result adds notes.
            using (var dialog = new frmTeachAskMelvinix(_session))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                AppendNote("› Rule saved: " + dialog.SavedRule);
                AppendNote("› Ask the question again to get an answer that uses it.");
                // The question is put back in the box but not asked, so the user decides when to
                // retry with the new rule.
                txtQuestion.Text = _session.LastQuestion;
                txtQuestion.Focus();
            }
        }

        private void btnPrintChat_Click(object sender, EventArgs e)
        {
            if (_session == null || !_session.HasHistory)
            {
                XtraMessageBox.Show(this, "Ask a question first; then the conversation can be printed or exported.",
                    "Print / Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Heading line of the page: the company it was run against, who ran it, and when.
            string company = "";

            try
            {
                // A failed company lookup just leaves the heading without a company name.
                company = (Parameters.GetCompanyName() ?? "").Trim();
            }
            catch (Exception ex) when (ex is SqlException || ex is ConfigurationErrorsException)
            {
                // Connection / parameter glitch - the heading goes without the company name, the chat itself can still be printed.
            }

            // Empty parts are dropped before joining, so no stray separators appear; with no
            // company and no user name the heading is just the time.
            string heading = string.Join("  ·  ", new[]
            {
                company,
                string.IsNullOrWhiteSpace(AppSession.UserName) ? null : "Asked by " + AppSession.UserName,
                DateTime.Now.ToString("d MMM yyyy HH:mm")
            }.Where(s => !string.IsNullOrEmpty(s)));

            // The Rich Text box already holds the finished layout, so the report is just that text with a heading.
            using (var report = new rptAskFeroxChat(heading, rtbChat.Rtf))
            {
                // The display name doubles as the default file name when the preview is exported.
                report.DisplayName = "Ask Ferox " + DateTime.Now.ToString("yyyy-MM-dd HHmm");
                report.ExportOptions.PrintPreview.DefaultFileName = report.DisplayName;

                using (var tool = new ReportPrintTool(report, false))
                {
                    tool.ShowPreviewDialog();
                }
            }
        }

        private void btnRules_Click(object sender, EventArgs e)
        {
            using (var dialog = new frmAskMelvinixRules())
            {
                dialog.ShowDialog(this);
            }
        }

        // ------------------------------------------------------------ results list
        private void AddResultSet(ResultSet set)
        {
            _results.Add(set);

            // Caption shows the row count with a plus when the result was cut short, e.g. a set
            // titled Stock with 500 rows, Truncated, reads "Stock (500+ rows)".
            string caption = set.Title + " (" + set.Result.Table.Rows.Count +
                             (set.Result.Truncated ? "+" : "") + " rows)";

            cboResults.Properties.Items.Add(caption);
            // Setting SelectedIndex raises cboResults_SelectedIndexChanged, which binds the new
            // set to the grid.
            cboResults.SelectedIndex = _results.Count - 1;

            AppendNote("› '" + set.Title + "' is shown in the grid on the right.");
        }

        private void cboResults_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = cboResults.SelectedIndex;

            if (index < 0 || index >= _results.Count)
            {
                return;
            }

            // The old columns are removed before rebinding because each result set has its own
            // columns; PopulateColumns then builds one per DataTable column.
            DataTable table = _results[index].Result.Table;

            gridResults.BeginUpdate();

            try
            {
                gridResults.DataSource = null;
                viewResults.Columns.Clear();
                gridResults.DataSource = table;
                viewResults.PopulateColumns();

                foreach (GridColumn column in viewResults.Columns)
                {
                    FormatColumn(column);
                }
            }
            finally
            {
                gridResults.EndUpdate();
            }

            // Best fit runs after EndUpdate so widths are measured against the bound rows; Export
            // and Show query need a selected set, so they are enabled here.
            viewResults.BestFitColumns();
            btnExport.Enabled = btnShowSql.Enabled = true;
        }

        private static void FormatColumn(GridColumn column)
        {
            Type type = column.ColumnType;

            // Only decimal, double and float columns get two decimals and a footer sum (the footer
            // is turned on in the designer); integer and other types keep the grid defaults.
            if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
            {
                column.DisplayFormat.FormatType = FormatType.Numeric;
                column.DisplayFormat.FormatString = "n2";
                // Clearing first keeps exactly one sum item on the column.
                column.Summary.Clear();
                column.Summary.Add(SummaryItemType.Sum, column.FieldName, "{0:n2}");
            }
            else if (type == typeof(DateTime))
            {
                column.DisplayFormat.FormatType = FormatType.DateTime;
                column.DisplayFormat.FormatString = "yyyy-MM-dd HH:mm";
            }
        }

        private void btnShowSql_Click(object sender, EventArgs e)
        {
            int index = cboResults.SelectedIndex;

            if (index < 0 || index >= _results.Count)
            {
                return;
            }

            ResultSet set = _results[index];
            string details = set.Sql;

            // The hidden column names are listed after the SQL so the user can see what the grid
            // leaves out.
            if (set.Result.HiddenColumns.Count > 0)
            {
                details += Environment.NewLine + Environment.NewLine +
                           "Hidden columns (passwords, keys or bank/card details): " +
                           string.Join(", ", set.Result.HiddenColumns);
            }

            XtraMessageBox.Show(this, details, set.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            int index = cboResults.SelectedIndex;

            if (index < 0 || index >= _results.Count)
            {
                return;
            }

            using (var save = new SaveFileDialog())
            {
                save.Filter = "Excel workbook (*.xlsx)|*.xlsx";
                // The default file name comes from the set's title, cleaned by MakeFileName.
                save.FileName = MakeFileName(_results[index].Title) + ".xlsx";

                if (save.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    // Exports the grid view as shown, with its current formatting and footer,
                    // rather than the raw DataTable.
                    gridResults.ExportToXlsx(save.FileName);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    XtraMessageBox.Show(this, "The file could not be saved: " + ex.Message, "Export to Excel",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (XtraMessageBox.Show(this, "Saved. Open it now?", "Export to Excel",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    try
                    {
                        // Opens the file with whatever program Windows associates with .xlsx.
                        Process.Start(save.FileName);
                    }
                    catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is FileNotFoundException)
                    {
                        // No Excel handler registered on this machine - the file is saved where the user asked.
                    }
                }
            }
        }

        private static string MakeFileName(string title)
        {
            // Each character not allowed in a Windows file name becomes a space, then the ends are
            // trimmed: "Stock/branch: A?" gives "Stock branch  A". A null title, or one that is
            // empty after cleaning such as "???", gives "Results".
            string clean = Regex.Replace(title ?? "Results", @"[\\/:*?""<>|]", " ").Trim();
            return clean.Length == 0 ? "Results" : clean;
        }

        // ------------------------------------------------------------ chat rendering
        private void AppendMessage(string author, Color colour, string text)
        {
            // A blank line separates each new message from the previous text; the first message in
            // an empty box gets none.
            if (rtbChat.TextLength > 0)
            {
                AppendText("\n", rtbChat.Font, rtbChat.ForeColor);
            }

            AppendText(author + "\n", _boldFont, colour);
            AppendFormatted(text);
            ScrollToEnd();
        }

        private void AppendProblem(string text)
        {
            if (rtbChat.TextLength > 0)
            {
                AppendText("\n", rtbChat.Font, rtbChat.ForeColor);
            }

            // Problems have no author line, only red text after the blank separator line.
            AppendText(text + "\n", rtbChat.Font, ProblemColour);
            ScrollToEnd();
        }

        private void AppendNote(string text)
        {
            // Notes follow the previous text directly, one point smaller and in italics.
            AppendText(text + "\n", _noteFont, NoteColour);
            ScrollToEnd();
        }

        /// <summary>Plain text plus the odd **bold** run, which Claude likes to use.</summary>
        private void AppendFormatted(string text)
        {
            Font normal = rtbChat.Font;

            // Each line is handled on its own, so bold runs and headings never carry over a line
            // break.
            foreach (string raw in (text ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                string line = raw;
                bool isHeading = false;

                // Markdown lines are turned back into plain, readable text: "## Heading" becomes a
                // bold line of its own and "- item" a "• item" bullet, instead of showing the "#" and "-".
                var heading = Regex.Match(line, @"^\s{0,3}#{1,6}\s+(.*)$");

                if (heading.Success)
                {
                    line = heading.Groups[1].Value;
                    isHeading = true;
                }

                // A leading "-" or "*" followed by whitespace becomes a bullet, keeping its
                // indent: "  - item" gives "  • item".
                line = Regex.Replace(line, @"^(\s*)[-*]\s+", "$1• ");

                // Splitting on "**" puts bold runs at odd indexes: "Top **20** items" gives "Top
                // ", "20", " items", with "20" in bold. Empty pieces from adjacent markers are
                // skipped.
                string[] parts = line.Split(new[] { "**" }, StringSplitOptions.None);

                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i].Length == 0)
                    {
                        continue;
                    }

                    AppendText(parts[i], (isHeading || i % 2 == 1) ? _boldFont : normal, rtbChat.ForeColor);
                }

                AppendText("\n", normal, rtbChat.ForeColor);
            }
        }

        private void AppendText(string text, Font font, Color colour)
        {
            // Moving the caret to the end with no selection makes the font and colour set next
            // apply to the text appended after it.
            rtbChat.SelectionStart = rtbChat.TextLength;
            rtbChat.SelectionLength = 0;
            rtbChat.SelectionFont = font;
            rtbChat.SelectionColor = colour;
            rtbChat.AppendText(text);
        }

        private void ScrollToEnd()
        {
            rtbChat.SelectionStart = rtbChat.TextLength;
            rtbChat.ScrollToCaret();
        }

        /// <summary>
        /// Runs the action straight away on the UI thread; from any other thread it is queued with
        /// BeginInvoke, so the caller does not wait. Nothing runs once the form is disposed.
        /// </summary>
        private void RunOnUi(Action action)
        {
            if (IsDisposed)
            {
                return;
            }

            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);

            if (disposing)
            {
                _boldFont.Dispose();
                _noteFont.Dispose();
            }
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private SplitContainerControl splitMain;
        /// <summary>
        /// Its Rtf, with all colours and fonts applied by AppendText, is what btnPrintChat_Click
        /// prints.
        /// </summary>
        private RichTextBox rtbChat;
        private PanelControl pnlStatus;
        private LabelControl lblStatus;
        private MarqueeProgressBarControl progressWorking;
        private PanelControl pnlInput;
        private MemoEdit txtQuestion;
        private PanelControl pnlButtons;
        private SimpleButton btnNewChat;
        private SimpleButton btnPrintChat;
        private SimpleButton btnStop;
        /// <summary>
        /// Shares its location with btnStop; SetBusy shows one at a time.
        /// </summary>
        private SimpleButton btnAsk;
        private DevExpress.XtraGrid.GridControl gridResults;
        private GridView viewResults;
        private PanelControl pnlResultsHeader;
        /// <summary>
        /// Items are caption strings whose index matches _results.
        /// </summary>
        private ComboBoxEdit cboResults;
        private SimpleButton btnShowSql;
        private SimpleButton btnExport;
        private LabelControl lblResults;
        private PanelControl pnlChatTools;
        /// <summary>
        /// Items are AskFeroxSavedQuestion objects, read back in cboSaved_SelectedIndexChanged.
        /// </summary>
        private ComboBoxEdit cboSaved;
        private LabelControl lblSaved;
        private SimpleButton btnSaveQuestion;
        private SimpleButton btnDeleteQuestion;
        private SimpleButton btnTeach;
        private SimpleButton btnRules;

        /// <summary>
        /// Builds a split layout: the chat side holds the saved-questions bar at the top, the rich
        /// text box filling the middle and the status and input panels at the bottom; the results
        /// side holds the combo and buttons at the top over the grid. Controls added first get the
        /// Fill dock, so the later docked panels take their edges first.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitMain = new DevExpress.XtraEditors.SplitContainerControl();
            this.rtbChat = new System.Windows.Forms.RichTextBox();
            this.pnlChatTools = new DevExpress.XtraEditors.PanelControl();
            this.cboSaved = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblSaved = new DevExpress.XtraEditors.LabelControl();
            this.btnSaveQuestion = new DevExpress.XtraEditors.SimpleButton();
            this.btnDeleteQuestion = new DevExpress.XtraEditors.SimpleButton();
            this.btnTeach = new DevExpress.XtraEditors.SimpleButton();
            this.btnRules = new DevExpress.XtraEditors.SimpleButton();
            this.pnlStatus = new DevExpress.XtraEditors.PanelControl();
            this.lblStatus = new DevExpress.XtraEditors.LabelControl();
            this.progressWorking = new DevExpress.XtraEditors.MarqueeProgressBarControl();
            this.pnlInput = new DevExpress.XtraEditors.PanelControl();
            this.txtQuestion = new DevExpress.XtraEditors.MemoEdit();
            this.pnlButtons = new DevExpress.XtraEditors.PanelControl();
            this.btnNewChat = new DevExpress.XtraEditors.SimpleButton();
            this.btnPrintChat = new DevExpress.XtraEditors.SimpleButton();
            this.btnStop = new DevExpress.XtraEditors.SimpleButton();
            this.btnAsk = new DevExpress.XtraEditors.SimpleButton();
            this.gridResults = new DevExpress.XtraGrid.GridControl();
            this.viewResults = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.pnlResultsHeader = new DevExpress.XtraEditors.PanelControl();
            this.cboResults = new DevExpress.XtraEditors.ComboBoxEdit();
            this.btnShowSql = new DevExpress.XtraEditors.SimpleButton();
            this.btnExport = new DevExpress.XtraEditors.SimpleButton();
            this.lblResults = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitMain.Panel1)).BeginInit();
            this.splitMain.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitMain.Panel2)).BeginInit();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlChatTools)).BeginInit();
            this.pnlChatTools.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cboSaved.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlStatus)).BeginInit();
            this.pnlStatus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressWorking.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlInput)).BeginInit();
            this.pnlInput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtQuestion.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlButtons)).BeginInit();
            this.pnlButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridResults)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewResults)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlResultsHeader)).BeginInit();
            this.pnlResultsHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cboResults.Properties)).BeginInit();
            this.SuspendLayout();
            //
            // splitMain
            //
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.Location = new System.Drawing.Point(0, 0);
            this.splitMain.Name = "splitMain";
            this.splitMain.Size = new System.Drawing.Size(1184, 721);
            this.splitMain.SplitterPosition = 560;
            this.splitMain.TabIndex = 0;
            this.splitMain.Panel1.Controls.Add(this.rtbChat);
            this.splitMain.Panel1.Controls.Add(this.pnlStatus);
            this.splitMain.Panel1.Controls.Add(this.pnlInput);
            this.splitMain.Panel1.Controls.Add(this.pnlChatTools);
            this.splitMain.Panel1.Text = "Panel1";
            this.splitMain.Panel2.Controls.Add(this.gridResults);
            this.splitMain.Panel2.Controls.Add(this.pnlResultsHeader);
            this.splitMain.Panel2.Text = "Panel2";
            //
            // pnlChatTools  (saved questions bar above the conversation)
            //
            this.pnlChatTools.Controls.Add(this.cboSaved);
            this.pnlChatTools.Controls.Add(this.lblSaved);
            this.pnlChatTools.Controls.Add(this.btnSaveQuestion);
            this.pnlChatTools.Controls.Add(this.btnDeleteQuestion);
            this.pnlChatTools.Controls.Add(this.btnTeach);
            this.pnlChatTools.Controls.Add(this.btnRules);
            this.pnlChatTools.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlChatTools.Location = new System.Drawing.Point(0, 0);
            this.pnlChatTools.Name = "pnlChatTools";
            this.pnlChatTools.Padding = new System.Windows.Forms.Padding(4);
            this.pnlChatTools.Size = new System.Drawing.Size(560, 36);
            this.pnlChatTools.TabIndex = 3;
            //
            // cboSaved
            //
            this.cboSaved.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cboSaved.Location = new System.Drawing.Point(110, 6);
            this.cboSaved.Name = "cboSaved";
            this.cboSaved.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cboSaved.Properties.DropDownRows = 15;
            this.cboSaved.Properties.NullValuePrompt = "Pick a saved question to ask it";
            this.cboSaved.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cboSaved.Size = new System.Drawing.Size(150, 24);
            this.cboSaved.TabIndex = 0;
            this.cboSaved.SelectedIndexChanged += new System.EventHandler(this.cboSaved_SelectedIndexChanged);
            //
            // lblSaved
            //
            this.lblSaved.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblSaved.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblSaved.Location = new System.Drawing.Point(6, 6);
            this.lblSaved.Name = "lblSaved";
            this.lblSaved.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.lblSaved.Size = new System.Drawing.Size(104, 24);
            this.lblSaved.TabIndex = 5;
            this.lblSaved.Text = "Saved questions:";
            //
            // btnSaveQuestion
            //
            this.btnSaveQuestion.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSaveQuestion.Location = new System.Drawing.Point(260, 6);
            this.btnSaveQuestion.Name = "btnSaveQuestion";
            this.btnSaveQuestion.Size = new System.Drawing.Size(90, 24);
            this.btnSaveQuestion.TabIndex = 1;
            this.btnSaveQuestion.Text = "Save question";
            this.btnSaveQuestion.ToolTip = "Save the question in the box (or the last one asked) to the list, for everyone";
            this.btnSaveQuestion.Click += new System.EventHandler(this.btnSaveQuestion_Click);
            //
            // btnDeleteQuestion
            //
            this.btnDeleteQuestion.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnDeleteQuestion.Enabled = false;
            this.btnDeleteQuestion.Location = new System.Drawing.Point(350, 6);
            this.btnDeleteQuestion.Name = "btnDeleteQuestion";
            this.btnDeleteQuestion.Size = new System.Drawing.Size(56, 24);
            this.btnDeleteQuestion.TabIndex = 2;
            this.btnDeleteQuestion.Text = "Delete";
            this.btnDeleteQuestion.ToolTip = "Remove the selected saved question from the list";
            this.btnDeleteQuestion.Click += new System.EventHandler(this.btnDeleteQuestion_Click);
            //
            // btnTeach
            //
            this.btnTeach.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnTeach.Enabled = false;
            this.btnTeach.Location = new System.Drawing.Point(406, 6);
            this.btnTeach.Name = "btnTeach";
            this.btnTeach.Size = new System.Drawing.Size(96, 24);
            this.btnTeach.TabIndex = 3;
            this.btnTeach.Text = "Wrong? Teach it";
            this.btnTeach.ToolTip = "Tell Ask Ferox what was wrong with the last answer and save a rule so it gets it right next time";
            this.btnTeach.Click += new System.EventHandler(this.btnTeach_Click);
            //
            // btnRules
            //
            this.btnRules.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnRules.Location = new System.Drawing.Point(502, 6);
            this.btnRules.Name = "btnRules";
            this.btnRules.Size = new System.Drawing.Size(52, 24);
            this.btnRules.TabIndex = 4;
            this.btnRules.Text = "Rules";
            this.btnRules.ToolTip = "See and maintain the rules Ask Ferox has been taught";
            this.btnRules.Click += new System.EventHandler(this.btnRules_Click);
            //
            // rtbChat
            //
            this.rtbChat.BackColor = System.Drawing.Color.White;
            this.rtbChat.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbChat.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbChat.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.rtbChat.Location = new System.Drawing.Point(0, 36);
            this.rtbChat.Name = "rtbChat";
            this.rtbChat.ReadOnly = true;
            this.rtbChat.Size = new System.Drawing.Size(560, 533);
            this.rtbChat.TabIndex = 2;
            this.rtbChat.TabStop = false;
            this.rtbChat.Text = "";
            //
            // pnlStatus
            //
            this.pnlStatus.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.pnlStatus.Controls.Add(this.lblStatus);
            this.pnlStatus.Controls.Add(this.progressWorking);
            this.pnlStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlStatus.Location = new System.Drawing.Point(0, 569);
            this.pnlStatus.Name = "pnlStatus";
            this.pnlStatus.Size = new System.Drawing.Size(560, 28);
            this.pnlStatus.TabIndex = 1;
            this.pnlStatus.Padding = new System.Windows.Forms.Padding(6, 4, 6, 4);
            //
            // lblStatus
            //
            this.lblStatus.Appearance.ForeColor = System.Drawing.Color.DimGray;
            this.lblStatus.Appearance.Options.UseForeColor = true;
            this.lblStatus.AutoEllipsis = true;
            this.lblStatus.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblStatus.Location = new System.Drawing.Point(6, 4);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(428, 20);
            this.lblStatus.TabIndex = 0;
            //
            // progressWorking
            //
            this.progressWorking.Dock = System.Windows.Forms.DockStyle.Right;
            this.progressWorking.EditValue = 0;
            this.progressWorking.Location = new System.Drawing.Point(434, 4);
            this.progressWorking.Name = "progressWorking";
            this.progressWorking.Size = new System.Drawing.Size(120, 20);
            this.progressWorking.TabIndex = 1;
            this.progressWorking.Visible = false;
            //
            // pnlInput
            //
            this.pnlInput.Controls.Add(this.txtQuestion);
            this.pnlInput.Controls.Add(this.pnlButtons);
            this.pnlInput.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlInput.Location = new System.Drawing.Point(0, 597);
            this.pnlInput.Name = "pnlInput";
            this.pnlInput.Padding = new System.Windows.Forms.Padding(4);
            this.pnlInput.Size = new System.Drawing.Size(560, 124);
            this.pnlInput.TabIndex = 0;
            //
            // txtQuestion
            //
            this.txtQuestion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtQuestion.Location = new System.Drawing.Point(6, 6);
            this.txtQuestion.Name = "txtQuestion";
            this.txtQuestion.Properties.Appearance.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.txtQuestion.Properties.Appearance.Options.UseFont = true;
            this.txtQuestion.Properties.NullValuePrompt = "Ask a question about your Ferox data, e.g. \"What were this month's sales per branch?\"  (Enter to send, Shift+Enter for a new line)";
            this.txtQuestion.Properties.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtQuestion.Size = new System.Drawing.Size(438, 112);
            this.txtQuestion.TabIndex = 0;
            this.txtQuestion.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtQuestion_KeyDown);
            //
            // pnlButtons
            //
            this.pnlButtons.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.pnlButtons.Controls.Add(this.btnPrintChat);
            this.pnlButtons.Controls.Add(this.btnNewChat);
            this.pnlButtons.Controls.Add(this.btnStop);
            this.pnlButtons.Controls.Add(this.btnAsk);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlButtons.Location = new System.Drawing.Point(444, 6);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(110, 112);
            this.pnlButtons.TabIndex = 1;
            //
            // btnPrintChat
            //
            this.btnPrintChat.Location = new System.Drawing.Point(6, 84);
            this.btnPrintChat.Name = "btnPrintChat";
            this.btnPrintChat.Size = new System.Drawing.Size(100, 28);
            this.btnPrintChat.TabIndex = 3;
            this.btnPrintChat.Text = "Print / Export";
            this.btnPrintChat.ToolTip = "Preview the conversation to print it or export it (PDF, Word, Excel, e-mail)";
            this.btnPrintChat.Click += new System.EventHandler(this.btnPrintChat_Click);
            //
            // btnNewChat
            //
            this.btnNewChat.Location = new System.Drawing.Point(6, 52);
            this.btnNewChat.Name = "btnNewChat";
            this.btnNewChat.Size = new System.Drawing.Size(100, 28);
            this.btnNewChat.TabIndex = 2;
            this.btnNewChat.Text = "New chat";
            this.btnNewChat.ToolTip = "Start a new conversation (Ask Ferox forgets the earlier questions)";
            this.btnNewChat.Click += new System.EventHandler(this.btnNewChat_Click);
            //
            // btnStop
            //
            this.btnStop.Location = new System.Drawing.Point(6, 4);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(100, 44);
            this.btnStop.TabIndex = 1;
            this.btnStop.Text = "Stop";
            this.btnStop.Visible = false;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            //
            // btnAsk
            //
            this.btnAsk.Appearance.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.btnAsk.Appearance.Options.UseFont = true;
            this.btnAsk.Location = new System.Drawing.Point(6, 4);
            this.btnAsk.Name = "btnAsk";
            this.btnAsk.Size = new System.Drawing.Size(100, 44);
            this.btnAsk.TabIndex = 0;
            this.btnAsk.Text = "Ask";
            this.btnAsk.Click += new System.EventHandler(this.btnAsk_Click);
            //
            // gridResults
            //
            this.gridResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridResults.Location = new System.Drawing.Point(0, 36);
            this.gridResults.MainView = this.viewResults;
            this.gridResults.Name = "gridResults";
            this.gridResults.Size = new System.Drawing.Size(614, 685);
            this.gridResults.TabIndex = 1;
            this.gridResults.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.viewResults});
            //
            // viewResults
            //
            this.viewResults.GridControl = this.gridResults;
            this.viewResults.Name = "viewResults";
            this.viewResults.OptionsBehavior.Editable = false;
            this.viewResults.OptionsFind.AlwaysVisible = true;
            this.viewResults.OptionsView.ColumnAutoWidth = false;
            this.viewResults.OptionsView.ShowFooter = true;
            this.viewResults.OptionsView.ShowGroupPanel = false;
            //
            // pnlResultsHeader
            //
            this.pnlResultsHeader.Controls.Add(this.cboResults);
            this.pnlResultsHeader.Controls.Add(this.lblResults);
            this.pnlResultsHeader.Controls.Add(this.btnShowSql);
            this.pnlResultsHeader.Controls.Add(this.btnExport);
            this.pnlResultsHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlResultsHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlResultsHeader.Name = "pnlResultsHeader";
            this.pnlResultsHeader.Padding = new System.Windows.Forms.Padding(4);
            this.pnlResultsHeader.Size = new System.Drawing.Size(614, 36);
            this.pnlResultsHeader.TabIndex = 0;
            //
            // cboResults
            //
            this.cboResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cboResults.Location = new System.Drawing.Point(80, 6);
            this.cboResults.Name = "cboResults";
            this.cboResults.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cboResults.Properties.NullValuePrompt = "Lists Ask Ferox shows you appear here";
            this.cboResults.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cboResults.Size = new System.Drawing.Size(322, 24);
            this.cboResults.TabIndex = 0;
            this.cboResults.SelectedIndexChanged += new System.EventHandler(this.cboResults_SelectedIndexChanged);
            //
            // btnShowSql
            //
            this.btnShowSql.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnShowSql.Enabled = false;
            this.btnShowSql.Location = new System.Drawing.Point(402, 6);
            this.btnShowSql.Name = "btnShowSql";
            this.btnShowSql.Size = new System.Drawing.Size(96, 24);
            this.btnShowSql.TabIndex = 1;
            this.btnShowSql.Text = "Show query";
            this.btnShowSql.ToolTip = "Show the SQL query behind this list";
            this.btnShowSql.Click += new System.EventHandler(this.btnShowSql_Click);
            //
            // btnExport
            //
            this.btnExport.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnExport.Enabled = false;
            this.btnExport.Location = new System.Drawing.Point(498, 6);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(110, 24);
            this.btnExport.TabIndex = 2;
            this.btnExport.Text = "Export to Excel";
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            //
            // lblResults
            //
            this.lblResults.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblResults.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblResults.Location = new System.Drawing.Point(6, 6);
            this.lblResults.Name = "lblResults";
            this.lblResults.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.lblResults.Size = new System.Drawing.Size(74, 24);
            this.lblResults.TabIndex = 3;
            this.lblResults.Text = "Results:";
            //
            // frmAskFerox
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1184, 721);
            this.Controls.Add(this.splitMain);
            this.MinimumSize = new System.Drawing.Size(800, 500);
            this.Name = "frmAskFerox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Ask Ferox";
            this.Load += new System.EventHandler(this.frmAskFerox_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAskFerox_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain.Panel1)).EndInit();
            this.splitMain.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain.Panel2)).EndInit();
            this.splitMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).EndInit();
            this.splitMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnlChatTools)).EndInit();
            this.pnlChatTools.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cboSaved.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlStatus)).EndInit();
            this.pnlStatus.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.progressWorking.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlInput)).EndInit();
            this.pnlInput.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtQuestion.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlButtons)).EndInit();
            this.pnlButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridResults)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewResults)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlResultsHeader)).EndInit();
            this.pnlResultsHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cboResults.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
