/*
 * Runs a chat with Claude over the company's SQL Server data and keeps its state between
 * questions. AskAsync sends the whole history on each round. When Claude stops to call tools,
 * RunToolAsync runs each call through DataTools and the results go back as the next user turn,
 * until Claude replies with text or the round limit forces it to. SplitResponse splits every
 * response into three parts: blocks echoed into the history, tool calls to run and text to show. A
 * question that fails or is cancelled is cut back out of the history with Truncate, so the
 * conversation stays as it was before. DraftRuleAsync later reads the last successful question,
 * answer and queries in a separate one-off request.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Anthropic;
using Anthropic.Core;
using Anthropic.Exceptions;
using Anthropic.Models.Beta;
using Anthropic.Models.Beta.Messages;
using FeroxDataLib;

namespace RalneRa
{
    /// <summary>
    /// A conversation with Claude about the company's data: keeps the messages back and forth and relays
    /// Claude's tool calls to the database.
    /// </summary>
    public sealed class AskMelvinixSession
    {
        /// <summary>Ceiling on round trips per question (Claude answering, our results going back).</summary>
        const int MaxToolRounds = 25;

        /// <summary>Rows of the grid shown to Claude with a successful show_results call (the whole result set goes to the grid).</summary>
        const int ShowResultsPreviewRows = 10;

        /// <summary>
        /// Alternating user and assistant turns, including the tool-call and tool-result turns. The
        /// full list is sent with every request, and Truncate is the only thing that shortens it
        /// within a question.
        /// </summary>
        readonly List<BetaMessageParam> _history = new List<BetaMessageParam>();
        readonly AnthropicClient _client;
        /// <summary>
        /// Model and effort are read from AskMelvinixSettings once, in the constructor, so a change
        /// to those settings applies only to sessions created afterwards.
        /// </summary>
        readonly string _model;
        readonly string _effort;

        /// <summary>
        /// The rules block sent with each request (loaded at the start of every question), so staff rules
        /// added while the window is open apply to the next question without reopening the window.
        /// </summary>
        string _rulesBlock;

        /// <summary>The question most recently answered and its answer, for the "answer was wrong" flow to build on.</summary>
        public string LastQuestion { get; private set; }
        /// <summary>
        /// Set together with LastQuestion only when AskAsync returns a real answer. Refusals,
        /// errors and cancellations leave both at the previous question's values.
        /// </summary>
        public string LastAnswer { get; private set; }

        /// <summary>The SQL queries Claude ran for the last answered question (for drafting a rule about them).</summary>
        readonly List<string> _lastQueries = new List<string>();

        /// <summary>The query list for the question being worked on now; swapped into _lastQueries when it's answered.</summary>
        readonly List<string> _currentQueries = new List<string>();

        /// <summary>Called with a short description of what Claude is doing.</summary>
        public event Action<string> Progress;

        /// <summary>Called when Claude publishes a result set for the grid.</summary>
        public event Action<ResultSet> ResultsReady;

        /// <summary>
        /// Nothing is sent until the first question, so a rejected key only shows up later as a
        /// problem answer from AskAsync or DraftRuleAsync.
        /// </summary>
        public AskMelvinixSession(string apiKey)
        {
            _client = new AnthropicClient { ApiKey = apiKey };
            _model = AskMelvinixSettings.Model;
            _effort = AskMelvinixSettings.Effort;
        }

        /// <summary>
        /// Failed questions are truncated away, so a session whose questions have all failed still
        /// reports false.
        /// </summary>
        public bool HasHistory => _history.Count > 0;

        /// <summary>Forget the conversation so far (the window was cleared). The next question starts fresh.</summary>
        public void Reset()
        {
            // Also clears the last question and queries, so a DraftRuleAsync call straight after a
            // reset sends "(none)" for both the question and the answer.
            _history.Clear();
            _lastQueries.Clear();
            LastQuestion = LastAnswer = null;
        }

        public async Task<AskMelvinixAnswer> AskAsync(string question, System.Threading.CancellationToken cancel)
        {
            // The history length before this question. Every failure path cuts the history back to
            // it, so a failed question leaves no turns behind.
            var historyBefore = _history.Count;
            var user = AppSession.UserName;
            AskFeroxLog.Write(user, "QUESTION", question);

            // Rules are reloaded before each question. LoadRulesAsync absorbs only SQL and
            // configuration errors; any other exception escapes AskAsync here, before the question
            // is added to the history.
            _rulesBlock = await LoadRulesAsync(user);

            // Queries from an earlier failed question are discarded here rather than when it
            // failed, so _lastQueries keeps pointing at the last answered question.
            _currentQueries.Clear();
            _history.Add(new BetaUserMessageParam { Content = question });
            try
            {
                // Round 0 is the first request, and rounds continue while Claude calls tools. The
                // request for round MaxToolRounds (25) and any after it is built with tools
                // switched off, so Claude is asked to answer in text.
                for (var round = 0; ; round++)
                {
                    // Checked once per round. Cancellation during a request or a tool call arrives
                    // through the token passed on to those calls instead.
                    cancel.ThrowIfCancellationRequested();
                    var lastRound = round >= MaxToolRounds;
                    Report(round == 0 ? "Thinking…" : "Working out the answer…");

                    // Each round sends the whole history so far, and LogUsage records the token
                    // counts of every round, not just the final one.
                    var response = await _client.Beta.Messages.Create(BuildRequest(lastRound), cancel);
                    LogUsage(user, response);
                    // A missing stop reason becomes an empty string. That matches none of the
                    // checks below, so it is handled like a normal end of turn.
                    var stopReason = response.StopReason == null ? "" : response.StopReason.Raw().ToString();

                    // A refusal removes the question from the history, so a reworded question is
                    // asked in a clean conversation.
                    if (stopReason == "refusal")
                    {
                        Truncate(historyBefore);
                        return Problem("Claude declined to answer that question. Try rewording it.");
                    }

                    SplitResponse(response, out var assistantContent, out var toolCalls, out var text);

                    // Tool results must arrive as the very next user turn, with IDs matching the
                    // tool_use blocks in the echoed assistant turn. That is why the assistant turn
                    // is added first and every call gets a result, errors included.
                    if (stopReason == "tool_use" && toolCalls.Count > 0)
                    {
                        // Claude wants some queries run: echo its turn into the history, run each call,
                        // and send the results back in one user turn.
                        _history.Add(new BetaAssistantMessageParam { Content = assistantContent });
                        // Calls run one after another in the order Claude made them. A SQL error
                        // or refused query becomes an error result rather than ending the
                        // question.
                        var results = new List<BetaContentBlockParam>();
                        foreach (var call in toolCalls)
                            results.Add(await RunToolAsync(call, user, cancel));
                        _history.Add(new BetaUserMessageParam { Content = results });
                        continue;
                    }

                    // For example, stop reason "max_tokens" with a tool call still pending gives
                    // the "too long" message, while an empty response with any other stop reason
                    // gives the generic retry message.
                    if (toolCalls.Count > 0 || assistantContent.Count == 0)
                    {
                        // No text came back at all: either we ran out of rounds while Claude wanted more
                        // queries, or the answer was cut off before any text was written.
                        Truncate(historyBefore);
                        return Problem(stopReason == "max_tokens"
                            ? "The answer was too long to finish. Try asking for less at once."
                            : "Ask Melvinix didn't get a usable answer. Please try again.");
                    }

                    // The final assistant turn stays in the history so a follow-up question can
                    // refer back to this answer.
                    _history.Add(new BetaAssistantMessageParam { Content = assistantContent });
                    // On a max_tokens stop that still produced text, the partial answer is kept
                    // with a note appended instead of failing the question.
                    if (stopReason == "max_tokens")
                        text += Environment.NewLine + Environment.NewLine +
                                "(The answer was cut short. Ask for less at once to see it all.)";
                    // The answer is logged before trimming, so the log holds the raw text
                    // including any truncation note.
                    AskFeroxLog.Write(user, "ANSWER", text);
                    // Whitespace-only text becomes "(no answer)". An example is a response holding
                    // only thinking blocks that ended normally.
                    text = string.IsNullOrWhiteSpace(text) ? "(no answer)" : text.Trim();
                    LastQuestion = question;
                    LastAnswer = text;
                    // The queries are copied rather than shared, because _currentQueries is
                    // cleared at the start of the next question.
                    _lastQueries.Clear();
                    _lastQueries.AddRange(_currentQueries);
                    return new AskMelvinixAnswer { Text = text };
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown after the history is restored, so the caller sees the
                // cancellation itself while the conversation stays usable.
                Truncate(historyBefore);
                AskFeroxLog.Write(user, "CANCELLED", "");
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, from the API or the database, is logged by type and message
                // and returned as a problem answer worded by Describe instead of being thrown.
                Truncate(historyBefore);
                AskFeroxLog.Write(user, "ERROR", ex.GetType().Name + ": " + ex.Message);
                return Problem(Describe(ex));
            }
        }

        /// <summary>
        /// Builds a fresh request from the current history for each round; lastRound only changes
        /// the tool choice.
        /// </summary>
        MessageCreateParams BuildRequest(bool lastRound)
        {
            // ToList copies the history, so the request's message list is not the live list that
            // later rounds keep adding to. MaxTokens of 16000 caps each response, which is where
            // the max_tokens stops handled in AskAsync come from.
            var request = new MessageCreateParams
            {
                Model = _model,
                MaxTokens = 16000,
                System = SystemBlocks(),
                Tools = AskFeroxPrompt.Tools,
                Messages = _history.ToList(),
                OutputConfig = new BetaOutputConfig { Effort = _effort },
                CacheControl = new BetaCacheControlEphemeral(),
                Betas = new ApiEnum<string, AnthropicBeta>[] { "fallback-2026-03-01" },
                Fallbacks = new Default()
            };
            // The with expression copies the request with ToolChoice set to none, which tells the
            // API not to call any tool on this last permitted round.
            if (lastRound)
                request = request with { ToolChoice = new BetaToolChoiceNone() };
            return request;
        }

        /// <summary>
        /// The system prompt for a request, as blocks: the fixed instructions, the company's rules, then
        /// the session context. The rules sit after the fixed part and before the context block so new
        /// staff rules re-use everything already cached; cache_control on a block marks the whole prefix
        /// up to it.
        /// </summary>
        List<BetaTextBlockParam> SystemBlocks()
        {
            var blocks = new List<BetaTextBlockParam>
            {
                new BetaTextBlockParam
                {
                    // The same instruction text is sent as the system prompt of DraftRuleAsync, so
                    // rule drafts are written against the guidance the chat follows. It ends by
                    // saying the company rules come next, and the rules block added below supplies
                    // them.
                    Text = AskFeroxPrompt.Instructions,
                    CacheControl = new BetaCacheControlEphemeral()
                }
            };
            // When no rules were loaded, the rules block is left out and the context block follows
            // the fixed instructions directly.
            if (!string.IsNullOrEmpty(_rulesBlock))
                blocks.Add(new BetaTextBlockParam { Text = _rulesBlock, CacheControl = new BetaCacheControlEphemeral() });
            // The context block is rebuilt on every request and carries no cache mark, so it can
            // change between rounds without disturbing the cached blocks before it.
            blocks.Add(new BetaTextBlockParam { Text = AskFeroxPrompt.Context() });
            return blocks;
        }

        /// <summary>
        /// The company's active rules as the system's rules block: loaded fresh (so rules edited or added
        /// while the window is open apply to the next question). Null when there are none or they can't be read.
        /// </summary>
        static async Task<string> LoadRulesAsync(string user)
        {
            try
            {
                // GetRules runs on a worker thread, so the caller's thread stays free while the
                // database is read.
                var rules = await Task.Run(() => AskFeroxStore.GetRules(true));
                return AskFeroxPrompt.RulesBlock(rules);
            }
            catch (Exception e) when (e is SqlException || e is ConfigurationErrorsException)
            {
                // Only SQL and configuration errors are caught here; the question then goes ahead
                // with the fixed instructions alone.
                AskFeroxLog.Write(user, "RULES-ERROR", e.Message);   // carry on without custom rules
                return null;
            }
        }

        /// <summary>
        /// Asks Claude to turn a staff member's "the last answer was wrong" correction into one rule to add
        /// to the company's rules. Isolated: one single-round call, never touching the chat's
        /// conversational history.
        /// </summary>
        public async Task<AskMelvinixAnswer> DraftRuleAsync(string correction, System.Threading.CancellationToken cancel)
        {
            var user = AppSession.UserName;
            // The prompt is plain text in one user message, in this order: the task, the last
            // question and answer, the queries run, the correction, any existing rules, then the
            // format instructions.
            var input = new StringBuilder();
            input.AppendLine("A staff member says Ask Melvinix got an answer wrong. Write ONE rule to add to Ask Melvinix's company rules so future questions are answered correctly.");
            input.AppendLine();
            input.AppendLine("The question: " + (LastQuestion ?? "(none)"));
            input.AppendLine();
            input.AppendLine("Ask Melvinix's answer: " + (LastAnswer ?? "(none)"));
            // _lastQueries holds only the queries of the last answered question, so queries from a
            // later failed question never appear here.
            if (_lastQueries.Count > 0)
            {
                input.AppendLine();
                input.AppendLine("The SQL queries it ran:");
                // Line breaks inside each query become spaces so each query stays on one "- "
                // line. For example, "SELECT a\r\nFROM t" becomes "SELECT a  FROM t".
                foreach (var q in _lastQueries)
                    input.AppendLine("- " + q.Replace("\r", " ").Replace("\n", " "));
            }
            input.AppendLine();
            input.AppendLine("The staff member's correction: " + correction);
            // Rules are read fresh rather than taken from _rulesBlock, so rules added since the
            // last question are included. If a SQL or configuration error stops the read, drafting
            // goes on without them.
            try
            {
                // The company's existing rules, so Claude writes on top of them instead of repeating
                // an instruction that's already there or overriding one that's wrong.
                var existing = AskFeroxPrompt.RulesBlock(await Task.Run(() => AskFeroxStore.GetRules(true)));
                if (!string.IsNullOrEmpty(existing))
                {
                    input.AppendLine();
                    input.AppendLine("Rules that already exist (don't repeat them; if one of them is what's wrong, write the corrected version):");
                    input.AppendLine(existing);
                }
            }
            catch (Exception e) when (e is SqlException || e is ConfigurationErrorsException) { }
            input.AppendLine();
            input.AppendLine("Write the rule as a general fact or instruction about this company's data (tables, columns, codes, how to calculate something), not about this one question, naming the tables and columns involved. At most three sentences. Reply with the rule text only: no introduction, no quotes, no bullet.");

            try
            {
                // One request with no tools, no history and no cache marks, at a fixed medium
                // effort. The chat's _history is never read or changed, so drafting between
                // questions leaves the conversation untouched.
                var response = await _client.Beta.Messages.Create(new MessageCreateParams
                {
                    Model = _model,
                    MaxTokens = 4000,
                    System = AskFeroxPrompt.Instructions,
                    Messages = new[] { (BetaMessageParam)new BetaUserMessageParam { Content = input.ToString() } },
                    OutputConfig = new BetaOutputConfig { Effort = "medium" },
                    Betas = new ApiEnum<string, AnthropicBeta>[] { "fallback-2026-03-01" },
                    Fallbacks = new Default()
                }, cancel);
                LogUsage(user, response);
                var stopReason = response.StopReason == null ? "" : response.StopReason.Raw().ToString();
                // A refusal returns a problem answer asking the staff member to write the rule by
                // hand.
                if (stopReason == "refusal")
                    return Problem("Claude declined to draft that rule. Write the rule yourself instead.");
                // Only the shown text is kept: tool and thinking blocks are ignored, and text from
                // a failed primary attempt is dropped as it is in the chat.
                SplitResponse(response, out _, out _, out var text);
                // Whitespace, then surrounding double quotes, then whitespace again are stripped.
                // For example, ' "Exclude rows where Cancelled = 1." ' becomes Exclude rows where
                // Cancelled = 1.
                text = (text ?? "").Trim().Trim('"').Trim();
                if (text.Length == 0)
                    return Problem("Claude didn't draft a rule. Write the rule yourself instead.");
                // Drafts longer than 1000 characters keep only their first 1000.
                if (text.Length > AskFeroxStore.MaxRuleLength)
                    text = text.Substring(0, AskFeroxStore.MaxRuleLength);
                AskFeroxLog.Write(user, "RULE-DRAFT", text);
                return new AskMelvinixAnswer { Text = text };
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                // As in AskAsync, cancellation is rethrown and every other failure becomes a
                // logged problem answer.
                AskFeroxLog.Write(user, "ERROR", ex.GetType().Name + ": " + ex.Message);
                return Problem(Describe(ex));
            }
        }

        /// <summary>
        /// Turn a Claude response into history blocks to echo back (text, tool calls, thinking: everything
        /// needed so the API sees a complete turn), any tool calls to run, and the text to show the user
        /// (fallback-model errors swallowed).
        /// </summary>
        static void SplitResponse(BetaMessage response, out List<BetaContentBlockParam> echo,
            out List<BetaToolUseBlock> toolCalls, out string text)
        {
            // All three outputs are always set, never null; text is empty when the response shows
            // no text.
            echo = new List<BetaContentBlockParam>();
            toolCalls = new List<BetaToolUseBlock>();
            var sb = new StringBuilder();

            // If the primary model errored and the API fell back, model_fallback_error blocks precede
            // the fallback model's answer; the answer is what's wanted.
            var content = response.Content;
            // answerStart ends as the index of the last fallback block, or -1 when there is none,
            // and every block before it belongs to the failed attempt. For content [text A,
            // fallback, text B] it is 1, so text A is echoed but not shown and text B is shown.
            var answerStart = -1;
            for (var j = 0; j < content.Count; j++)
            {
                if (content[j].TryPickFallback(out _))
                    answerStart = j;
            }

            for (var i = 0; i < content.Count; i++)
            {
                var block = content[i];
                // With answerStart at -1, no block counts as a fallback error.
                var isFallbackError = i < answerStart;
                if (block.TryPickText(out BetaTextBlock textBlock))
                {
                    // Text is always echoed, even from the failed attempt, so the history mirrors
                    // what the API returned.
                    echo.Add(new BetaTextBlockParam { Text = textBlock.Text });
                    if (!isFallbackError)
                        sb.Append(textBlock.Text);
                }
                else if (block.TryPickFallback(out BetaFallbackBlock fallback))
                {
                    // The fallback block is echoed with its from and to models, so the turn sent
                    // back matches the one received.
                    echo.Add(new BetaFallbackBlockParam
                    {
                        From = new BetaFallbackInfoParam { Model = fallback.From.Model },
                        To = new BetaFallbackInfoParam { Model = fallback.To.Model }
                    });
                }
                else if (!isFallbackError)
                {
                    // Thinking keeps its signature and redacted thinking its data, passed back as
                    // given. Thinking and tool calls before the last fallback are dropped
                    // entirely, so only the answering model's tool calls are run.
                    if (block.TryPickThinking(out BetaThinkingBlock thinking))
                        echo.Add(new BetaThinkingBlockParam { Thinking = thinking.Thinking, Signature = thinking.Signature });
                    else if (block.TryPickRedactedThinking(out BetaRedactedThinkingBlock redacted))
                        echo.Add(new BetaRedactedThinkingBlockParam { Data = redacted.Data });
                    else if (block.TryPickToolUse(out BetaToolUseBlock toolUse))
                    {
                        // Each tool call is both echoed and returned for running, so every echoed
                        // tool_use gets a result in the next turn.
                        echo.Add(new BetaToolUseBlockParam { ID = toolUse.ID, Name = toolUse.Name, Input = toolUse.Input });
                        toolCalls.Add(toolUse);
                    }
                }
            }
            // Text blocks are joined with no separator.
            text = sb.ToString();
        }

        /// <summary>
        /// Always returns a tool_result for the call. Expected failures become error results that
        /// Claude can read and retry, while cancellation and other exceptions propagate to
        /// AskAsync.
        /// </summary>
        async Task<BetaContentBlockParam> RunToolAsync(BetaToolUseBlock call, string user, System.Threading.CancellationToken cancel)
        {
            cancel.ThrowIfCancellationRequested();
            var isError = false;
            string output;
            try
            {
                switch (call.Name)
                {
                    case "list_tables":
                    {
                        // A missing filter is passed on as null.
                        var filter = GetString(call, "name_contains");
                        Report(string.IsNullOrWhiteSpace(filter) ? "Looking at the list of tables…"
                            : "Looking for tables named like '" + filter + "'…");
                        // The token only keeps the work from starting when it is already
                        // cancelled; a database call that has started runs to completion.
                        output = await Task.Run(() => DataTools.ListTables(filter), cancel);
                        break;
                    }
                    case "describe_table":
                    {
                        var table = GetString(call, "table");
                        Report("Checking what is in " + table + "…");
                        output = await Task.Run(() => DataTools.DescribeTable(table), cancel);
                        break;
                    }
                    case "run_query":
                    {
                        var sql = GetString(call, "sql");
                        var purpose = GetString(call, "purpose");
                        Report(string.IsNullOrWhiteSpace(purpose) ? "Running a query…"
                            : Sentence(purpose) + "…");
                        AskFeroxLog.Write(user, "QUERY", sql);
                        // The query is recorded before it runs, so a query that fails is still
                        // listed for rule drafting.
                        if (!string.IsNullOrWhiteSpace(sql)) _currentQueries.Add(sql);
                        // Both the fetch and the text sent back are capped at 200 rows, which
                        // keeps working figures small for Claude.
                        var result = await Task.Run(() => DataTools.RunQuery(sql, DataTools.AssistantRowLimit), cancel);
                        output = DataTools.FormatRows(result, DataTools.AssistantRowLimit);
                        break;
                    }
                    case "show_results":
                    {
                        var sql = GetString(call, "sql");
                        var title = GetString(call, "title");
                        if (string.IsNullOrWhiteSpace(title)) title = "Results";
                        Report("Fetching '" + title + "' for the grid…");
                        AskFeroxLog.Write(user, "SHOW", sql);
                        if (!string.IsNullOrWhiteSpace(sql)) _currentQueries.Add(sql);
                        // The grid limit comes from settings and is read on every call.
                        var maxRows = AskMelvinixSettings.MaxGridRows;
                        var result = await Task.Run(() => DataTools.RunQuery(sql, maxRows), cancel);
                        // ResultsReady subscribers get the full result set, while Claude is only
                        // told the row count and a preview.
                        ResultsReady?.Invoke(new ResultSet { Title = title, Sql = sql, Result = result });
                        // For example, 37 rows that were not truncated give "…: 37 rows. The user
                        // can sort…". A truncated fetch gives the count followed by "+ rows (the
                        // grid stops at" and the limit. Only ShowResultsPreviewRows rows, 10, are
                        // formatted for Claude.
                        output = "Shown to the user in the results grid as '" + title + "': "
                            + result.Table.Rows.Count + (result.Truncated ? "+ rows (the grid stops at " + maxRows + ")" : " rows")
                            + ". The user can sort, filter and export it. First rows:" + Environment.NewLine
                            + DataTools.FormatRows(result, ShowResultsPreviewRows);
                        break;
                    }
                    default:
                        // An unknown tool name goes back as an error result instead of ending the
                        // question.
                        output = "There is no tool called '" + call.Name + "'.";
                        isError = true;
                        break;
                }
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException from DataTools is reported as a refused query, with
                // its message.
                output = "Query refused: " + ex.Message;
                isError = true;
            }
            catch (SqlException ex)
            {
                // SQL errors go back with the server's message so Claude can correct the query and
                // call again.
                output = "SQL Server error: " + ex.Message;
                isError = true;
            }
            catch (ConfigurationErrorsException ex)
            {
                output = "Melvinix is not connected to a database: " + ex.Message;
                isError = true;
            }

            // Every error result is also logged with the tool name.
            if (isError) AskFeroxLog.Write(user, "TOOL-ERROR", call.Name + ": " + output);
            // ToolUseID ties this result to the call it answers.
            return new BetaToolResultBlockParam { ToolUseID = call.ID, Content = output, IsError = isError };
        }

        static string GetString(BetaToolUseBlock call, string name)
        {
            // Returns null when there is no input, the key is absent or the value is not a JSON
            // string. For example, {"table": 5} gives null for "table".
            return call.Input != null && call.Input.TryGetValue(name, out var value)
                   && value.ValueKind == System.Text.Json.JsonValueKind.String
                ? value.GetString() : null;
        }

        static string Sentence(string text)
        {
            // For example, " count sales by month. " becomes "Count sales by month", and text made
            // only of dots becomes empty.
            text = text.Trim().TrimEnd('.');
            return text.Length == 0 ? text : char.ToUpper(text[0]) + text.Substring(1);
        }

        void Truncate(int count)
        {
            // Removes every turn after the first count turns; does nothing when the history is not
            // longer than count.
            if (_history.Count > count)
                _history.RemoveRange(count, _history.Count - count);
        }

        void Report(string text)
        {
            // The handler runs synchronously on the calling thread, and nothing is reported when
            // no handler is attached.
            Progress?.Invoke(text);
        }

        static AskMelvinixAnswer Problem(string text)
        {
            // IsProblem marks text that reports a failure rather than an answer.
            return new AskMelvinixAnswer { Text = text, IsProblem = true };
        }

        /// <summary>
        /// Log what a request cost: input tokens (uncached, cache read and cache write) and output tokens,
        /// with the model that answered.
        /// </summary>
        static void LogUsage(string user, BetaMessage response)
        {
            var usage = response.Usage;
            // Nothing is logged when the response carries no usage.
            if (usage == null) return;
            // Logged once per request, so a question with several tool rounds leaves several
            // TOKENS lines.
            AskFeroxLog.Write(user, "TOKENS", "model=" + response.Model.Raw()
                + " in=" + usage.InputTokens + " out=" + usage.OutputTokens
                + " cacheRead=" + usage.CacheReadInputTokens + " cacheWrite=" + usage.CacheCreationInputTokens);
        }

        static string Describe(Exception ex)
        {
            // Types are checked in order and the first match wins; anything unmatched gets the
            // generic message with the exception text.
            if (ex is AnthropicUnauthorizedException)
                return "The Claude API key was not accepted. Check AskMelvinix.ApiKey in ferox.exe.config.";
            if (ex is AnthropicForbiddenException || ex is AnthropicPaymentRequiredException)
                return "The Claude account can't be used right now (check the account's billing and permissions): " + ex.Message;
            if (ex is AnthropicRateLimitException)
                return "Claude is receiving too many requests from this account. Wait a minute and try again.";
            if (ex is AnthropicOverloadedException || ex is Anthropic5xxException || ex is AnthropicServiceUnavailableException)
                return "Claude is busy or unavailable at the moment. Please try again shortly.";
            if (ex is AnthropicIOException || ex is System.Net.Http.HttpRequestException)
                return "Ask Melvinix couldn't reach Claude. Check this PC's internet connection.";
            if (ex is AnthropicApiException)
                return "Claude returned an error: " + ex.Message;
            return "Something went wrong: " + ex.Message;
        }
    }
}
