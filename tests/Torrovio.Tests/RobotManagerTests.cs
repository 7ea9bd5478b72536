using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Threading;
using Moq;
using RaltaRix.Interactions;
using RaltaRix.Interactions.Robotics;
using RaltaRix.Server;
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The robot manager client services (Torrovio.RobotManager) as the runtime container registers them, sending their requests to the
    /// Robot Manager stand-in (stubs/RobotManagerServer) started on a free loopback port, named in CommonConfig.xml and
    /// trusted as ServerDeployTests does; then the activity requests the messaging service hands to the runtime. Each run
    /// against the server has an application domain of its own: the server configuration and connection are static state.
    /// </summary>
    public class RobotManagerTests : IDisposable
    {
        private const string USER = "operator";
        private const string PASSWORD = "secret";

        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "RobotManagerTests-" + Guid.NewGuid().ToString("N"));
        private readonly string mCommonConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrera", "CommonConfig.xml");
        private readonly string mSavedCommonConfig;
        private Process mServer;

        public RobotManagerTests()
        {
            Directory.CreateDirectory(mTemp);
            mSavedCommonConfig = File.Exists(mCommonConfig) ? File.ReadAllText(mCommonConfig) : null;
        }

        public void Dispose()
        {
            if (mServer != null)
            {
                mServer.StandardInput.Close();
                if (!mServer.WaitForExit(10000))
                    mServer.Kill();
                mServer.Dispose();
            }
            if (mSavedCommonConfig != null)
                File.WriteAllText(mCommonConfig, mSavedCommonConfig);
            else if (File.Exists(mCommonConfig))
                File.Delete(mCommonConfig);
            try { Directory.Delete(mTemp, true); } catch (IOException) { }
        }

        [Fact]
        public void TaskModelsAreListedAndDownloadedOnlyOnceConnected()
        {
            // what the server keeps: two task models
            StartServer();
            Directory.CreateDirectory(Path.Combine(mTemp, "store", "taskmodels"));
            File.WriteAllText(Path.Combine(mTemp, "store", "taskmodels", "tm1.json"), "{\"name\":\"Invoice entry\",\"status\":\"APPROVED\",\"Automations\":[]}");
            File.WriteAllText(Path.Combine(mTemp, "store", "taskmodels", "tm2.json"), "{\"name\":\"Claims\",\"status\":\"PENDING-APPROVAL\"}");

            Assert.Equal(new[]
            {
                "list before connecting: False",
                "list: True {\"task_models\":[{\"id\":\"tm1\",\"name\":\"Invoice entry\",\"status\":\"APPROVED\"},{\"id\":\"tm2\",\"name\":\"Claims\",\"status\":\"PENDING-APPROVAL\"}]}",
                "tm1: True {\"name\":\"Invoice entry\",\"status\":\"APPROVED\",\"Automations\":[]}",
                "tm9: False ",
            }, Run(nameof(TaskModels)));
        }

        [Fact]
        public void ClientServiceSendsARequestByItsEndpointNameAndKeepsTheServersAnswer()
        {
            StartServer();

            Assert.Equal(new[]
            {
                // the answer and its status
                "taskModelList_GET: {\"task_models\":[]} | Ok {\"task_models\":[]} | ",
                // a refused request: no answer, the server's status and message kept
                "taskModel_GET: <null> | NotFound {\"message\":\"No task model {taskModelId}.\"} | ",
                // an endpoint the server does not have: nothing sent
                "generativeAI: <null> | <none> | ",
                // the runtime's messaging service, built with the activity requests it hands the server's automation requests to
                "messaging service started: False",
            }, Run(nameof(ClientRequests)));
        }

        [Fact]
        public void EndpointNamesThatDifferOnlyInCaseKeepTheirOwnUrls()
        {
            // the server lists the task model download and the task model analysis under names apart only in case
            const string server = "http://endpoint-names.test/";
            RobotManagerEndpointHelper.UpdateCache(server, "{\"RM_endpoints\":[{\"key\":\"taskmodel_GET\",\"end_point\":\"/taskmodels/binary\"},{\"key\":\"taskModel_GET\",\"end_point\":\"/taskmodels/analysis\"}]}");
            try
            {
                Assert.Equal("/taskmodels/binary", RobotManagerEndpointHelper.GetEndpoint(server, RobotManagerEndpointHelper.EndpointNames.TASK_MODEL_BINARY_GET));
                Assert.Equal("/taskmodels/analysis", RobotManagerEndpointHelper.GetEndpoint(server, RobotManagerEndpointHelper.EndpointNames.TASK_MODEL_ANALYSIS_GET));
            }
            finally
            {
                RobotManagerEndpointHelper.ClearCache(server);
            }
        }

        [Fact]
        public void ClassFieldsComeFromTheServersDataPage()
        {
            StartServer();
            Directory.CreateDirectory(Path.Combine(mTemp, "store", "classes"));
            File.WriteAllText(Path.Combine(mTemp, "store", "classes", "Work-Order.json"),
                "[{\"pxInsId\":\"1\",\"pyRuleName\":\"CustomerName\",\"pyLabel\":\"Customer name\"},{\"pxInsId\":\"2\",\"pyRuleName\":\"Total\",\"pyLabel\":\"Order total ($)\"}]");

            Assert.Equal(new[]
            {
                "endpoint: /api/v1/data/D_pxRuleResolvedRelevantRecords",
                "Work-Order: True CustomerName=Customer_name, Total=Order_total_ ",
                "Work-Missing: False  Server response failure. Unexpected server response.",
            }, Run(nameof(ClassFields)));
        }

        [Fact]
        public void AIServiceConnectsOnDemandAndTellsWhenTheServerHasNoAI()
        {
            StartServer();

            Assert.Equal(new[]
            {
                "dialog for '': cancel",
                "canceled: False ",
                // asked again after the refused password, with the user name typed before
                "dialog for '': wrong",
                "dialog for 'operator': " + PASSWORD,
                // connected: the stand-in offers no AI endpoint
                "generativeAI: False AI Assistant is not supported on this server.",
                "completion url of taskModelList_GET: " + mServerUrl + "api/robotics/v1/taskmodels",
            }, Run(nameof(AIService)));
        }

        [Fact]
        public void ActivityRequestRunsTheRegisteredRobotActivityWithItsFieldsMapped()
        {
            // the runtime's interaction host and a robot activity whose fields map the server's rule names to property names
            var fields = new List<ClassField>
            {
                new ClassField { RuleName = "CustomerName", Label = "Customer name" },
                new ClassField { RuleName = "Total", Label = "Order total" },
            };
            var activity = new Mock<IRobotActivity>();
            activity.Setup(a => a.ActivityName).Returns("CreateOrder");
            activity.Setup(a => a.Fields).Returns(fields);
            CompletionStatus status = CompletionStatus.Success;
            string code = "C1", message = "done";
            activity.Setup(a => a.GetCompletionStatus(out status, out code, out message));
            var manager = new RobotActivityManager();
            manager.RegisterActivity(activity.Object);

            Dictionary<string, object> started = null;
            var host = new Mock<IInteractionHost>();
            host.Setup(h => h.ActivityWithCallbackExists("Greet")).Returns(true);
            var modified = new Dictionary<string, object> { ["Order_total"] = 42 };
            host.Setup(h => h.StartActivityAndWait("CreateOrder", It.IsAny<Dictionary<string, object>>(), null, false, -1, "Robot", out modified))
                .Callback(new StartCallback((string n, Dictionary<string, object> input, object k, bool m, int t, string a, out Dictionary<string, object> o) => { started = input; o = modified; }))
                .Returns(new ActivityWorkItem("CreateOrder", 1, null, new Dictionary<string, object>()));
            var canceled = new Dictionary<string, object>();
            host.Setup(h => h.StartActivityAndWait("Greet", It.IsAny<Dictionary<string, object>>(), null, false, -1, "Robot", out canceled))
                .Returns(new ActivityWorkItem("Greet", 2, null, new Dictionary<string, object>()) { Canceled = true, ErrorMessage = "closed" });

            var runtime = new Mock<IRuntimeServiceProvider>();
            runtime.Setup(r => r.GetChildInstances<IRobotActivityManager>()).Returns(new Dictionary<IDIProvider, IRobotActivityManager>());
            runtime.Setup(r => r.GetChildInstances<IInteractionHost>()).Returns(new Dictionary<IDIProvider, IInteractionHost>());
            var provider = new Mock<IServiceProvider>();
            provider.Setup(p => p.GetService(typeof(IRobotActivityManager))).Returns(manager);
            provider.Setup(p => p.GetService(typeof(IInteractionHost))).Returns(host.Object);
            provider.Setup(p => p.GetService(typeof(IRuntimeServiceProvider))).Returns(runtime.Object);

            var service = new ActivityRequestService(new Mock<ILogger>().Object);
            // the messaging service asks before the runtime's services are there
            Assert.Throws<ApplicationException>(() => service.ActivityExists("CreateOrder"));
            service.Initialize(provider.Object);
            host.Verify(h => h.Start());

            Assert.True(service.ActivityExists("createorder"));
            Assert.False(service.ActivityExists("Unknown"));
            Assert.Throws<ApplicationException>(() => service.StartActivity("Unknown", new Dictionary<string, object>(), out _, out _, out _, out _));

            // the input by property name, the modified values back by rule name, the status the activity set
            service.StartActivity("CreateOrder", new Dictionary<string, object> { ["customername"] = "Ada", ["Other"] = 1 }, out var values, out var completion, out var resultCode, out var resultMessage);
            Assert.Equal(new Dictionary<string, object> { ["Customer_name"] = "Ada" }, started);
            Assert.Equal(new Dictionary<string, object> { ["Total"] = 42 }, values);
            Assert.Equal(new[] { "Success", "C1", "done" }, new[] { completion, resultCode, resultMessage });

            // an activity with a callback that the host cancels
            service.StartActivity("Greet", new Dictionary<string, object>(), out _, out completion, out _, out resultMessage);
            Assert.Equal(new[] { "Error", "Activity Greet was canceled. closed" }, new[] { completion, resultMessage });
        }

        private delegate void StartCallback(string name, Dictionary<string, object> input, object key, bool multiple, int time, string type, out Dictionary<string, object> modified);

        // ---- the services in a domain of their own ----

        private string mServerUrl;

        /// <summary>
        /// Runs a scenario in a new domain (the user's configuration folder, with Mono's trust store, is the test's own
        /// meanwhile) and returns the lines it wrote, or what it threw.
        /// </summary>
        private string[] Run(string scenario)
        {
            string userConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), userData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(mTemp, "user config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(mTemp, "user data"));
            var domain = AppDomain.CreateDomain("RobotManager-" + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("scenario", scenario);
                domain.SetData("url", mServerUrl);
                domain.DoCallBack(RunScenario);
                return (string[])domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", userConfig);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", userData);
            }
        }

        private static void RunScenario()
        {
            var domain = AppDomain.CurrentDomain;
            var lines = new List<string>();
            try
            {
                var container = BuildRuntimeContainer();
                typeof(RobotManagerTests).GetMethod((string)domain.GetData("scenario"), BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { container, (string)domain.GetData("url"), lines });
            }
            catch (Exception e)
            {
                lines.Add((e as TargetInvocationException)?.InnerException?.ToString() ?? e.ToString());
            }
            domain.SetData("result", lines.ToArray());
        }

        private static void Connect(IDIContainer container, string password)
        {
            var connection = container.GetInstance<IServerConnectionService>();
            connection.SetServerCredentials(USER, password.ToSecureString());
            Assert.True(connection.Connect(true, ExceptionNotificationType.None));
        }

        private static void TaskModels(IDIContainer container, string url, List<string> lines)
        {
            // the recording task models are a studio service (DEV): made here from the runtime container's services
            var service = new RecordingTaskModelService(container.GetInstance<ILogger>(), container.GetInstance<IRobotManagerEndpointsService>(), container.GetInstance<IServerConnectionService>());
            lines.Add("list before connecting: " + service.GetTaskModelList(out _));
            Connect(container, PASSWORD);
            lines.Add("list: " + service.GetTaskModelList(out string list) + " " + list);
            lines.Add("tm1: " + service.DownloadTaskModel("tm1", "Invoice entry", out string model) + " " + model);
            lines.Add("tm9: " + service.DownloadTaskModel("tm9", "Missing", out model) + " " + model);
        }

        private static void ClientRequests(IDIContainer container, string url, List<string> lines)
        {
            Connect(container, PASSWORD);
            var client = container.GetInstance<IRobotManagerClientService>();
            foreach (string endpoint in new[] { "taskModelList_GET", "taskModel_GET", "generativeAI" })
            {
                string answer = client.SendRequest(null, endpoint, HttpMethod.Get, CancellationToken.None, out string error);
                lines.Add($"{endpoint}: {answer ?? "<null>"} | {(client.LastResponse == null ? "<none>" : client.LastResponse.StatusCode + " " + client.LastResponse.Content)} | {error}");
            }
            lines.Add("messaging service started: " + container.GetInstance<global::Torrovio.RobotManager.WebSocket.IRobotManagerWebSocketService>().IsStarted);
        }

        private static void ClassFields(IDIContainer container, string url, List<string> lines)
        {
            Connect(container, PASSWORD);
            var robotics = container.GetInstance<IRoboticsApiService>();
            lines.Add("endpoint: " + robotics.GetFieldsEndpoint(url));
            foreach (string className in new[] { "Work-Order", "Work-Missing" })
            {
                bool found = robotics.GetFields(url, className, out var fields, out string error);
                lines.Add($"{className}: {found} {string.Join(", ", fields.Select(f => f.RuleName + "=" + robotics.FormatLabelAsPropertyName(f.Label)))} {error}");
            }
        }

        private static void AIService(IDIContainer container, string url, List<string> lines)
        {
            // the user at the credential dialog (shown on the UI thread): cancels, then types a wrong password, then the right one
            var answers = new Queue<string>(new[] { null, "wrong", PASSWORD });
            var dialog = new Mock<ICredentialDialogService>();
            dialog.Setup(d => d.ShowCredentialDialog(It.IsAny<string>(), null, out It.Ref<string>.IsAny, out It.Ref<SecureString>.IsAny))
                .Returns(new ShowDialog((string initial, SecureString _, out string user, out SecureString password) =>
                {
                    string answer = answers.Dequeue();
                    lines.Add($"dialog for '{initial}': {answer ?? "cancel"}");
                    user = USER;
                    password = answer?.ToSecureString();
                    return answer != null;
                }));
            var invoker = new Mock<IUIThreadInvoker>();
            invoker.Setup(i => i.Invoke(It.IsAny<Action>(), It.IsAny<object[]>())).Callback<Action, object[]>((a, _) => a()).Returns(true);
            // in place of the loaded ones
            container.AddService(typeof(ICredentialDialogService), dialog.Object);
            container.AddService(typeof(IUIThreadInvoker), invoker.Object);

            var ai = container.GetInstance<IRobotManagerAIService>();
            lines.Add("canceled: " + ai.ConnectToAIServer("generativeAI", true, out string message) + " " + message);
            lines.Add("generativeAI: " + ai.ConnectToAIServer("generativeAI", true, out message) + " " + message);
            lines.Add("completion url of taskModelList_GET: " + ai.GetAICompletionUrl("taskModelList_GET"));
        }

        private delegate bool ShowDialog(string initialUserName, SecureString initialPassword, out string userName, out SecureString password);

        /// <summary>
        /// The runtime container as RuntimeRegistrationService loads it (as CoreServicesTests builds it under Mono: the UI
        /// service a mock, the WPF-holding registrations none, the Runtime class out), with the two startup services the
        /// robot manager's services rest on: the legacy one (server configuration, connection manager) and the security one
        /// (the secure data store of the Registration Operator's credentials).
        /// </summary>
        internal static IDIContainer BuildRuntimeContainer()
        {
            var container = new DIContainer();
            container.RegisterCoreServices();
            container.AddSingleton<IDialogService>(() => null, false);
            container.AddSingleton<IMainWindowService>(() => null, false);
            container.AddSingleton(() => new Mock<System.Windows.Forms.Design.IUIService>().Object);
            container.AddSingleton(() => new Mock<IUIThreadInvoker>().Object);
            // the runtime program hands in its message service (as RuntimeContainerFactory does for its child containers)
            container.AddSingleton(() => new Mock<IMessageService>().Object);
            var loader = new BootstrapServiceLoader().LoadBootstrapServices(container);
            var product = typeof(ServiceLibraryCreator).Assembly;
            var library = container.GetInstance<IServiceLibraryCreator>().CreateLibraryForAssembly(new ProductAssemblyView(product));
            library.AssemblyEntries.Single().ClassEntries.RemoveAll(c => c.TypeName == typeof(global::Torrovio.Core.RaltaRixServices.WpfUIService).FullName
                || c.TypeName == typeof(global::Torrovio.Runtime.Core.Services.Runtime).FullName
                || c.TypeName != typeof(LegacyStartupInitialization).FullName && c.TypeName != typeof(SecurityServiceInitializer).FullName && c.SingletonEntries.Any() && typeof(IStartupInitialization).IsAssignableFrom(product.GetType(c.TypeName)));
            loader.LoadContainerServices(container, library, SupportedContainers.Runtime);
            return container;
        }



        // ---- the server and its setting ----

        /// <summary>
        /// Starts the stand-in on a free loopback port (keeping what it holds in the store folder), names it in the
        /// machine's CommonConfig.xml and has the test's user trust its certificate.
        /// </summary>
        private void StartServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            mServerUrl = "https://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();

            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string root = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", ".."));
            string configuration = Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/')));
            string exe = Path.Combine(root, "stubs", "RobotManagerServer", "bin", configuration, "net48", "RobotManagerServer.exe");
            string store = Path.Combine(mTemp, "store");
            mServer = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --url {mServerUrl} --store \"{store}\" --user {USER} --password {PASSWORD}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            Assert.StartsWith("Listening on", mServer.StandardOutput.ReadLine());

            var trust = new ProcessStartInfo("cert-sync", $"--quiet --user \"{Path.Combine(store, "server.crt")}\"") { UseShellExecute = false };
            trust.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(mTemp, "user config");
            using (var sync = Process.Start(trust))
            {
                sync.WaitForExit();
            }

            Directory.CreateDirectory(Path.GetDirectoryName(mCommonConfig));
            File.WriteAllText(mCommonConfig,
                $"<manifest><ConfigurationLocation>{mTemp}</ConfigurationLocation><ServerConfiguration><Servers>" +
                $"<Server name=\"RobotManager\" enabled=\"true\" baseURL=\"{mServerUrl}\" />" +
                "<Server name=\"CredentialManager\" enabled=\"false\" />" +
                "<Server name=\"IdP\" enabled=\"false\" />" +
                "</Servers></ServerConfiguration></manifest>");
        }
    }
}
