using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Moq;
using RobotManagerConfig = RaltaRix.Security.Configuration.RobotManagerConfig;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.RefreshStrategy;
using Torrovio.Authentication.Services;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Service.Client;
using Torrovio.RpaService.Service.Scheduled;
using Torrovio.RpaService.Service.Services;
using Torrovio.RpaService.Service.Services.RefreshToken;
using Torrovio.Shared;
using Xunit;
using AuthenticationType = Torrovio.Authentication.Configurations.AuthenticationType;

namespace Torrovio.Tests
{
    /// <summary>
    /// The RPA service: the built Torrovio.RpaService.Service.exe run by mono-service against the Robot Manager
    /// stand-in (stubs/RobotManagerServer), named in CommonConfig.xml, with the registration operator in the
    /// machine's credential store; then the rules its registration, heartbeat and schedule rest on, through its
    /// own classes. The machine's configuration files the service reads are put back as they were after each test.
    /// </summary>
    public class RpaServiceTests : IDisposable
    {
        private const string USER = "regop";
        private const string PASSWORD = "Reg!Pass1";

        private static readonly string sAllUsers = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrera");
        private static readonly string[] sMachineFiles =
        {
            Path.Combine(sAllUsers, "CommonConfig.xml"),
            Path.Combine(sAllUsers, "SecureDataStore.dat"),
            Path.Combine(sAllUsers, "RpaService", "RpaService.config"),
        };

        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "RpaServiceTests-" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, byte[]> mSaved = new Dictionary<string, byte[]>();
        private readonly List<Process> mProcesses = new List<Process>();
        private readonly List<string> mServerLines = new List<string>();
        private readonly List<string> mErrors = new List<string>();
        private readonly bool mRpaFolderMade = !Directory.Exists(Path.Combine(sAllUsers, "RpaService"));

        public RpaServiceTests()
        {
            Directory.CreateDirectory(mTemp);
            foreach (var file in sMachineFiles)
            {
                mSaved[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
            }

            // the credential store reads the machine's CommonConfig.xml once a process: one without servers is there while
            // the test runs
            Directory.CreateDirectory(sAllUsers);
            File.WriteAllText(sMachineFiles[0], SecurityConfigFixture.NO_SERVERS);

            var logger = new Mock<ILogger>();
            logger.Setup(l => l.LogError(It.IsAny<string>(), It.IsAny<string>())).Callback<string, string>((c, m) => mErrors.Add(m));
            logger.Setup(l => l.LogError(It.IsAny<string>(), It.IsAny<Exception>(), It.IsAny<string>())).Callback<string, Exception, string>((c, e, m) => mErrors.Add(m));
            Loggers.Initialize(logger.Object);
        }

        public void Dispose()
        {
            foreach (var process in mProcesses)
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(10000);
                }
                process.Dispose();
            }
            foreach (var saved in mSaved)
            {
                if (saved.Value != null)
                    File.WriteAllBytes(saved.Key, saved.Value);
                else if (File.Exists(saved.Key))
                    File.Delete(saved.Key);
            }
            if (mRpaFolderMade && Directory.Exists(Path.Combine(sAllUsers, "RpaService")))
                Directory.Delete(Path.Combine(sAllUsers, "RpaService"), true);
            try { Directory.Delete(mTemp, true); } catch (IOException) { }
        }

        [Fact]
        public void ServiceRegistersSendsHeartbeatsAnswersACommandAndStops()
        {
            string robot = RobotManagerConfig.FormatRobotName("Robot1");
            var server = StartServer(PASSWORD);
            WriteMachineConfig(server, "<add key=\"Mode\" value=\"Dynamic\" />");
            var service = StartService();

            WaitForServer(l => l == $"heartbeat: {robot} runtime False");
            Assert.Contains(mServerLines, l => l.StartsWith($"registered: service operator {RobotManagerConfig.FormatRobotName("RpaSvc")} on ") && l.EndsWith("robots " + robot));

            // the robot has no Windows user in the credential store: the start is reported not delivered
            server.StandardInput.WriteLine("start " + robot);
            WaitForServer(l => l == $"command status: robot {robot}, start: NotDelivered ('WindowsUser' credentials for Workgroup '' and Robot Index '' is not available.)");

            string log = Stop(service);
            Assert.Contains("Started listening for commands", log);
            Assert.Contains($"Registration succeeded for RPA service '{RobotManagerConfig.FormatRobotName("RpaSvc")}'", log);
            Assert.Contains("Heartbeat interval received: '1' seconds.", log);
            Assert.Contains("Service stopped", log);
        }

