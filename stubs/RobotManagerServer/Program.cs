// Stands in for the Robot Manager server (no part of these files) that the product publishes deployment packages
// to. It listens on the address given with --url, on this machine: the address the product's RobotManager server
// setting (baseURL in CommonConfig.xml) names. The product reaches that server over HTTPS only (it turns an http
// address into https), so with an https address this server answers over TLS with a certificate it makes at
// start for the host of the address; it writes that certificate (PEM) to server.crt in the store folder and
// prints its thumbprint, for the client machine to trust (under Mono: cert-sync --user server.crt).
// It answers the requests the product's publisher sends:
//   GET  /api/robotics/v1/RM/details            the endpoints of the server (RM_endpoints, by key)
//   GET  /api/robotics/v1/attended/connection   the connection of an operator
//   POST the packageBinary_POST endpoint         a package binary (multipart form data, part "PackageFile")
//   POST the package_POST endpoint               the metadata of a package version (JSON)
// Every request must carry the basic credentials of the operator given with --user and --password (else 401).
// What it is sent is kept under --store: <package id>/<version>/<package file> and metadata.json; a version
// whose binary is kept already is refused (409).
//
//   RobotManagerServer.exe --url https://localhost:PORT/ --store DIR --user NAME --password PASSWORD
// It listens on each address the host of the URL names.
//
// The RPA service's requests (register, profile, heartbeat, commandStatus) are answered in RpaService.cs, those of
// the robot manager client services (task models, class fields) in RobotManager.cs, those of an RPA robot in Robots.cs.
// It writes "Listening on <url>" (and "Certificate <thumbprint>") when it is ready and stops when its
// standard input closes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace RobotManagerServer
{
    public static partial class Program
    {
        private const string DETAILS_PATH = "/api/robotics/v1/RM/details";
        private const string CONNECTION_PATH = "/api/robotics/v1/attended/connection";
        private const string PACKAGE_BINARY_ENDPOINT = "/api/robotics/v1/packages/{packageId}/versions/{packageVersion}/binary";
        private const string PACKAGE_ENDPOINT = "/api/robotics/v1/packages";

        private static readonly Regex sBinaryPath = new Regex(@"^/api/robotics/v1/packages/([^/]+)/versions/([^/]+)/binary$");
        private static readonly JavaScriptSerializer sJson = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        private static string sStore;
        private static string sAuthorization;
        private static X509Certificate2 sCertificate;

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }

            if (!options.TryGetValue("--url", out var url) || !options.TryGetValue("--store", out sStore)
                || !options.TryGetValue("--user", out var user) || !options.TryGetValue("--password", out var password)
                || !Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "https" && uri.Scheme != "http"))
            {
                Console.Error.WriteLine("usage: RobotManagerServer --url https://localhost:PORT/ --store DIR --user NAME --password PASSWORD");
                return 2;
            }

            SetRpaOptions(options);
            sAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            Directory.CreateDirectory(sStore);

            var listeners = (IPAddress.TryParse(uri.Host, out var address) ? new[] { address } : Dns.GetHostAddresses(uri.Host))
                .Select(a => new TcpListener(a, uri.Port)).ToList();
            listeners.ForEach(l => l.Start());
            if (uri.Scheme == "https")
            {
                sCertificate = MakeCertificate(uri.Host);
                File.WriteAllText(Path.Combine(sStore, "server.crt"), "-----BEGIN CERTIFICATE-----\n"
                    + Convert.ToBase64String(sCertificate.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            }
            listeners.ForEach(l => new Thread(() => Serve(l)) { IsBackground = true }.Start());

            Console.WriteLine("Listening on " + url);
            if (sCertificate != null)
            {
                Console.WriteLine("Certificate " + sCertificate.Thumbprint);
            }
            Console.Out.Flush();

            // runs until whoever started it closes its standard input
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                QueueRpaCommand(line);
            }

            listeners.ForEach(l => l.Stop());
            return 0;
        }

        /// <summary>
        /// A self-signed server certificate for the host (its name and, for an address, its IP address).
        /// </summary>
        private static X509Certificate2 MakeCertificate(string host)
        {
            var random = new SecureRandom();
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();

            var name = new X509Name("CN=" + host);
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(pair.Public);
            generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(
                IPAddress.TryParse(host, out _) ? new GeneralName(GeneralName.IPAddress, host) : new GeneralName(GeneralName.DnsName, host)));
            generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private, random));

            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("server", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(certificate) });
            using (var pfx = new MemoryStream())
            {
                store.Save(pfx, "server".ToCharArray(), random);
                return new X509Certificate2(pfx.ToArray(), "server", X509KeyStorageFlags.Exportable);
            }
        }

        private static void Serve(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                new Thread(() => Connection(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// One request a connection: read, answered, closed.
        /// </summary>
        private static void Connection(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (sCertificate != null)
                    {
                        var tls = new SslStream(stream, false);
                        tls.AuthenticateAsServer(sCertificate, false, SslProtocols.Tls12, false);
                        stream = tls;
                    }

                    using (stream)
                    {
                        var request = Request.Read(stream);
                        if (request != null)
                        {
                            var (status, body) = Answer(request);
                            Reply(stream, status, body);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }
        }

        private static (int, object) Answer(Request request)
        {
            Console.WriteLine(request.Method + " " + request.Path);

            if (RobotAnswer(request) is (int, object) robotAnswer)
            {
                return robotAnswer;
            }

            if (RpaServiceAnswer(request) is (int, object) rpaAnswer)
            {
                return rpaAnswer;
            }

            if (request.Header("Authorization") != sAuthorization)
            {
                return (401, new { message = "The operator's credentials are not valid." });
            }

            Match binary = sBinaryPath.Match(request.Path);
            if (request.Method == "GET" && request.Path == DETAILS_PATH)
            {
                return (200, Details());
            }

            if (request.Method == "GET" && request.Path == CONNECTION_PATH)
            {
                return (200, new { connected = true });
            }

            if (request.Method == "POST" && binary.Success)
            {
                return StoreBinary(request, Uri.UnescapeDataString(binary.Groups[1].Value), Uri.UnescapeDataString(binary.Groups[2].Value));
            }

            if (request.Method == "POST" && request.Path == PACKAGE_ENDPOINT)
            {
                return StoreMetadata(request);
            }

            if (RobotManagerAnswer(request) is (int, object) robotManagerAnswer)
            {
                return robotManagerAnswer;
            }

            return (404, new { message = $"No endpoint {request.Method} {request.Path}." });
        }

        private static Dictionary<string, object> Details() => new Dictionary<string, object>
        {
            ["PlatformVersion"] = "1.0",
            ["RobotManagerVersion"] = "1.0",
            ["RM_endpoints"] = new[]
            {
                new Dictionary<string, string> { ["key"] = "packageBinary_POST", ["end_point"] = PACKAGE_BINARY_ENDPOINT, ["HttpMethod"] = "POST" },
                new Dictionary<string, string> { ["key"] = "package_POST", ["end_point"] = PACKAGE_ENDPOINT, ["HttpMethod"] = "POST" },
            }.Concat(RpaServiceEndpoints).Concat(RobotManagerEndpoints).Concat(RobotEndpoints).ToArray(),
        };

        /// <summary>
        /// Keeps the package file (and any config files) of a version that has none kept yet.
        /// </summary>
        private static (int, object) StoreBinary(Request request, string packageId, string version)
        {
            string folder = VersionFolder(packageId, version);
            if (folder == null)
            {
                return (400, new { message = "Invalid package id or version." });
            }

            var parts = ReadMultipart(request);
            var package = parts.FirstOrDefault(p => p.Name == "PackageFile");
            if (package == null || string.IsNullOrEmpty(package.FileName))
            {
                return (400, new { message = "The request holds no PackageFile." });
            }

            if (Directory.Exists(folder) && Directory.EnumerateFiles(folder).Any(f => Path.GetFileName(f) != "metadata.json"))
            {
                return (409, new { message = $"Package version {version} already exists." });
            }

            Directory.CreateDirectory(folder);
            foreach (var part in parts.Where(p => !string.IsNullOrEmpty(p.FileName)))
            {
                File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(part.FileName)), part.Content);
            }

            return (200, new { package_id = packageId, version });
        }

        /// <summary>
        /// Keeps the metadata of a package version as metadata.json in the folder of that version.
        /// </summary>
        private static (int, object) StoreMetadata(Request request)
        {
            string body = Encoding.UTF8.GetString(request.Body);
            var metadata = sJson.Deserialize<Dictionary<string, object>>(body);
            string folder = VersionFolder(metadata.TryGetValue("package_id", out var id) ? id as string : null,
                metadata.TryGetValue("version", out var version) ? version as string : null);
            if (folder == null)
            {
                return (400, new { message = "The metadata names no valid package_id and version." });
            }

            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "metadata.json"), body);
            return (200, new { package_id = id, version });
        }

        private static string VersionFolder(string packageId, string version)
        {
            bool valid(string s) => !string.IsNullOrWhiteSpace(s) && s != "." && s != ".." && s.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
            return valid(packageId) && valid(version) ? Path.Combine(sStore, packageId, version) : null;
        }

        private static void Reply(Stream stream, int status, object body)
        {
            byte[] content = body as byte[] ?? Encoding.UTF8.GetBytes(sJson.Serialize(body));
            string reason = status == 200 ? "OK" : status == 400 ? "Bad Request" : status == 401 ? "Unauthorized" : status == 404 ? "Not Found" : status == 409 ? "Conflict" : "Error";
            byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {reason}\r\nContent-Type: {(body is byte[] ? "application/octet-stream" : "application/json; charset=utf-8")}\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
        }

        /// <summary>
        /// An HTTP/1.1 request: its method, path, headers and body (by Content-Length or chunked).
        /// </summary>
        private class Request
        {
            public string Method;
            public string Path;
            public string Query;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body = new byte[0];

            public string Header(string name) => Headers.TryGetValue(name, out var value) ? value : null;

            public static Request Read(Stream stream)
            {
                string line = ReadLine(stream);
                if (string.IsNullOrEmpty(line))
                {
                    return null;
                }

                var words = line.Split(' ');
                var target = new Uri(new Uri("http://localhost"), words[1]);
                var request = new Request { Method = words[0], Path = target.AbsolutePath.TrimEnd('/'), Query = target.Query };
                while (!string.IsNullOrEmpty(line = ReadLine(stream)))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                }

                if ((request.Header("Expect") ?? string.Empty).IndexOf("100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    byte[] goOn = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    stream.Write(goOn, 0, goOn.Length);
                    stream.Flush();
                }

                var body = new MemoryStream();
                if ((request.Header("Transfer-Encoding") ?? string.Empty).IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    int size;
                    while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
                    {
                        Copy(stream, body, size);
                        ReadLine(stream);
                    }
                    while (!string.IsNullOrEmpty(ReadLine(stream)))
                    {
                    }
                }
                else if (long.TryParse(request.Header("Content-Length"), out long length))
                {
                    Copy(stream, body, length);
                }

                request.Body = body.ToArray();
                return request;
            }

            private static string ReadLine(Stream stream)
            {
                var bytes = new List<byte>();
                int b;
                while ((b = stream.ReadByte()) >= 0 && b != '\n')
                {
                    bytes.Add((byte)b);
                }

                if (b < 0 && bytes.Count == 0)
                {
                    return null;
                }

                return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
            }

            private static void Copy(Stream from, Stream to, long count)
            {
                var buffer = new byte[81920];
                while (count > 0)
                {
                    int read = from.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
                    if (read <= 0)
                    {
                        throw new EndOfStreamException("The request body ended early.");
                    }

                    to.Write(buffer, 0, read);
                    count -= read;
                }
            }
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
        private static List<Part> ReadMultipart(Request request)
        {
            var parts = new List<Part>();
            var boundaryMatch = Regex.Match(request.Header("Content-Type") ?? string.Empty, "boundary=\"?([^\";]+)\"?");
            if (!boundaryMatch.Success)
            {
                return parts;
            }

            byte[] body = request.Body;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundaryMatch.Groups[1].Value);
            byte[] headerEndMark = Encoding.ASCII.GetBytes("\r\n\r\n");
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

                int headerEnd = IndexOf(body, headerEndMark, partStart);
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
