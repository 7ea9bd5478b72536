// Stands in for the Robot Manager server's side of the robot manager client services (no part of these files): the
// requests of Torrovio.RobotManager.Services to the server named by the baseURL setting.
//   GET  /api/robotics/v1/RM/details       also lists the taskModelList_GET, taskModel_GET and data endpoints
//   GET  the taskModelList_GET endpoint     the task models the server keeps ({"task_models": [...]}: of each its id
//                                           and its top-level name, status, description, application_names,
//                                           upload_operator_name and upload_date_time)
//   GET  the taskModel_GET endpoint         the task model of that id as it is kept (404 where none is)
//   GET  the data endpoint                  the data page of a class's fields, for the class named by ContextClass
//                                           ({"pxObjClass": the class, "pxResults": its fields}; 404 where none is kept)
// They take the operator's credentials (--user, --password), as the publisher's requests do. What the server keeps
// stands under --store: taskmodels/<id>.json (a task model, JSON), classes/<class>.json (a class's fields, a JSON
// array of field objects: pxInsId, pyRuleName, pyLabel, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace RobotManagerServer
{
    public static partial class Program
    {
        private const string TASK_MODELS_ENDPOINT = "/api/robotics/v1/taskmodels";
        private const string TASK_MODEL_ENDPOINT = "/api/robotics/v1/taskmodels/{taskModelId}";
        private const string DATA_ENDPOINT = "/api/v1/data/{id}";
        private const string CLASS_FIELDS_DATA_PAGE = "D_pxRuleResolvedRelevantRecords";

        private static readonly Regex sTaskModelPath = new Regex(@"^/api/robotics/v1/taskmodels/([^/]+)$");
        private static readonly Regex sDataPath = new Regex(@"^/api/v1/data/([^/]+)$");

        private static readonly string[] sTaskModelListFields = { "name", "status", "description", "application_names", "upload_operator_name", "upload_date_time" };

        private static Dictionary<string, string>[] RobotManagerEndpoints => new[]
        {
            new Dictionary<string, string> { ["key"] = "taskModelList_GET", ["end_point"] = TASK_MODELS_ENDPOINT, ["HttpMethod"] = "GET" },
            new Dictionary<string, string> { ["key"] = "taskModel_GET", ["end_point"] = TASK_MODEL_ENDPOINT, ["HttpMethod"] = "GET" },
            new Dictionary<string, string> { ["key"] = "data", ["end_point"] = DATA_ENDPOINT, ["HttpMethod"] = "GET" },
        };

        /// <summary>
        /// The answer to a request of the robot manager client services; null for the other requests.
        /// </summary>
        private static (int, object)? RobotManagerAnswer(Request request)
        {
            if (request.Method != "GET")
            {
                return null;
            }

            if (request.Path == TASK_MODELS_ENDPOINT)
            {
                return (200, new Dictionary<string, object> { ["task_models"] = TaskModelList() });
            }

            Match taskModel = sTaskModelPath.Match(request.Path);
            if (taskModel.Success)
            {
                string file = KeptFile("taskmodels", Uri.UnescapeDataString(taskModel.Groups[1].Value));
                return file != null && File.Exists(file)
                    ? (200, sJson.DeserializeObject(File.ReadAllText(file)))
                    : (404, new { message = $"No task model {Uri.UnescapeDataString(taskModel.Groups[1].Value)}." });
            }

            Match data = sDataPath.Match(request.Path);
            if (data.Success)
            {
                if (Uri.UnescapeDataString(data.Groups[1].Value) != CLASS_FIELDS_DATA_PAGE)
                {
                    return (404, new { message = $"No data page {Uri.UnescapeDataString(data.Groups[1].Value)}." });
                }

                QueryValues(request).TryGetValue("ContextClass", out var className);
                string file = KeptFile("classes", className);
                return file != null && File.Exists(file)
                    ? (200, new Dictionary<string, object> { ["pxObjClass"] = className, ["pxResults"] = sJson.DeserializeObject(File.ReadAllText(file)) })
                    : (404, new { message = $"No class {className}." });
            }

            return null;
        }

        /// <summary>
        /// The kept task models, each by its id (the name of its file) and the members of it that the list shows.
        /// </summary>
        private static List<Dictionary<string, object>> TaskModelList()
        {
            var list = new List<Dictionary<string, object>>();
            string folder = Path.Combine(sStore, "taskmodels");
            if (!Directory.Exists(folder))
            {
                return list;
            }

            foreach (string file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                var model = sJson.DeserializeObject(File.ReadAllText(file)) as Dictionary<string, object> ?? new Dictionary<string, object>();
                var item = new Dictionary<string, object> { ["id"] = Path.GetFileNameWithoutExtension(file) };
                foreach (string field in sTaskModelListFields.Where(model.ContainsKey))
                {
                    item[field] = model[field];
                }
                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// The file under the store's folder that keeps what has that name; null for a name that is no file name.
        /// </summary>
        private static string KeptFile(string folder, string name)
        {
            bool valid = !string.IsNullOrWhiteSpace(name) && name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
            return valid ? Path.Combine(sStore, folder, name + ".json") : null;
        }

        private static Dictionary<string, string> QueryValues(Request request)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in (request.Query ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                values[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return values;
        }
    }
}