        // the session manager starts the Scheduler from the folder of the library the service runs with
        [Fact]
        public void SchedulerStandsBesideTheServiceLibrary()
        {
            string folder = Path.Combine(Root(), "programs", "RpaService", "bin", Configuration(), "net48");
            Assert.True(File.Exists(Path.Combine(folder, "Torrovio.Product.dll")));
            Assert.True(File.Exists(Path.Combine(folder, "Torrovio.RpaService.Scheduler.exe")));
        }

        [Fact]
        public void RegistrationRefusedUpToTheFailureLimitStopsTheService()
        {
            var server = StartServer("another password");
            WriteMachineConfig(server, "<add key=\"Mode\" value=\"Dynamic\" /><add key=\"ConsecutiveInvalidLoginLimit\" value=\"1\" />");
            StartService();

            string log = WaitForLog("Service stopped");
            Assert.Contains("Fallback endpoint also failed. Status code: Unauthorized.", log);
            Assert.Contains("RPA Service registration failure limit '1' has been reached.", log);
            Assert.DoesNotContain(mServerLines, l => l.StartsWith("POST "));
        }

        [Fact]
        public async Task RegistrationSignsInAsTheRegistrationOperatorAndHeartbeatAsTheServiceOperator()
        {
            var options = new Mock<IAuthenticationOptionsService>();
            var configuration = new AuthenticationConfigurationService(options.Object);
            var registration = new Mock<IRegistrationService>();
            var heartbeat = new HeartbeatService(options.Object, new RobotMapperService(), registration.Object, configuration);

            // a sign-in that fails ends the registration before anything is sent
            Assert.False(await new RegistrationService(options.Object, new RobotMapperService()).RegisterAsync());
            options.Verify(o => o.GetAuthenticationTokenAsync(AuthenticationType.Basic, OperatorType.Registration));

            // the service operator needs its id and password, and a sign-in that succeeds
            registration.Setup(r => r.RegistrationRequest).Returns(new RegistrationRequest { ServiceOperatorId = "svc" });
            Assert.False(await heartbeat.Start());
            Assert.Contains("Cannot start heartbeat. Failed to get RpaService credentials for basic authentication.", mErrors);

            registration.Setup(r => r.RegistrationRequest).Returns(new RegistrationRequest { ServiceOperatorId = "svc", SecurePassword = "pw".ToSecureString() });
            Assert.False(await heartbeat.Start());
            Assert.Contains("Cannot start heartbeat. Failed to authenticate.", mErrors);
            options.Verify(o => o.SetConfiguration(AuthenticationType.Basic, OperatorType.RpaService,
                It.Is<BasicConfiguration>(c => c.UserName.ToStringExtension() == "svc" && c.Password.ToStringExtension() == "pw")));
            options.Verify(o => o.GetAuthenticationTokenAsync(AuthenticationType.Basic, OperatorType.RpaService));

            Assert.Throws<ArgumentNullException>(() => configuration.ValidateRpaServiceOperatorConfig(null, out _));
        }

