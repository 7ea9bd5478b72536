// Stands in for the Robot Manager server's side of the RPA service (no part of these files): the requests the
// RPA service (Torrovio.RpaService.Service.exe) sends to the server named by its baseURL setting.
//   GET  /api/robotics/v1/RM/details       also lists the register, profile, heartbeat and commandStatus endpoints
//   POST the register endpoint              the RPA service operator, its password and its robots (JSON); sent with
//                                           the registration operator's credentials (--user, --password)
//   GET  the profile endpoint               the heartbeat interval (--heartbeat seconds, default 30), in force now
//   POST the heartbeat endpoint             the robots of the service operator and whether their runtime runs; the
//                                           answer carries the commands queued for them (a robot not registered
//                                           with that operator: 207, robot operators mismatch)
//   POST the commandStatus endpoint         whether a command was delivered
// These three take the credentials of a registered service operator (its id and the password it registered).
// Commands are queued by lines on standard input, each delivered once, on the operator's next heartbeat:
//   start ROBOT_ID [WORKGROUP]    kill ROBOT_ID [WORKGROUP]    profile
// What the server is sent is written to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RobotManagerServer
{
    public static partial class Program
    {
        private const string RPA_REGISTER_ENDPOINT = "/api/robotics/v1/rpa/register";
        private const string RPA_PROFILE_ENDPOINT = "/api/robotics/v1/rpa/profile";
        private const string RPA_HEARTBEAT_ENDPOINT = "/api/robotics/v1/rpa/heartbeat";
        private const string RPA_COMMAND_STATUS_ENDPOINT = "/api/robotics/v1/rpa/commandStatus";
        private const int DEFAULT_HEARTBEAT_SECONDS = 30;

        private static readonly object sRpaLock = new object();

        // service operator id -> its registration
        private static readonly Dictionary<string, RpaOperator> sRpaOperators = new Dictionary<string, RpaOperator>(StringComparer.OrdinalIgnoreCase);

        // commands typed before the robot's operator registered, or for a robot no operator has
        private static readonly List<string[]> sPendingCommands = new List<string[]>();

        private static Dictionary<string, string>[] RpaServiceEndpoints => new[]
        {
            new Dictionary<string, string> { ["key"] = "register", ["end_point"] = RPA_REGISTER_ENDPOINT, ["HttpMethod"] = "POST" },
            new Dictionary<string, string> { ["key"] = "profile", ["end_point"] = RPA_PROFILE_ENDPOINT, ["HttpMethod"] = "GET" },
            new Dictionary<string, string> { ["key"] = "heartbeat", ["end_point"] = RPA_HEARTBEAT_ENDPOINT, ["HttpMethod"] = "POST" },
            new Dictionary<string, string> { ["key"] = "commandStatus", ["end_point"] = RPA_COMMAND_STATUS_ENDPOINT, ["HttpMethod"] = "POST" },
        };

        private class RpaOperator
        {
            public string Authorization;
            public HashSet<string> Robots = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public List<Dictionary<string, object>> RobotCommands = new List<Dictionary<string, object>>();
            public List<string> Commands = new List<string>();
        }

        /// <summary>
        /// The answer to a request of the RPA service; null for the other requests.
        /// </summary>
        private static (int, object)? RpaServiceAnswer(Request request)
        {
            if (request.Method == "POST" && request.Path == RPA_REGISTER_ENDPOINT)
            {
                return request.Header("Authorization") == sAuthorization
                    ? Register(Json(request))
                    : (401, new { message = "The registration operator's credentials are not valid." });
            }

            if (request.Path != RPA_PROFILE_ENDPOINT && request.Path != RPA_HEARTBEAT_ENDPOINT && request.Path != RPA_COMMAND_STATUS_ENDPOINT)
            {
                return null;
            }

            RpaOperator op;
            lock (sRpaLock)
            {
                op = sRpaOperators.Values.FirstOrDefault(o => o.Authorization == request.Header("Authorization"));
            }
            if (op == null)
            {
                return (401, new { message = "The service operator is not registered or its credentials are not valid." });
            }

            if (request.Method == "GET" && request.Path == RPA_PROFILE_ENDPOINT)
            {
                return (200, new Dictionary<string, object> { ["pyHeartbeatInterval"] = sHeartbeatSeconds, ["pyReloadSettingsDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") });
            }

            if (request.Method == "POST" && request.Path == RPA_HEARTBEAT_ENDPOINT)
            {
                return Heartbeat(op, Json(request));
            }

            if (request.Method == "POST" && request.Path == RPA_COMMAND_STATUS_ENDPOINT)
            {
                var status = Json(request);
                Console.WriteLine($"command status: robot {status["robot_id"]}, {status["command"]}: {status["status"]}"
                    + (string.IsNullOrEmpty(status["error_message"] as string) ? string.Empty : $" ({status["error_message"]})"));
                return (200, new { message = "Command status received." });
            }

            return (404, new { message = $"No endpoint {request.Method} {request.Path}." });
        }

        private static int sHeartbeatSeconds = DEFAULT_HEARTBEAT_SECONDS;

        /// <summary>
        /// Reads the --heartbeat option (seconds the RPA service waits between heartbeats).
        /// </summary>
        private static void SetRpaOptions(Dictionary<string, string> options)
        {
            if (options.TryGetValue("--heartbeat", out var seconds) && int.TryParse(seconds, out int value) && value > 0)
            {
                sHeartbeatSeconds = value;
            }
        }

        private static (int, object) Register(Dictionary<string, object> registration)
        {
            string operatorId = registration.TryGetValue("service_operator_id", out var id) ? id as string : null;
            string password = registration.TryGetValue("password", out var pw) ? pw as string : null;
            var robots = List(registration, "associated_robots");
            if (string.IsNullOrWhiteSpace(operatorId) || string.IsNullOrEmpty(password) || robots.Count == 0)
            {
                return (400, new { message = "The registration names no service operator, password or robot." });
            }

            var op = new RpaOperator { Authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(operatorId + ":" + password)) };
            foreach (var robot in robots)
            {
                op.Robots.Add(robot["robot_id"] as string);
            }

            lock (sRpaLock)
            {
                sRpaOperators[operatorId] = op;
                var pending = sPendingCommands.ToList();
                sPendingCommands.Clear();
                pending.ForEach(QueueRpaCommand);
            }

            Console.WriteLine($"registered: service operator {operatorId} on {registration["host_name"]}, robots {string.Join(", ", op.Robots)}");
            return (200, new { service_operator_id = operatorId, associated_robots = op.Robots.ToArray() });
        }

        private static (int, object) Heartbeat(RpaOperator op, Dictionary<string, object> heartbeat)
        {
            var robots = List(heartbeat, "associated_robots");
            Console.WriteLine("heartbeat: " + string.Join(", ", robots.Select(r => $"{r["robot_id"]} runtime {r["runtime_process_exists"]}")));

            var unknown = robots.Select(r => r["robot_id"] as string).Where(r => !op.Robots.Contains(r)).ToList();
            if (unknown.Count > 0)
            {
                return (207, new { message = "Robots not associated with the service operator: " + string.Join(", ", unknown) });
            }

            lock (sRpaLock)
            {
                var answer = new Dictionary<string, object>
                {
                    ["associated_robots"] = op.RobotCommands.ToArray(),
                    ["commands"] = op.Commands.ToArray(),
                };
                op.RobotCommands.Clear();
                op.Commands.Clear();
                return (200, answer);
            }
        }

        private static void QueueRpaCommand(string line)
        {
            var words = (line ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0)
            {
                QueueRpaCommand(words);
            }
        }

        private static void QueueRpaCommand(string[] words)
        {
            string command = words[0].ToLowerInvariant();
            lock (sRpaLock)
            {
                if (command == "profile" && words.Length == 1)
                {
                    foreach (var op in sRpaOperators.Values)
                    {
                        op.Commands.Add("profile");
                    }
                    Console.WriteLine($"queued: profile for {sRpaOperators.Count} service operator(s)");
                    return;
                }

                if ((command != "start" && command != "kill") || words.Length < 2 || words.Length > 3)
                {
                    Console.WriteLine("unknown command: " + string.Join(" ", words) + " (start ROBOT_ID [WORKGROUP], kill ROBOT_ID [WORKGROUP], profile)");
                    return;
                }

                var owner = sRpaOperators.Values.FirstOrDefault(o => o.Robots.Contains(words[1]));
                if (owner == null)
                {
                    sPendingCommands.Add(words);
                    Console.WriteLine($"queued: {command} {words[1]}, until a service operator registers the robot");
                    return;
                }

                owner.RobotCommands.Add(new Dictionary<string, object>
                {
                    ["robot_id"] = words[1],
                    ["command"] = command,
                    ["workgroup"] = words.Length > 2 ? words[2] : null,
                });
                Console.WriteLine($"queued: {command} {words[1]}");
            }
        }

        /// <summary>
        /// The objects of a JSON array member (none when it is missing).
        /// </summary>
        private static List<Dictionary<string, object>> List(Dictionary<string, object> json, string name)
        {
            return ((json.TryGetValue(name, out var list) ? list as System.Collections.IEnumerable : null) ?? new object[0])
                .OfType<Dictionary<string, object>>().ToList();
        }

        private static Dictionary<string, object> Json(Request request)
        {
            return sJson.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(request.Body)) ?? new Dictionary<string, object>();
        }
    }
}
