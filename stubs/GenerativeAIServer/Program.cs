// Stands in for the generative AI service of the Robot Manager server (no part of these files), the server the
// autopilot (AutopilotEngine) and the AI services (AIEngine, BuddyAIEngine) send their prompts to through the
// Robot Manager client. It listens on the address given with --url, on this machine: the address the product's
// RobotManager server setting (baseURL in CommonConfig.xml, the connection's ServerUrl) names. It answers:
//   GET  /api/robotics/v1/RM/details        the endpoints of the server (RM_endpoints): generativeAI
//   POST /api/robotics/v1/genai/completion  a prompt: { model, userPrompt (base64), systemPrompt (base64) | promptKey, ... }
// The answer to a prompt is derived from the prompt sent, no model behind it: { responseData, GenAIModel } where
// responseData is the step list of an automation (CreateStepsResponse): one step a non-empty line of the user prompt
// (step number, the line's first word as its name, the line as its description), the automation named after the
// first line; GenAIModel names the model requested as the one applied. A prompt without text or without a model is
// refused (400, errorDetails[0].message says why).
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
                ? Encoding.UTF8.GetString(Convert.FromBase64String(encoded)) : null;
            if (string.IsNullOrWhiteSpace(model))
            {
                return (400, Error("The prompt names no model."));
            }
            string[] lines = (userPrompt ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            if (lines.Length == 0)
            {
                return (400, Error("The prompt has no text."));
            }

            var steps = lines.Select((line, i) => new Dictionary<string, object>
            {
                ["StepNumber"] = (i + 1).ToString(),
                ["StepName"] = line.Split(' ')[0],
                ["StepDescription"] = line,
            }).ToArray();
            var response = new Dictionary<string, object>
            {
                ["AutomationName"] = string.Concat(lines[0].Split(' ').Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w.Substring(1))),
                ["Steps"] = steps,
            };
            return (200, new Dictionary<string, object>
            {
                ["responseData"] = sJson.Serialize(response),
                ["GenAIModel"] = new Dictionary<string, string> { ["Requested"] = model, ["Applied"] = model },
            });
        }

        private static object Error(string message) =>
            new Dictionary<string, object> { ["errorDetails"] = new[] { new Dictionary<string, string> { ["message"] = message } } };
    }
}
