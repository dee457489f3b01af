/*
 * Exercises AskFeroxStore against the database. It covers rule round-trips with their audit
 * fields, saved questions with repeated wording, and the checks on empty and long text. Each test
 * deletes the rows it creates.
 */
using System;
using System.Linq;
using FeroxDataLib;
using RalneRa;
using Xunit;

namespace Ferox.Tests
{
    /// <summary>AskFeroxStore against the SQL Server stand-in: tables made on first use, rules, saved questions.</summary>
    public class StoreTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test starts as "tester", the name the
        /// store records as creator or changer.
        /// </summary>
        public StoreTests() { AppSession.UserName = "tester"; }

        [Fact]
        public void RulesRoundTripWithActiveAndChangedBy()
        {
            // The text is trimmed before it is stored.
            int id = AskFeroxStore.AddRule("  Leave out cancelled invoices.  ");
            AskFeroxRule added = AskFeroxStore.GetRules(false).Single(r => r.ID == id);
            Assert.Equal("Leave out cancelled invoices.", added.RuleText);
            Assert.True(added.Active);
            Assert.Equal("tester", added.CreatedBy);
            // A new rule has no changer and no change time until it is updated.
            Assert.Null(added.ChangedBy);
            Assert.Null(added.ChangedOn);
            Assert.Contains(AskFeroxStore.GetRules(true), r => r.ID == id);

            // Switching user shows that ChangedBy comes from the session at update time, not from
            // the creator.
            AppSession.UserName = "manager";
            AskFeroxStore.UpdateRule(id, "Leave out cancelled and deleted invoices.", false);
            AskFeroxRule changed = AskFeroxStore.GetRules(false).Single(r => r.ID == id);
            Assert.Equal("Leave out cancelled and deleted invoices.", changed.RuleText);
            Assert.False(changed.Active);
            Assert.Equal("manager", changed.ChangedBy);
            // ChangedOn is stamped close to the local current time; Duration allows a difference
            // in either direction.
            Assert.True((DateTime.Now - changed.ChangedOn.Value).Duration() < TimeSpan.FromMinutes(1));
            Assert.DoesNotContain(AskFeroxStore.GetRules(true), r => r.ID == id);

            AskFeroxStore.DeleteRule(id);
            Assert.DoesNotContain(AskFeroxStore.GetRules(false), r => r.ID == id);
        }

        [Fact]
        public void SaveQuestionKeepsOneCopyOfTheSameWording()
        {
            int first = AskFeroxStore.SaveQuestion("Which customers owe us money?");
            // The same wording after trimming returns the first ID instead of adding a row.
            int again = AskFeroxStore.SaveQuestion("  Which customers owe us money?  ");
            Assert.Equal(first, again);
            AskFeroxSavedQuestion saved = Assert.Single(AskFeroxStore.GetSavedQuestions(), q => q.Question == "Which customers owe us money?");
            Assert.Equal("tester", saved.CreatedBy);
            AskFeroxStore.DeleteSavedQuestion(first);
            Assert.DoesNotContain(AskFeroxStore.GetSavedQuestions(), q => q.ID == first);
        }

        [Fact]
        public void EmptyTextIsRefusedAndLongTextIsCut()
        {
            Assert.Throws<ArgumentException>(() => AskFeroxStore.AddRule("   "));
            // Null text is refused like whitespace-only text.
            Assert.Throws<ArgumentException>(() => AskFeroxStore.SaveQuestion(null));
            int id = AskFeroxStore.AddRule(new string('r', 1200));
            // The 1200-character rule is cut to MaxRuleLength rather than refused.
            Assert.Equal(AskFeroxStore.MaxRuleLength, AskFeroxStore.GetRules(false).Single(r => r.ID == id).RuleText.Length);
            AskFeroxStore.DeleteRule(id);
        }
    }
}
