// Stands in for the Robot Manager server's side of an RPA robot (no part of these files): the requests that the robot
// runtime's robotics service and package repository (through RoboticsApiHelper) send to the server named by
// the baseURL setting.
//   POST the register endpoint            a robot's registration ({RequestedOperatorID, Workgroup, Password}), sent with
//                                         the registration operator's credentials (--user, --password): a robot the
//                                         server holds (below) is registered under the password it sent, another refused (404)
//   GET  the profile endpoint             the robot's profile: its id, its workgroup and the heartbeat interval (--heartbeat)
//   POST the heartbeat endpoint           whether it is ready and the package it runs (written to standard output)
//   GET  the packageAssignments endpoint  the package assignments the server holds for it
//   GET  the packageBinary_GET endpoint   the package file of that id and version, as a publisher sent it (Program.cs)
//   POST the signoff endpoint             it is no longer registered
// These, and the connection and details requests, take the credentials of a registered robot: its id and password.
// The robots the server holds stand under --store: robots/<robot id>.json, {"workgroup": ..., "package_assignments":
// [{"package_id": "<package id>!<version>", "package_name": ..., "config_id": ..., "config_name": ...}]}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RobotManagerServer
{
    public static partial class Program
    {
        private const string ROBOT_SIGNOFF_ENDPOINT = "/api/robotics/v1/rpa/signoff";
        private const string ROBOT_PACKAGE_ASSIGNMENTS_ENDPOINT = "/api/robotics/v1/rpa/packageAssignments";

        // the credentials of each registered robot -> its id
        private static readonly Dictionary<string, string> sRobots = new Dictionary<string, string>();

        private static Dictionary<string, string>[] RobotEndpoints => new[]
        {
            new Dictionary<string, string> { ["key"] = "signoff", ["end_point"] = ROBOT_SIGNOFF_ENDPOINT, ["HttpMethod"] = "POST" },
            new Dictionary<string, string> { ["key"] = "packageAssignments", ["end_point"] = ROBOT_PACKAGE_ASSIGNMENTS_ENDPOINT, ["HttpMethod"] = "GET" },
            new Dictionary<string, string> { ["key"] = "packageBinary_GET", ["end_point"] = PACKAGE_BINARY_ENDPOINT, ["HttpMethod"] = "GET" },
        };

        /// <summary>
        /// The answer to a robot's registration or to a request of a registered robot; null for the other requests.
        /// </summary>
        private static (int, object)? RobotAnswer(Request request)
        {
            string authorization = request.Header("Authorization") ?? string.Empty;
            if (request.Method == "POST" && request.Path == RPA_REGISTER_ENDPOINT && authorization == sAuthorization)
            {
                var registration = Json(request);
                return registration.TryGetValue("RequestedOperatorID", out var id) ? RegisterRobot(id as string, registration) : ((int, object)?)null;
            }

            string robot;
            lock (sRpaLock)
            {
                sRobots.TryGetValue(authorization, out robot);
            }
            if (robot == null)
            {
                return null;
            }

            var kept = (Dictionary<string, object>)sJson.DeserializeObject(File.ReadAllText(KeptFile("robots", robot)));
            Match binary = sBinaryPath.Match(request.Path);
            switch (request.Method + " " + request.Path)
            {
                case "GET " + CONNECTION_PATH:
                    return (200, new { connected = true });
                case "GET " + DETAILS_PATH:
                    return (200, Details());
                case "GET " + RPA_PROFILE_ENDPOINT:
                    return (200, new Dictionary<string, object>
                    {
                        ["pyUserIdentifier"] = robot,
                        ["pyWorkGroup"] = kept.TryGetValue("workgroup", out var workgroup) ? workgroup : null,
                        ["pyHeartbeatInterval"] = sHeartbeatSeconds,
                        ["pyReloadSettingsDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                    });
                case "POST " + RPA_HEARTBEAT_ENDPOINT:
                    var heartbeat = Json(request);
                    Console.WriteLine($"heartbeat: robot {robot} ready {heartbeat["application_status"]}"
                        + (heartbeat.TryGetValue("content", out var content) ? $", package {((Dictionary<string, object>)content)["RobotPackageName"]}" : string.Empty));
                    return (200, new { });
                case "GET " + ROBOT_PACKAGE_ASSIGNMENTS_ENDPOINT:
                    return (200, new Dictionary<string, object> { ["package_assignments"] = kept.TryGetValue("package_assignments", out var assignments) ? assignments : new object[0] });
                case "POST " + ROBOT_SIGNOFF_ENDPOINT:
                    lock (sRpaLock)
                    {
                        sRobots.Remove(authorization);
                    }
                    Console.WriteLine("signed off: robot " + robot);
                    return (200, new { });
            }

            if (request.Method == "GET" && binary.Success)
            {
                string folder = VersionFolder(Uri.UnescapeDataString(binary.Groups[1].Value), Uri.UnescapeDataString(binary.Groups[2].Value));
                // the package file, not the metadata or the config files sent with it
                string package = folder != null && Directory.Exists(folder)
                    ? Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileName(f) != "metadata.json" && Path.GetExtension(f) != ".config") : null;
                return package != null ? (200, File.ReadAllBytes(package)) : (404, new { message = "No package binary of that id and version." });
            }

            return null;
        }

        private static (int, object) RegisterRobot(string robot, Dictionary<string, object> registration)
        {
            string file = KeptFile("robots", robot);
            if (file == null || !File.Exists(file))
            {
                return (404, new { message = $"No robot {robot}." });
            }

            lock (sRpaLock)
            {
                // the password it registers with replaces any earlier one
                foreach (string earlier in sRobots.Where(r => r.Value == robot).Select(r => r.Key).ToList())
                {
                    sRobots.Remove(earlier);
                }
                sRobots["Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(robot + ":" + registration["Password"]))] = robot;
            }

            Console.WriteLine($"registered: robot {robot}" + (registration.TryGetValue("Workgroup", out var workgroup) ? " in workgroup " + workgroup : string.Empty));
            return (200, new { ID = robot });
        }
    }
}