        [Fact]
        public async Task ClientSendsTheOperatorsCredentialsAndRetriesNoRefusalWithoutIdp()
        {
            var options = new Mock<IAuthenticationOptionsService>();
            var resolver = new Mock<ITokenRefreshStrategyResolver>();
            options.Setup(o => o.AuthenticationOptions).Returns(new AuthenticationOptions("svc".ToSecureString(), null));
            var error = Assert.Throws<ApplicationException>(() => new NetworkClient(options.Object, new RefreshTokenHandler(resolver.Object, null)));
            Assert.Equal("User name or password is not available in AuthenticationOptions.", error.Message);

            options.Setup(o => o.AuthenticationOptions).Returns(new AuthenticationOptions("svc".ToSecureString(), "pw".ToSecureString()));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var answered = Task.Run(() => AnswerOnce(listener, "401 Unauthorized"));
            using (var client = new NetworkClient(options.Object, new RefreshTokenHandler(resolver.Object, null)))
            {
                var response = await client.GetAsync($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/profile");
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            }
            listener.Stop();

            Assert.Contains("Authorization: Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("svc:pw")), await answered);
            resolver.Verify(r => r.Resolve(), Times.Never());
            Assert.False(new RobotManagerTokenRefreshStrategy(null).CanRefreshToken());
            Assert.False(new EntraTokenRefreshStrategy(null).CanRefreshToken());
        }

        [Fact]
        public void ScheduleMonitorTellsWhenTheScheduleStartsWithItsWorkgroup()
        {
            string always = WriteSchedule("always.json", day => $"\"Enabled\": true, \"StartTime\": \"00:00\", \"DurationMinutes\": 1440, \"Workgroup\": \"{day}\"");
            string never = WriteSchedule("never.json", day => "\"Enabled\": false");
            string invalid = WriteSchedule("invalid.json", day => "\"Enabled\": true, \"StartTime\": \"later\", \"DurationMinutes\": 10");

            using (var started = new ManualResetEventSlim())
            using (var monitor = new ScheduleMonitor(always))
            {
                monitor.ScheduleStarted += (s, e) => started.Set();
                monitor.Start();
                Assert.True(started.Wait(5000));
                Assert.Equal(DateTime.Now.DayOfWeek.ToString(), monitor.CurrentSchedule.Workgroup);
            }

            using (var started = new ManualResetEventSlim())
            using (var monitor = new ScheduleMonitor(never))
            {
                monitor.ScheduleStarted += (s, e) => started.Set();
                monitor.Start();
                Assert.False(started.Wait(1000));
                Assert.Null(monitor.CurrentSchedule);
            }

            Assert.Throws<ApplicationException>(() => new ScheduleMonitor(invalid));
        }

        [Fact]
        public void ScheduledModeRefusesInvalidRuntimeLaunchRetrySettings()
        {
            var settings = new Dictionary<string, string>(AppSettings.Settings);
            try
            {
                var worker = new ScheduledModeWorker();
                AppSettings.Settings["RuntimeLaunchRetryCount"] = "-1";
                AppSettings.Settings["RuntimeLaunchRetryIntervalMins"] = "5";
                Assert.False(worker.CheckConfigSettings());

                AppSettings.Settings["RuntimeLaunchRetryCount"] = "2";
                AppSettings.Settings["RuntimeLaunchRetryIntervalMins"] = "2";
                Assert.False(worker.CheckConfigSettings());

                Assert.Equal(new[] { "App Setting key 'RuntimeLaunchRetryCount' value '-1' is invalid.", "App Setting key 'RuntimeLaunchRetryIntervalMins' value '2' is invalid." }, mErrors);
            }
            finally
            {
                AppSettings.Settings.Clear();
                foreach (var setting in settings)
                    AppSettings.Settings[setting.Key] = setting.Value;
            }
        }

        /// <summary>
        /// A weekly schedule file with each day's members given by the day's name.
        /// </summary>
        private string WriteSchedule(string name, Func<string, string> day)
        {
            string path = Path.Combine(mTemp, name);
            File.WriteAllText(path, "{" + string.Join(",", Enum.GetNames(typeof(DayOfWeek)).Select(d => $"\"{d}\": {{ {day(d)} }}")) + "}");
            return path;
        }

        /// <summary>
        /// Reads one request from the listener and answers it with the status; gives the request's head.
        /// </summary>
        private static string AnswerOnce(TcpListener listener, string status)
        {
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream);
                var head = new List<string>();
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    head.Add(line);
                var answer = System.Text.Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                stream.Write(answer, 0, answer.Length);
                return string.Join("\n", head);
            }
        }

