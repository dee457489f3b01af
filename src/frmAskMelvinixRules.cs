/*
 * Loads the shared rules into an editable grid, keeps a snapshot of each saved rule's text and
 * Active flag, and compares against that snapshot to find edits. New rows stay in memory with ID
 * zero until Save, while Delete goes to the database at once. Save writes new and changed rows,
 * logs each one, and reloads only when every write succeeded. Closing runs the same change check
 * and can save or cancel first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using FeroxDataLib;

namespace RalneRa
{
    /// <summary>
    /// Lets the user manage the shared list of "Ask Melvinix" rules, which are
    /// followed by the assistant on every question, by every user.
    /// </summary>
    public partial class frmAskMelvinixRules
    {
        // The list of rules shown in the grid.
        private BindingList<AskFeroxRule> _rules = new BindingList<AskFeroxRule>();

        // The rules as they were when last loaded or saved, keyed by ID, so that
        // changes can be worked out without going back to the database.
        private Dictionary<int, Tuple<string, bool>> _original = new Dictionary<int, Tuple<string, bool>>();

        public frmAskMelvinixRules()
        {
            InitializeComponent();
        }

        private void frmAskMelvinixRules_Load(object sender, EventArgs e)
        {
            LoadRules();
        }

        /// <summary>
        /// Reads the rules from the database and shows them in the grid.
        /// </summary>
        private void LoadRules()
        {
            List<AskFeroxRule> rules;
            try
            {
                // A failure here leaves the list and snapshot as they were, so the grid keeps
                // showing what it showed before, or nothing on first load.
                rules = AskFeroxStore.GetRules(false);
            }
            catch (Exception ex) when (ex is SqlException || ex is System.Configuration.ConfigurationErrorsException)
            {
                XtraMessageBox.Show(this, "The rules could not be loaded: " + ex.Message, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _rules = new BindingList<AskFeroxRule>(rules);
            // Rule IDs from the store must be unique, because ToDictionary throws on a repeated
            // key.
            _original = rules.ToDictionary(r => r.ID, r => Tuple.Create(r.RuleText, r.Active));
            // Binding a new list replaces the grid's rows and drops any rows added since the last
            // load.
            gridRules.DataSource = _rules;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // A new rule has an ID of zero; it is only saved when
            // "Save changes" is clicked.
            AskFeroxRule newRule = new AskFeroxRule
            {
                Active = true,
                RuleText = "",
                CreatedOn = DateTime.Now,
                CreatedBy = AppSession.UserName
            };
            _rules.Add(newRule);

            // The new row is last in the list, so with three rules it has index 3 and gets focus
            // with its text editor open.
            viewRules.FocusedRowHandle = viewRules.GetRowHandle(_rules.Count - 1);
            viewRules.FocusedColumn = colRuleText;
            viewRules.ShowEditor();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Null when no row is focused, for example in an empty grid.
            AskFeroxRule rule = viewRules.GetFocusedRow() as AskFeroxRule;
            if (rule == null)
            {
                return;
            }

            DialogResult answer = XtraMessageBox.Show(this,
                "Delete this rule for everyone?\n\n" + rule.RuleText, Text,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (answer != DialogResult.Yes)
            {
                return;
            }

            // A row with ID zero was never stored, so it is only taken off the list, and nothing
            // is deleted or logged.
            if (rule.ID > 0)
            {
                try
                {
                    AskFeroxStore.DeleteRule(rule.ID);
                }
                catch (SqlException ex)
                {
                    XtraMessageBox.Show(this, "The rule could not be deleted: " + ex.Message, Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                AskFeroxLog.Write(AppSession.UserName, "RULE-DELETED", rule.RuleText);
                // Dropping the snapshot entry keeps it in step with the rules that are still
                // stored.
                _original.Remove(rule.ID);
            }

            _rules.Remove(rule);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // On failure the list is not reloaded, so the user's unsaved edits stay on screen; on
            // success the reload gives new rows their real IDs.
            if (SaveChanges())
            {
                LoadRules();
            }
        }

        /// <summary>
        /// Whether anything in the list has been added or changed.
        /// </summary>
        private bool HasChanges()
        {
            // Commits a cell that is still being edited so its value is counted.
            viewRules.CloseEditor();
            viewRules.UpdateCurrentRow();

            // A new row counts only if it has text, which matches the rows SaveChanges skips.
            return _rules.Any(r => r.ID == 0
                ? !string.IsNullOrWhiteSpace(r.RuleText)
                : IsChanged(r));
        }

        /// <summary>
        /// Whether a rule that has already been saved has been changed - its
        /// text or whether it is switched on.
        /// </summary>
        private bool IsChanged(AskFeroxRule r)
        {
            Tuple<string, bool> original;
            // A rule missing from the snapshot counts as changed, and null text is compared as "".
            // Text is not trimmed here, so "Be brief " against "Be brief" counts as changed.
            return !_original.TryGetValue(r.ID, out original)
                || original.Item1 != (r.RuleText ?? "")
                || original.Item2 != r.Active;
        }

        /// <summary>
        /// Saves the rules that have changed - the new ones that have text,
        /// and the ones whose text or switch the user has altered. False on a
        /// changed rule the user has left empty, or when the database can't be reached.
        /// </summary>
        private bool SaveChanges()
        {
            viewRules.CloseEditor();
            viewRules.UpdateCurrentRow();

            string user = AppSession.UserName;
            try
            {
                // Walks a copy of the bound list rather than the list itself.
                foreach (AskFeroxRule r in _rules.ToList())
                {
                    // The trimmed text is what gets stored and logged.
                    string text = (r.RuleText ?? "").Trim();

                    if (r.ID == 0)
                    {
                        if (text.Length == 0)
                        {
                            // A blank new row is just one that wasn't filled
                            // in; there would be nothing to save.
                            continue;
                        }
                        // AddRule is given only the text, so a new row with Active unticked needs
                        // a second call that sets it to false.
                        int newID = AskFeroxStore.AddRule(text);
                        // The row takes its ID at once, so a save after a later failure does not
                        // add it again.
                        r.ID = newID;
                        if (!r.Active)
                        {
                            AskFeroxStore.UpdateRule(newID, text, false);
                        }
                        AskFeroxLog.Write(user, "RULE-SAVED", text);
                        _original[newID] = Tuple.Create(r.RuleText ?? "", r.Active);
                    }
                    else if (IsChanged(r))
                    {
                        if (text.Length == 0)
                        {
                            // The save stops here, and rules handled earlier in the loop stay
                            // written.
                            XtraMessageBox.Show(this, "A rule can't be empty. Delete it instead, or untick Active.", Text,
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return false;
                        }
                        // The rule is rewritten whole - its text and its switch.
                        AskFeroxStore.UpdateRule(r.ID, text, r.Active);
                        // Inactive rules are logged with a prefix so the log shows the switch.
                        AskFeroxLog.Write(user, "RULE-CHANGED", (r.Active ? "" : "(inactive) ") + text);
                        _original[r.ID] = Tuple.Create(r.RuleText ?? "", r.Active);
                    }
                }
            }
            catch (Exception ex) when (ex is SqlException || ex is ArgumentException)
            {
                XtraMessageBox.Show(this, "The rules could not all be saved: " + ex.Message, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Confirms the close when there are changes that haven't been saved.
        /// </summary>
        private void frmAskMelvinixRules_FormClosing(object sender, FormClosingEventArgs e)
        {
            // HasChanges also commits any open cell edit before checking.
            if (!HasChanges())
            {
                return;
            }

            DialogResult answer = XtraMessageBox.Show(this, "Save your changes to the rules?", Text,
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

            if (answer == DialogResult.Cancel)
            {
                // Cancel keeps the form open with the edits in place.
                e.Cancel = true;
                return;
            }

            // No closes and drops the edits; Yes closes only if the save worked.
            if (answer == DialogResult.Yes && !SaveChanges())
            {
                e.Cancel = true;
            }
        }
    }
}
