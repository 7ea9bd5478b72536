// Stands in for the generative AI service of the Robot Manager server (no part of these files), the server the
// autopilot (AutopilotEngine) and the AI services (AIEngine, BuddyAIEngine) send their prompts to through the
// Robot Manager client. It listens on the address given with --url, on this machine: the address the product's
// RobotManager server setting (baseURL in CommonConfig.xml, the connection's ServerUrl) names. It answers:
//   GET  /api/robotics/v1/RM/details        the endpoints of the server (RM_endpoints): generativeAI
//   POST /api/robotics/v1/genai/completion  a prompt: { model, userPrompt (base64), systemPrompt (base64) | promptKey, ... }
//                                           or { model, prompt } (the prompt's text as it is)
// The answer to a prompt is derived from the prompt's text, no model behind it: { responseData, GenAIModel }, where
// GenAIModel names the model requested as the one applied and responseData is
//  - for "Create a C# class with a non-static method that <description>. The method should return true/false and an
//    out parameter named <name> ..." (AIMethodGenerationService): a C# class in a markdown code block, whose method
//    "public bool <Description's words>(out string <name>)" returns true;
//  - for "Generate a json array with <N> sets of test data for a function with name: <method> and fields: <field> of
//    type <type>, ... . Have the json ..." (AITestDataGenerationService): a JSON array of N objects, each with the
//    fields by name, valued for their types (numbers 1..N, booleans alternating, dates a day apart, else text);
//  - for "Pick the Autopilot capability that fits the user's request. The capabilities, by name: <JSON> The request:
//    <request> Answer with JSON only: ... when none fits, it is <default>. ..." (CapabilityManager's DetectIntent):
//    {"CapabilityName": ..., "Inputs": {}}, the capability of the JSON's "Capabilities" whose name (its words by their
//    capitals) and Description share the most words with the request, of equals the one of the fewest words, or the
//    default when none shares a word;
//  - for the autopilot's computer-use prompts (the prompts of Torrovio.Autopilot.Design), what each asks, from the sections of its text:
//    "Break the user's goal into tasks ..." (TaskBreakdown): {GoalSummary, ComponentTasks}, a task for each listed
//    component the goal names, in the goal's order, or else one new Automation task named after the goal;
//    "Give the steps of an automation that does the current task ..." (GetAutomationSteps): {AutomationName, Steps, ...},
//    a TodoStep a line of the request, the automation named after the current task, the goal completed;
//    "Name the sections of the RASL reference ..." (the classifiers): the names of the sections the prompt lists;
//    "Write, in RASL, the automation that carries out the steps below." (GenerateRASL): {AutomationName,
//    AutomationSummary, Rasl, ...}, an entry point calling a todo a step (its description), named after the task;
//    "The user changed the summary of an automation. ..." (ModifyAutomationSummary): the automation as it is, with the
//    new summary as its description;
//    "The user rejected the steps proposed ..." (WhatsWrongWithSteps): the user's request and what is wrong, as text;
//  - for any other text: the step list of an automation (CreateStepsResponse): one step a non-empty line of the
//    prompt (step number, the line's first word as its name, the line as its description), the automation named
//    after the first line.
// A prompt without text or without a model, or a test data request naming no field with its type, is refused (400,
// errorDetails[0].message says why).
//
//   GenerativeAIServer.exe --url http://127.0.0.1:PORT/
//
// It writes "Listening on <url>" when it is ready and stops when its standard input closes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace GenerativeAIServer
{
    public static class Program
    {
        private const string DETAILS_PATH = "/api/robotics/v1/RM/details";
        private const string COMPLETION_PATH = "/api/robotics/v1/genai/completion";

        private static readonly JavaScriptSerializer sJson = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public static int Main(string[] args)
        {
            int at = Array.IndexOf(args, "--url");
            if (at < 0 || at + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: GenerativeAIServer.exe --url http://127.0.0.1:PORT/");
                return 2;
            }
            string url = args[at + 1].TrimEnd('/') + "/";

            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();

            Console.WriteLine("Listening on " + url);
            Console.Out.Flush();
            Console.In.ReadToEnd();
            listener.Stop();
            return 0;
        }

        private static void Answer(HttpListenerContext context)
        {
            int status;
            object body;
            try
            {
                string text;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    text = reader.ReadToEnd();
                (status, body) = Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath, text);
            }
            catch (Exception e)
            {
                (status, body) = (500, Error(e.Message));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(sJson.Serialize(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static (int, object) Handle(string method, string path, string text)
        {
            if (method == "GET" && path == DETAILS_PATH)
            {
                return (200, new Dictionary<string, object>
                {
                    ["PlatformVersion"] = "1.0",
                    ["RobotManagerVersion"] = "1.0",
                    ["RM_endpoints"] = new[]
                    {
                        new Dictionary<string, string> { ["key"] = "generativeAI", ["end_point"] = COMPLETION_PATH, ["HttpMethod"] = "POST" },
                    },
                });
            }
            if (method != "POST" || path != COMPLETION_PATH)
            {
                return (404, Error($"No {method} {path} on this server."));
            }

            var prompt = sJson.Deserialize<Dictionary<string, object>>(text) ?? new Dictionary<string, object>();
            string model = prompt.TryGetValue("model", out object m) ? m as string : null;
            string userPrompt = prompt.TryGetValue("userPrompt", out object u) && u is string encoded
                ? Encoding.UTF8.GetString(Convert.FromBase64String(encoded))
                : prompt.TryGetValue("prompt", out object p) ? p as string : null;
            if (string.IsNullOrWhiteSpace(model))
            {
                return (400, Error("The prompt names no model."));
            }
            string[] lines = (userPrompt ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            if (lines.Length == 0)
            {
                return (400, Error("The prompt has no text."));
            }

            string responseData;
            Match methodRequest = Regex.Match(userPrompt, @"^Create a C# class with a (?:non-static )?method that (.+?)\. The method should return true/false and an out parameter named (\w+)");
            Match testDataRequest = Regex.Match(userPrompt, @"^Generate a json array with (\d+) sets of test data for a function with name: .+? and fields: (.+)\. Have the json");
            Match intentRequest = Regex.Match(userPrompt, @"^Pick the Autopilot capability that fits the user's request\.\s+The capabilities, by name:\s+(.+?)\s+The request:\s+(.+?)\s+Answer with JSON only: .+?when none fits, it is (\w*)\.", RegexOptions.Singleline);
            if (methodRequest.Success)
            {
                string name = Pascal(Regex.Matches(methodRequest.Groups[1].Value, "[A-Za-z0-9]+").Cast<Match>().Select(w => w.Value));
                responseData = string.Join("\n", "```csharp", "using System;", "", $"public class {name}Class", "{",
                    $"    /// <summary>{methodRequest.Groups[1].Value}.</summary>", $"    public bool {name}(out string {methodRequest.Groups[2].Value})", "    {",
                    $"        {methodRequest.Groups[2].Value} = string.Empty;", "        return true;", "    }", "}", "```");
            }
            else if (testDataRequest.Success)
            {
                var fields = Regex.Matches(testDataRequest.Groups[2].Value, @"(\S+) of type (.+?)(?=, \S+ of type |$)").Cast<Match>().ToArray();
                if (fields.Length == 0)
                {
                    return (400, Error("The test data request names no field with its type."));
                }
                responseData = sJson.Serialize(Enumerable.Range(0, int.Parse(testDataRequest.Groups[1].Value))
                    .Select(i => fields.ToDictionary(f => f.Groups[1].Value, f => Value(f.Groups[2].Value.TrimEnd('&'), f.Groups[1].Value, i))));
            }
            else if (intentRequest.Success)
            {
                var request = new HashSet<string>(Words(intentRequest.Groups[2].Value));
                var capabilities = (Dictionary<string, object>)sJson.Deserialize<Dictionary<string, object>>(intentRequest.Groups[1].Value)["Capabilities"];
                var best = capabilities.Select(c => (Name: c.Key, Words: new HashSet<string>(Words(Regex.Replace(c.Key, "(?<=[a-z0-9])(?=[A-Z])", " ") + " "
                        + (c.Value is Dictionary<string, object> profile && profile.TryGetValue("Description", out object d) ? d as string : "")))))
                    .OrderByDescending(c => c.Words.Count(request.Contains)).ThenBy(c => c.Words.Count).FirstOrDefault();
                responseData = sJson.Serialize(new Dictionary<string, object>
                {
                    ["CapabilityName"] = best.Words?.Any(request.Contains) == true ? best.Name : intentRequest.Groups[3].Value,
                    ["Inputs"] = new Dictionary<string, string>(),
                });
            }
            else if (ComputerUseAnswer(userPrompt.Replace("\r\n", "\n")) is string answer)
            {
                responseData = answer;
            }
            else
            {
                var steps = lines.Select((line, i) => new Dictionary<string, object>
                {
                    ["StepNumber"] = (i + 1).ToString(),
                    ["StepName"] = line.Split(' ')[0],
                    ["StepDescription"] = line,
                }).ToArray();
                responseData = sJson.Serialize(new Dictionary<string, object>
                {
                    ["AutomationName"] = Pascal(lines[0].Split(' ')),
                    ["Steps"] = steps,
                });
            }
            return (200, new Dictionary<string, object>
            {
                ["responseData"] = responseData,
                ["GenAIModel"] = new Dictionary<string, string> { ["Requested"] = model, ["Applied"] = model },
            });
        }

        // the answer to one of the autopilot's computer-use prompts, or null for another prompt
        private static string ComputerUseAnswer(string prompt)
        {
            if (prompt.StartsWith("Break the user's goal into tasks"))
            {
                string goal = Section(prompt, "The goal:");
                var components = Regex.Matches(Section(prompt, "The project's components, with their types:"), @"\s*(.+?) \((\w+)\)(?:,|$)").Cast<Match>()
                    .Select(c => (Name: c.Groups[1].Value, Type: c.Groups[2].Value, At: goal.IndexOf(c.Groups[1].Value, StringComparison.OrdinalIgnoreCase)))
                    .Where(c => c.At >= 0).OrderBy(c => c.At).ToList();
                var tasks = components.Select(c => Task(c.Name, c.Type, goal, false)).ToList();
                if (tasks.Count == 0)
                    tasks.Add(Task(Pascal(Words(goal)), "Automation", goal, true));
                return sJson.Serialize(new Dictionary<string, object> { ["GoalSummary"] = goal, ["ComponentTasks"] = tasks, ["DurableMemoryWrites"] = new object[0] });
            }
            if (prompt.StartsWith("Give the steps of an automation that does the current task"))
            {
                string[] request = Section(prompt, "The request:").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
                return sJson.Serialize(new Dictionary<string, object>
                {
                    ["AutomationName"] = Pascal(Words(Section(prompt, "The current task:"))),
                    ["StepDescription"] = string.Join(" ", request),
                    ["Reasoning"] = "A step a line of the request.",
                    ["GoalCompleted"] = true,
                    ["Steps"] = request.Select((line, i) => new Dictionary<string, object>
                    {
                        ["StepType"] = "TodoStep", ["StepNumber"] = (i + 1).ToString(), ["StepName"] = Pascal(Words(line)), ["StepDescription"] = line, ["TodoDescription"] = line,
                    }).ToArray(),
                    ["CompletedStepSummaries"] = request,
                    ["DurableMemoryWrites"] = new object[0],
                });
            }
            if (prompt.StartsWith("Name the sections of the RASL reference"))
                return string.Join(", ", Regex.Matches(Regex.Match(prompt, @"^The sections: (.+)\.$", RegexOptions.Multiline).Groups[1].Value, @"(\w+) \(").Cast<Match>().Select(m => m.Groups[1].Value));
            if (prompt.StartsWith("Write, in RASL, the automation that carries out the steps below."))
            {
                var steps = sJson.Deserialize<List<Dictionary<string, object>>>(Section(prompt, "The steps:"))
                    .Select(step => (Number: step["StepNumber"] as string, Description: step["StepDescription"] as string)).ToArray();
                string task = Section(prompt, "The task:");
                string name = Pascal(Words(task.Length > 0 ? (string)sJson.Deserialize<Dictionary<string, object>>(task)["TaskSummary"] : steps[0].Description));
                var rasl = new StringBuilder($"entryPoint {name}()\n{{\n");
                foreach (var step in steps)
                    rasl.Append($"    Step{step.Number}();\n");
                rasl.Append("}\n");
                foreach (var step in steps)
                    rasl.Append($"todo Step{step.Number}()\n[\n    Description = \"{step.Description.Replace("\\", "\\\\").Replace("\"", "\\\"")}\"\n];\n");
                return sJson.Serialize(new Dictionary<string, object>
                {
                    ["AutomationName"] = name, ["AutomationSummary"] = string.Join("; ", steps.Select(step => step.Description)),
                    ["Reasoning"] = "A todo a step.", ["Rasl"] = rasl.ToString(), ["DurableMemoryWrites"] = new object[0],
                });
            }
            if (prompt.StartsWith("The user changed the summary of an automation."))
            {
                string rasl = Section(prompt, "The automation:");
                return sJson.Serialize(new Dictionary<string, object>
                {
                    ["AutomationName"] = Regex.Match(rasl, @"entryPoint (\w+)").Groups[1].Value, ["Description"] = Section(prompt, "The new summary:"),
                    ["Details"] = "The summary changed.", ["Rasl"] = rasl, ["IsValidRasl"] = true,
                });
            }
            if (prompt.StartsWith("The user rejected the steps proposed"))
                return Section(prompt, "The user's request and what the user said is wrong:");
            return null;
        }

        // the text under a heading line of a prompt, up to the blank line before the next heading or the answer's form
        private static string Section(string prompt, string heading) =>
            Regex.Match(prompt, "^" + Regex.Escape(heading) + @"[ \t]*\n(.*?)(?=\n[ \t]*\n(?:The |Its |What |Answer )|\z)", RegexOptions.Singleline | RegexOptions.Multiline)
                .Groups[1].Value.Trim();

        private static Dictionary<string, object> Task(string component, string type, string goal, bool isNew) => new Dictionary<string, object>
        {
            ["ComponentName"] = component, ["ComponentType"] = type, ["Task"] = goal, ["TaskSummary"] = goal, ["IsNewComponent"] = isNew,
        };

        private static IEnumerable<string> Words(string text) =>
            Regex.Matches(text, "[A-Za-z0-9]+").Cast<Match>().Select(w => w.Value.ToLowerInvariant());

        private static string Pascal(IEnumerable<string> words) =>
            string.Concat(words.Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w.Substring(1)));

        // the i-th set's value of a field of the type named (its full name)
        private static object Value(string type, string field, int i)
        {
            switch (type)
            {
                case "System.Byte": case "System.SByte": case "System.Int16": case "System.UInt16": case "System.Int32": case "System.UInt32":
                case "System.Int64": case "System.UInt64": case "System.Single": case "System.Double": case "System.Decimal":
                    return i + 1;
                case "System.Boolean":
                    return i % 2 == 0;
                case "System.Char":
                    return ((char)('a' + i % 26)).ToString();
                case "System.DateTime":
                    return new DateTime(2024, 1, 1).AddDays(i).ToString("s");
                default:
                    return $"{field} {i + 1}";
            }
        }

        private static object Error(string message) =>
            new Dictionary<string, object> { ["errorDetails"] = new[] { new Dictionary<string, string> { ["message"] = message } } };
    }
}
