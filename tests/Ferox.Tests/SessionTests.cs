using System;
using System.Threading;
using FeroxDataLib;
using RalneRa;
using Xunit;

namespace Ferox.Tests
{
    /// <summary>AskMelvinixSession against the Claude and SQL Server stand-ins, as the window joins it.</summary>
    public class SessionTests
    {
        public SessionTests() { AppSession.UserName = "tester"; }

        private static AskMelvinixSession Session() { return new AskMelvinixSession(AskMelvinixSettings.ApiKey); }

        [Fact]
        public void AQuestionWithAToolRoundIsAnsweredAndKeptInTheHistory()
        {
            AskMelvinixSession session = Session();
            AskMelvinixAnswer answer = session.AskAsync("Please describe InvoiceHeader", CancellationToken.None).Result;
            Assert.False(answer.IsProblem, answer.Text);
            Assert.Contains("**describe_table** says:", answer.Text);
            Assert.Contains("- dbo.InvoiceHeader columns:", answer.Text);
            Assert.True(session.HasHistory);
            Assert.Equal("Please describe InvoiceHeader", session.LastQuestion);

            answer = session.AskAsync("How many items: SELECT COUNT(*) AS Items FROM Inventory", CancellationToken.None).Result;
            Assert.Contains("- 5", answer.Text);
        }
    }
}
