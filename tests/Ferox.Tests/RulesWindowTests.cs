/*
 * Drives the rules window against the database. The test adds a rule through AskFeroxStore, opens
 * the window on the UI thread, edits and adds rows through the grid, and checks each save by
 * reading the store back. It then forces a save to fail part-way with a unique index. After that
 * it checks that blank text is refused, tests the close prompt, deletes a row, and removes its
 * rules at the end.
 */
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using FeroxDataLib;
using RalneRa;
using Xunit;

namespace Ferox.Tests
{
    /// <summary>The Rules window lists, adds, edits, switches off and deletes rules.</summary>
    public class RulesWindowTests
    {
        /// <summary>
        /// Commits text into a grid cell the way typing would. It selects the cell, opens its
        /// editor, sets the editor's text and ends the edit so the value reaches the bound rule.
        /// </summary>
        private static void Type(DataGridView grid, int row, string column, string text)
        {
            grid.CurrentCell = grid.Rows[row].Cells[column];
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            grid.EndEdit();
        }

        /// <summary>
        /// Runs one statement straight against the main database, outside the store, here to add or
        /// drop the index.
        /// </summary>
        private static void Sql(string statement)
        {
            using (var connection = new SqlConnection(DbConfig.MainConnectionString))
            using (var command = new SqlCommand(statement, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void RulesAreMaintainedFromTheGrid()
        {
            AppSession.UserName = "tester";
            // Added before the window opens so that its load lists this rule.
            int existing = AskFeroxStore.AddRule("Branch means Warehouse.");
            Ui.Run(() =>
            {
                var form = new frmAskMelvinixRules();
                form.Show();
                Application.DoEvents();
                DataGridView grid = Ui.Get<GridControl>(form, "gridRules").Controls.OfType<DataGridView>().Single();
                // Reads the window's private rule list afresh on each call instead of holding one
                // reference.
                BindingList<AskFeroxRule> rules() => Ui.Get<BindingList<AskFeroxRule>>(form, "_rules");
                // Grid rows follow the binding list's order, so the list index is the grid row.
                int row = rules().IndexOf(rules().Single(r => r.ID == existing));
                Assert.Equal("Branch means Warehouse.", grid.Rows[row].Cells["RuleText"].Value);

                Type(grid, row, "RuleText", "Branch means the Warehouse column.");
                grid.Rows[row].Cells["Active"].Value = false;
                Ui.Click(form, "btnAdd");
                // After Add, the new row's cell is already being edited, so its editor takes the
                // text.
                grid.EditingControl.Text = "Quantities are whole numbers.";
                Ui.Click(form, "btnSave");

                // GetRules(false) also returns inactive rules, while GetRules(true) returns only
                // active ones, which is where the new rule must appear.
                AskFeroxRule edited = AskFeroxStore.GetRules(false).Single(r => r.ID == existing);
                Assert.Equal("Branch means the Warehouse column.", edited.RuleText);
                Assert.False(edited.Active);
                AskFeroxRule added = AskFeroxStore.GetRules(true).Single(r => r.RuleText == "Quantities are whole numbers.");
                Assert.Contains(rules(), r => r.ID == added.ID);

                // A write that fails part-way (here a second copy of a rule, refused by an index)
                // leaves the rules before it saved once: the save after the fix does not add them again.
                Sql("CREATE UNIQUE INDEX UX_RuleText ON dbo.AskFeroxRules (RuleText)");
                Ui.Click(form, "btnAdd");
                grid.EditingControl.Text = "Prices include VAT.";
                Ui.Click(form, "btnAdd");
                grid.EditingControl.Text = "Quantities are whole numbers.";
                // "Prices include VAT." is written first; the index then refuses the second
                // "Quantities are whole numbers.", giving exactly one message box.
                Assert.Single(Ui.Answering("OK", () => Ui.Click(form, "btnSave")));
                Type(grid, rules().Count - 1, "RuleText", "Prices are in rand.");
                // Renaming the failed row lets the second save go through with no message.
                Assert.Empty(Ui.Answering("OK", () => Ui.Click(form, "btnSave")));
                // A single copy shows that the row written by the first save was not inserted
                // again.
                Assert.Single(AskFeroxStore.GetRules(false), r => r.RuleText == "Prices include VAT.");
                Sql("DROP INDEX UX_RuleText");

                row = rules().IndexOf(rules().Single(r => r.ID == existing));
                Type(grid, row, "RuleText", "  ");
                // Blank text is refused with this message, and the stored text stays as it was.
                Assert.Equal(new[] { "A rule can't be empty. Delete it instead, or untick Active." },
                    Ui.Answering("OK", () => Ui.Click(form, "btnSave")));
                Assert.Equal("Branch means the Warehouse column.", AskFeroxStore.GetRules(false).Single(r => r.ID == existing).RuleText);

                // The blank edit is still pending, so closing asks to save, and Cancel keeps the
                // window open.
                Assert.Equal(new[] { "Save your changes to the rules?" }, Ui.Answering("Cancel", () => form.Close()));
                Assert.True(form.Visible);

                grid.CurrentCell = grid.Rows[rules().IndexOf(rules().Single(r => r.ID == added.ID))].Cells["RuleText"];
                Ui.Answering("Yes", () => Ui.Click(form, "btnDelete"));
                // The row is gone from the database right after the Yes answer, without a Save.
                Assert.DoesNotContain(AskFeroxStore.GetRules(false), r => r.ID == added.ID);

                // Answering No closes the window without saving, dropping the blank edit.
                Ui.Answering("No", () => form.Close());
                Assert.False(form.Visible);
                Assert.Equal("Branch means the Warehouse column.", AskFeroxStore.GetRules(false).Single(r => r.ID == existing).RuleText);
            });
            // Cleanup runs after the UI work and removes the first rule and both "Prices" rules;
            // the added rule was already deleted above.
            foreach (AskFeroxRule rule in AskFeroxStore.GetRules(false).Where(r => r.ID == existing || r.RuleText.StartsWith("Prices")))
            {
                AskFeroxStore.DeleteRule(rule.ID);
            }
        }
    }
}
