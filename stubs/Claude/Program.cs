/*
 * Stand-in for the Claude API: answers POST /v1/messages on 127.0.0.1 with Messages API JSON,
 * every answer computed from the request. With tools offered, a question gets one tool call
 * picked from its words; tool results get a text answer that reports what each said; without
 * tools (or with tool_choice none) the answer is text, and a rule-drafting prompt gets a rule made
 * from the staff member's correction. A request with another API key (x-api-key, or the bearer
 * token that the .NET package sends) gets 401.
 *   usage: claude-standin PORT API-KEY [DELAY-MS]
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ClaudeStandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        string key = args[1];
        int delay = args.Length > 2 ? int.Parse(args[2]) : 0;
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Claude API stand-in on 127.0.0.1:" + port);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            Task.Run(() => Handle(context, key, delay));
        }
    }

    static void Handle(HttpListenerContext context, string key, int delay)
    {
        string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
        int status = 200;
        JsonObject reply;
        if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/v1/messages")
        {
            status = 404;
            reply = Error("not_found_error", "Not found: " + context.Request.Url.AbsolutePath);
        }
        else if ((context.Request.Headers["x-api-key"] ?? context.Request.Headers["Authorization"]?.Replace("Bearer ", "")) != key)
        {
            status = 401;
            reply = Error("authentication_error", "invalid x-api-key");
        }
        else
        {
            Thread.Sleep(delay);
            // Each reply is worked out from the request by fixed rules, unlike the Claude API,
            // which writes its answer with a model. The request is not checked for required fields
            // such as max_tokens, which the real API rejects with invalid_request_error.
            reply = Answer(JsonNode.Parse(body).AsObject(), body.Length);
        }
        byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.Headers["request-id"] = "req_" + Guid.NewGuid().ToString("N");
        try { context.Response.OutputStream.Write(bytes); context.Response.Close(); }
        catch (HttpListenerException) { }
    }

    static JsonObject Error(string type, string message) => new()
    {
        ["type"] = "error",
        ["error"] = new JsonObject { ["type"] = type, ["message"] = message },
    };

    static JsonObject Answer(JsonObject request, int requestSize)
    {
        JsonArray messages = request["messages"].AsArray();
        JsonNode last = messages[messages.Count - 1];
        bool toolsOffered = request["tools"] is JsonArray tools && tools.Count > 0
            && (string)request["tool_choice"]?["type"] != "none";
        var results = Blocks(last).Where(b => (string)b["type"] == "tool_result").ToList();

        JsonArray content;
        string stop = "end_turn";
        if (results.Count > 0)
            content = Text(Report(results, messages, request["system"]));
        else if (toolsOffered)
        {
            // Patterns pick the tool, not a model. Text from SELECT or WITH name AS( onward
            // becomes the sql input, and a show or list before it makes the call show_results.
            // Otherwise "describe X" names a table, and anything else gets list_tables, with any
            // quoted text as its filter.
            content = new JsonArray(PickTool(Words(last)));
            stop = "tool_use";
        }
        else if (request["tools"] is JsonArray)
            content = Text("I have looked up as much as I can for this question; ask for less at once to get the rest.");
        else
            content = Text(DraftRule(Words(last)));

        // Token counts are the character length of the request body, and of the content's JSON,
        // divided by four. For example, a 400-character body gives 100 input tokens. The Claude
        // API counts tokens with its tokenizer instead. Cache counts here are always 0.
        return new JsonObject
        {
            ["id"] = "msg_" + Guid.NewGuid().ToString("N"),
            ["type"] = "message",
            ["role"] = "assistant",
            ["model"] = (string)request["model"],
            ["content"] = content,
            ["stop_reason"] = stop,
            ["stop_sequence"] = null,
            ["usage"] = new JsonObject
            {
                ["input_tokens"] = requestSize / 4,
                ["output_tokens"] = content.ToJsonString().Length / 4,
                ["cache_creation_input_tokens"] = 0,
                ["cache_read_input_tokens"] = 0,
            },
        };
    }

    static IEnumerable<JsonNode> Blocks(JsonNode message) =>
        message["content"] is JsonArray blocks ? blocks : Enumerable.Empty<JsonNode>();

    static string Words(JsonNode message) =>
        message["content"] is JsonArray blocks
            ? string.Concat(blocks.Where(b => (string)b["type"] == "text").Select(b => (string)b["text"]))
            : (string)message["content"];

    static JsonArray Text(string text) => new(new JsonObject { ["type"] = "text", ["text"] = text });

    /// <summary>One tool call chosen from the question's words.</summary>
    static JsonObject PickTool(string question)
    {
        var input = new JsonObject();
        string name;
        Match sql = Regex.Match(question, @"\b(SELECT\b|WITH\s+\w+\s+AS\s*\()[\s\S]*", RegexOptions.IgnoreCase);
        Match describe = Regex.Match(question, @"\bdescribe\s+([\w.\[\]]+)", RegexOptions.IgnoreCase);
        if (sql.Success)
        {
            string before = question.Substring(0, sql.Index).Trim().TrimEnd(':', ',', '-').Trim();
            input["sql"] = sql.Value.Trim();
            if (Regex.IsMatch(before, @"\b(show|list)\b", RegexOptions.IgnoreCase))
            {
                name = "show_results";
                input["title"] = before;
            }
            else
            {
                name = "run_query";
                input["purpose"] = before.Length > 0 ? before : "Running the query";
            }
        }
        else if (describe.Success)
        {
            name = "describe_table";
            input["table"] = describe.Groups[1].Value;
        }
        else
        {
            name = "list_tables";
            Match quoted = Regex.Match(question, "['\"“‘]([^'\"”’]+)['\"”’]");
            if (quoted.Success) input["name_contains"] = quoted.Groups[1].Value;
        }
        return new JsonObject
        {
            ["type"] = "tool_use",
            ["id"] = "toolu_" + Guid.NewGuid().ToString("N").Substring(0, 24),
            ["name"] = name,
            ["input"] = input,
        };
    }

    /// <summary>What each tool result said, under the name of the tool that gave it.</summary>
    static string Report(List<JsonNode> results, JsonArray messages, JsonNode system)
    {
        var calls = messages.SelectMany(Blocks).Where(b => (string)b["type"] == "tool_use")
            .ToDictionary(b => (string)b["id"], b => (string)b["name"]);
        var text = new StringBuilder();
        foreach (JsonNode result in results)
        {
            string said = result["content"] is JsonArray parts ? string.Concat(parts.Select(p => (string)p["text"])) : (string)result["content"];
            calls.TryGetValue((string)result["tool_use_id"], out string tool);
            bool failed = result["is_error"]?.GetValue<bool>() == true;
            text.AppendLine(failed ? "**" + tool + "** did not work: " + said : "**" + tool + "** says:");
            if (!failed)
                foreach (string line in said.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).Take(20))
                    text.AppendLine("- " + line);
        }
        string rulesBlock = (system as JsonArray)?.Select(b => (string)b["text"]).FirstOrDefault(t => t != null && t.StartsWith("Company rules written"));
        int rules = rulesBlock == null ? 0 : Regex.Matches(rulesBlock, "^- ", RegexOptions.Multiline).Count;
        if (rules > 0) text.AppendLine("(I followed " + rules + " company rule" + (rules == 1 ? "" : "s") + ".)");
        return text.ToString().TrimEnd();
    }

    /// <summary>A rule made from the staff member's correction in the drafting prompt.</summary>
    static string DraftRule(string prompt)
    {
        Match correction = Regex.Match(prompt, @"The staff member's correction: (.*)");
        if (!correction.Success) return "Ask Ferox answers questions about this company's data.";
        string rule = correction.Groups[1].Value.Trim().TrimEnd('.');
        if (rule.Length == 0) return "";
        return "\"" + char.ToUpperInvariant(rule[0]) + rule.Substring(1) + ".\"";
    }
}
