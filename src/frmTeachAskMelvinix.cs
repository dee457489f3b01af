/*
 * Turns a user's correction of the assistant's last answer into a standing rule. btnDraft_Click
 * sends the typed correction to the session's DraftRuleAsync and puts the reply in the editable
 * rule box. btnSave_Click stores the text with AskFeroxStore.AddRule, logs it, exposes it
 * through SavedRule and closes the dialog with OK. The _cancel field is shared by the two paths:
 * it is set only while a draft runs, it blocks a second draft, and closing the form cancels it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using FeroxDataLib;

namespace RalneRa
{
    /// <summary>Teach Ask Melvinix: the user describes what was wrong and what is right, Claude
    /// drafts a standing rule, and the user reviews/edits it before it is saved.</summary>
    public partial class frmTeachAskMelvinix : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Null when the form is built with the parameterless constructor; Load then shows "(none)"
        /// and drafting does nothing.
        /// </summary>
        private readonly AskMelvinixSession _session;
        private CancellationTokenSource _cancel;

        public frmTeachAskMelvinix()
        {
            InitializeComponent();
        }

        public frmTeachAskMelvinix(AskMelvinixSession session) : this()
        {
            _session = session;
        }

        /// <summary>The rule that was saved (null if the user cancelled).</summary>
        public string SavedRule { get; private set; }

        private void frmTeachAskMelvinix_Load(object sender, EventArgs e)
        {
            // Shows which question the correction refers to, so the user knows what is being
            // corrected.
            lblQuestion.Text = "Question: " + (_session?.LastQuestion ?? "(none)");
            ActiveControl = txtCorrection;
        }

        private async void btnDraft_Click(object sender, EventArgs e)
        {
            var correction = (txtCorrection.Text ?? "").Trim();
            if (correction.Length == 0)
            {
                lblStatus.Text = "First say what was wrong and what is right.";
                txtCorrection.Focus();
                return;
            }

            // A non-null _cancel means a draft is already running, so a second click is ignored
            // until the first one finishes.
            if (_session == null || _cancel != null) return;
            SetBusy(true);
            _cancel = new CancellationTokenSource();
            try
            {
                var reply = await _session.DraftRuleAsync(correction, _cancel.Token);
                // The form may have closed during the await; returning here avoids writing to
                // disposed controls.
                if (IsDisposed) return;

                // On a problem reply only the status line changes, and any rule text already in
                // the box is kept.
                if (reply.IsProblem)
                {
                    lblStatus.Text = reply.Text;
                    return;
                }

                txtRule.Text = reply.Text;
                lblStatus.Text = "Check the rule, change it if needed, then click Save rule.";
                txtRule.Focus();
            }
            catch (OperationCanceledException)
            {
                // The form was closed while the draft was in flight.
            }
            finally
            {
                // Clearing _cancel is what lets the next draft start; SetBusy is skipped if the
                // form is already gone.
                _cancel?.Dispose();
                _cancel = null;
                if (!IsDisposed) SetBusy(false);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            var rule = (txtRule.Text ?? "").Trim();
            if (rule.Length == 0)
            {
                lblStatus.Text = "There is no rule to save yet: click Draft the rule, or type it yourself.";
                return;
            }

            try
            {
                // Only SQL and configuration errors are caught below; any other exception passes
                // out of the handler.
                AskFeroxStore.AddRule(rule);
            }
            catch (Exception ex) when (ex is System.Data.SqlClient.SqlException ||
                                       ex is System.Configuration.ConfigurationErrorsException)
            {
                // The dialog stays open with the rule text intact, so the user can try to save
                // again.
                XtraMessageBox.Show(this, "The rule could not be saved: " + ex.Message, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // The rule is logged only after the store accepted it.
            AskFeroxLog.Write(AppSession.UserName, "RULE-SAVED", rule);
            SavedRule = rule;
            // Setting DialogResult closes the modal dialog, and the caller can then read
            // SavedRule.
            DialogResult = DialogResult.OK;
        }

        private void SetBusy(bool busy)
        {
            // btnCancel stays enabled: Escape must still be able to close the form.
            btnDraft.Enabled = btnSave.Enabled = txtCorrection.Enabled = !busy;
            // The status text is set only when busy starts; when it ends, the message left by the
            // handler stays.
            if (busy) lblStatus.Text = "Claude is drafting the rule…";
            UseWaitCursor = busy;
        }

        private void frmTeachAskMelvinix_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Signals the token passed to DraftRuleAsync; if that raises
            // OperationCanceledException, the draft handler catches it.
            _cancel?.Cancel();
        }
    }
}
