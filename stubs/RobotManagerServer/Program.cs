// Stands in for the Robot Manager server (no part of these files) that the product publishes deployment packages
// to: a plain HTTP server on the address given with --url (the address the product's RobotManager server
// setting points at, on this machine). It answers the requests the product's publisher sends:
//   GET  /api/robotics/v1/RM/details            the endpoints of the server (RM_endpoints, by key)
//   GET  /api/robotics/v1/attended/connection   the connection of an operator
//   POST the packageBinary_POST endpoint         a package binary (multipart form data, part "PackageFile")
//   POST the package_POST endpoint               the metadata of a package version (JSON)
// Every request must carry the basic credentials of the operator given with --user and --password (else 401).
// What it is sent is kept under --store: <package id>/<version>/<package file> and metadata.json; a version
// whose binary is kept already is refused (409).
//
//   RobotManagerServer.exe --url http://127.0.0.1:PORT/ --store DIR --user NAME --password PASSWORD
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

namespace RobotManagerServer
{
    public static class Program
    {
        private const string DETAILS_PATH = "/api/robotics/v1/RM/details";
        private const string CONNECTION_PATH = "/api/robotics/v1/attended/connection";
        private const string PACKAGE_BINARY_ENDPOINT = "/api/robotics/v1/packages/{packageId}/versions/{packageVersion}/binary";
        private const string PACKAGE_ENDPOINT = "/api/robotics/v1/packages";

        private static readonly Regex sBinaryPath = new Regex(@"^/api/robotics/v1/packages/([^/]+)/versions/([^/]+)/binary$");
        private static readonly JavaScriptSerializer sJson = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        private static string sStore;
        private static string sAuthorization;

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }

            if (!options.TryGetValue("--url", out var url) || !options.TryGetValue("--store", out sStore)
                || !options.TryGetValue("--user", out var user) || !options.TryGetValue("--password", out var password))
            {
                Console.Error.WriteLine("usage: RobotManagerServer --url http://127.0.0.1:PORT/ --store DIR --user NAME --password PASSWORD");
                return 2;
            }

            sAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            Directory.CreateDirectory(sStore);

            var listener = new HttpListener();
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();

            Console.WriteLine("Listening on " + url);
            Console.Out.Flush();

            // runs until whoever started it closes its standard input
            while (Console.In.ReadLine() != null)
            {
            }

            listener.Stop();
            return 0;
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Reply(context, 500, new { message = e.Message });
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            Console.WriteLine(request.HttpMethod + " " + path);

            if (request.Headers["Authorization"] != sAuthorization)
            {
                Reply(context, 401, new { message = "The operator's credentials are not valid." });
                return;
            }