        /// <summary>
        /// The Robot Manager stand-in on a free loopback port, knowing the registration operator with the password;
        /// heartbeats every second. Its output lines are kept.
        /// </summary>
        private Process StartServer(string password)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string exe = Path.Combine(Root(), "stubs", "RobotManagerServer", "bin", Configuration(), "net48", "RobotManagerServer.exe");
            var server = Start(new ProcessStartInfo("mono", $"\"{exe}\" --url http://127.0.0.1:{port}/ --store \"{Path.Combine(mTemp, "store")}\" --user {USER} --password \"{password}\" --heartbeat 1")
            {
                RedirectStandardInput = true,
            });
            server.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null)
                    lock (mServerLines) mServerLines.Add(e.Data);
            };
            server.BeginOutputReadLine();
            WaitForServer(l => l.StartsWith("Listening on"));
            return server;
        }

        /// <summary>
        /// CommonConfig.xml naming the stand-in as the Robot Manager with RPA on, the service's settings, and the
        /// registration operator in the machine's credential store (as the credential manager stores it).
        /// </summary>
        private void WriteMachineConfig(Process server, string settings)
        {
            string url = mServerLines.First(l => l.StartsWith("Listening on")).Substring("Listening on ".Length);
            Directory.CreateDirectory(Path.Combine(sAllUsers, "RpaService"));
            File.WriteAllText(sMachineFiles[0],
                "<manifest><ConfigurationLocation>ApplicationData</ConfigurationLocation><ServerConfiguration><Servers>" +
                $"<Server name=\"RobotManager\" enabled=\"true\" RPA=\"true\" suppressNotificationsForRPA=\"false\" baseURL=\"{url}\" robotName=\"Robot1\" RPAServiceOperator=\"RpaSvc\" maximumRobots=\"1\" />" +
                "<Server name=\"CredentialManager\" enabled=\"false\" />" +
                "<Server name=\"IdP\" enabled=\"false\" />" +
                "</Servers></ServerConfiguration></manifest>");
            File.WriteAllText(sMachineFiles[2], $"<configuration><appSettings>{settings}</appSettings></configuration>");
            if (File.Exists(sMachineFiles[1]))
                File.Delete(sMachineFiles[1]);
            CredentialHelper.AddEntry("RegistrationOperator", null, USER, PASSWORD.ToSecureString(), null, null);
        }

        /// <summary>
        /// The service as the system runs it here: mono-service, in the foreground, logging under the test's folder.
        /// </summary>
        private Process StartService()
        {
            string folder = Path.Combine(Root(), "programs", "RpaService", "bin", Configuration(), "net48");
            var info = new ProcessStartInfo("mono-service", $"--no-daemon -l:\"{Path.Combine(mTemp, "service.lock")}\" -n:TorrovioRPAService Torrovio.RpaService.Service.exe")
            {
                WorkingDirectory = folder,
            };
            info.EnvironmentVariables["XDG_DATA_HOME"] = mTemp;
            var service = Start(info);
            service.BeginOutputReadLine();
            return service;
        }

        /// <summary>
        /// Ends the service as the system does (SIGTERM) and gives its log.
        /// </summary>
        private string Stop(Process service)
        {
            using (var kill = Process.Start("kill", service.Id.ToString()))
                kill.WaitForExit();
            Assert.True(service.WaitForExit(20000));
            return ReadLog();
        }

        private string WaitForLog(string text)
        {
            var watch = Stopwatch.StartNew();
            while (!ReadLog().Contains(text) && watch.Elapsed < TimeSpan.FromSeconds(60))
                Thread.Sleep(200);
            return ReadLog();
        }

        private string ReadLog()
        {
            string log = Path.Combine(mTemp, "Torrovio.RpaService.Service", "Logs", "Log.log");
            if (!File.Exists(log))
                return string.Empty;
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        private void WaitForServer(Func<string, bool> line)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                lock (mServerLines)
                {
                    if (mServerLines.Any(line))
                        return;
                }
                Thread.Sleep(100);
            }
            Assert.True(false, "The server was not sent what was awaited; it wrote:\n" + string.Join("\n", mServerLines));
        }

        private Process Start(ProcessStartInfo info)
        {
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            var process = Process.Start(info);
            mProcesses.Add(process);
            return process;
        }

        private static string Root() => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));

        private static string Configuration() => Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')));
    }
}