            Match binary = sBinaryPath.Match(path);
            if (request.HttpMethod == "GET" && path == DETAILS_PATH)
            {
                Reply(context, 200, new Dictionary<string, object>
                {
                    ["PlatformVersion"] = "1.0",
                    ["RobotManagerVersion"] = "1.0",
                    ["RM_endpoints"] = new[]
                    {
                        new Dictionary<string, string> { ["key"] = "packageBinary_POST", ["end_point"] = PACKAGE_BINARY_ENDPOINT, ["HttpMethod"] = "POST" },
                        new Dictionary<string, string> { ["key"] = "package_POST", ["end_point"] = PACKAGE_ENDPOINT, ["HttpMethod"] = "POST" },
                    },
                });
            }
            else if (request.HttpMethod == "GET" && path == CONNECTION_PATH)
            {
                Reply(context, 200, new { connected = true });
            }
            else if (request.HttpMethod == "POST" && binary.Success)
            {
                StoreBinary(context, Uri.UnescapeDataString(binary.Groups[1].Value), Uri.UnescapeDataString(binary.Groups[2].Value));
            }
            else if (request.HttpMethod == "POST" && path == PACKAGE_ENDPOINT)
            {
                StoreMetadata(context);
            }
            else
            {
                Reply(context, 404, new { message = $"No endpoint {request.HttpMethod} {path}." });
            }
        }

        /// <summary>
        /// Keeps the package file (and any config files) of a version that has none kept yet.
        /// </summary>
        private static void StoreBinary(HttpListenerContext context, string packageId, string version)
        {
            string folder = VersionFolder(packageId, version);
            if (folder == null)
            {
                Reply(context, 400, new { message = "Invalid package id or version." });
                return;
            }

            var parts = ReadMultipart(context.Request);
            var package = parts.FirstOrDefault(p => p.Name == "PackageFile");
            if (package == null || string.IsNullOrEmpty(package.FileName))
            {
                Reply(context, 400, new { message = "The request holds no PackageFile." });
                return;
            }

            if (Directory.Exists(folder) && Directory.EnumerateFiles(folder).Any(f => Path.GetFileName(f) != "metadata.json"))
            {
                Reply(context, 409, new { message = $"Package version {version} already exists." });
                return;
            }

            Directory.CreateDirectory(folder);
            foreach (var part in parts.Where(p => !string.IsNullOrEmpty(p.FileName)))
            {
                File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(part.FileName)), part.Content);
            }

            Reply(context, 200, new { package_id = packageId, version });
        }

        /// <summary>
        /// Keeps the metadata of a package version as metadata.json in the folder of that version.
        /// </summary>
        private static void StoreMetadata(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var metadata = sJson.Deserialize<Dictionary<string, object>>(body);
            string folder = VersionFolder(metadata.TryGetValue("package_id", out var id) ? id as string : null,
                metadata.TryGetValue("version", out var version) ? version as string : null);
            if (folder == null)
            {
                Reply(context, 400, new { message = "The metadata names no valid package_id and version." });
                return;
            }

            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "metadata.json"), body);
            Reply(context, 200, new { package_id = id, version });
        }

        private static string VersionFolder(string packageId, string version)
        {
            bool valid(string s) => !string.IsNullOrWhiteSpace(s) && s != "." && s != ".." && s.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
            return valid(packageId) && valid(version) ? Path.Combine(sStore, packageId, version) : null;
        }

        private static void Reply(HttpListenerContext context, int status, object body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(sJson.Serialize(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private class Part
        {
            public string Name;
            public string FileName;
            public byte[] Content;
        }

        /// <summary>
        /// The parts of a multipart/form-data body: each part's name, file name and content.
        /// </summary>
        private static List<Part> ReadMultipart(HttpListenerRequest request)
        {
            var parts = new List<Part>();
            var boundaryMatch = Regex.Match(request.ContentType ?? string.Empty, "boundary=\"?([^\";]+)\"?");
            if (!boundaryMatch.Success)
            {
                return parts;
            }

            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundaryMatch.Groups[1].Value);
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int partStart = start + delimiter.Length;
                // the closing delimiter is followed by "--"
                if (partStart + 1 < body.Length && body[partStart] == '-' && body[partStart + 1] == '-')
                {
                    break;
                }

                int next = IndexOf(body, delimiter, partStart);
                if (next < 0)
                {
                    break;
                }

                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
                if (headerEnd > 0 && headerEnd < next)
                {
                    string headers = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart);
                    int contentStart = headerEnd + 4;
                    // the content ends with the line break before the next delimiter
                    int contentLength = Math.Max(0, next - 2 - contentStart);
                    var content = new byte[contentLength];
                    Buffer.BlockCopy(body, contentStart, content, 0, contentLength);
                    parts.Add(new Part
                    {
                        Name = Regex.Match(headers, "[; ]name=\"?([^\";\r\n]+)\"?").Groups[1].Value,
                        FileName = Regex.Match(headers, "filename=\"?([^\";\r\n]+)\"?").Groups[1].Value,
                        Content = content,
                    });
                }

                start = next;
            }

            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
