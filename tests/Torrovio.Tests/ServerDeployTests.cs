using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using RaltaRix.Server;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.Environments;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RobotManager.Services;
using Torrovio.ServerDeploy;
using Torrovio.ServerDeploy.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.Remoting;
using Torrovio.Studio.Exports;
using Torrovio.Tools.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The server deploy tool: the built ServerDeploy.exe started under Mono, and the publisher its Main asks the
    /// container for, run step by step as the Main runs it, publishing a package of the sample project to the Robot
    /// Manager stand-in (stubs/RobotManagerServer). The test starts the stand-in on a free loopback port, names it in
    /// CommonConfig.xml (the setting the product reads its server from) and trusts its certificate. Each run of the
    /// publisher has an application domain of its own, as the tool has a process of its own: the server
    /// configuration, the connection and the operator's credentials are static state, read once. An RPA robot of the robot
    /// runtime then gets the published package from the server, in a domain of its own as well.
    /// </summary>
    public class ServerDeployTests : IDisposable
    {
        private const string USER = "operator";
        private const string PASSWORD = "secret";

        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "ServerDeployTests-" + Guid.NewGuid().ToString("N"));
        private readonly string mUserConfig;
        private readonly string mCommonConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrera", "CommonConfig.xml");
        private readonly string mSavedCommonConfig;
        private readonly List<Process> mServers = new List<Process>();

        public ServerDeployTests()
        {
            Directory.CreateDirectory(mTemp);
            mUserConfig = Path.Combine(mTemp, "user config");
            mSavedCommonConfig = File.Exists(mCommonConfig) ? File.ReadAllText(mCommonConfig) : null;
        }

        public void Dispose()
        {
            foreach (var server in mServers)
            {
                server.StandardInput.Close();
                if (!server.WaitForExit(10000))
                    server.Kill();
                server.Dispose();
            }
            if (mSavedCommonConfig != null)
                File.WriteAllText(mCommonConfig, mSavedCommonConfig);
            else if (File.Exists(mCommonConfig))
                File.Delete(mCommonConfig);
            try { Directory.Delete(mTemp, true); } catch (IOException) { }
        }

        [Fact]
        public void PublishesThePackageWithItsCommentAndEnvironmentsToTheServer()
        {
            string package = MakePackage(mTemp);
            WriteCommonConfig(StartServer("store", PASSWORD), true);

            Assert.Equal("loaded verified connected deployed", Publish(package, "first release"));

            // the stand-in keeps the binary under the package's id and version, and the metadata sent after it
            string version = Path.Combine(mTemp, "store", "SampleProject", "1.0");
            Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(Path.Combine(version, "SampleProject.torrovio")));
            var metadata = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(version, "metadata.json")));
            Assert.Equal(new[] { "SampleProject", "SampleProject", "1.0", "first release", "TORROVIO" },
                new[] { "package_id", "package_name", "version", "comment", "package_binary_type" }.Select(k => (string)metadata[k]));
            Assert.Equal("Test", (string)metadata["configs"][0]["config_name"]);
            Assert.Equal(new[] { "Main", "entryPoint1", "Timeout", "30" },
                new[] { "dc_name", "component_name", "property", "value" }.Select(k => (string)metadata["configs"][0]["content"][0][k]));
        }

        // a new project (the sample, made from the studio's default template) deployed by the Deploy program, then
        // published: the package carries the project's deployment version, under which the server keeps it
        [Fact]
        public void PublishesThePackageTheDeployProgramMakesOfANewProject()
        {
            string output = DeployTests.RunDeploy(mTemp, $"-p \"{SampleProject.Create(mTemp)}\" -o \"{mTemp}\"", out int exitCode);
            Assert.True(exitCode == 0, output);
            WriteCommonConfig(StartServer("store", PASSWORD), true);

            Assert.Equal("loaded verified connected deployed", Publish(Path.Combine(mTemp, SampleProject.Name + DeploymentConsts.PACKAGE_EXTENSION), null));
            var metadata = Directory.GetFiles(Path.Combine(mTemp, "store"), "metadata.json", SearchOption.AllDirectories).Single();
            Assert.Equal("1.0", (string)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(metadata))["version"]);
        }

        [Fact]
        public void PackageMissingBlankOrNotAPackageStopsBeforeTheServer()
        {
            string notAPackage = Path.Combine(mTemp, "Notes" + DeploymentConsts.PACKAGE_EXTENSION);
            File.WriteAllText(notAPackage, "not a package");
            WriteCommonConfig("https://localhost:" + FreePort() + "/", true);

            // the Main exits 5, 6 and (for the exception) -1
            Assert.Equal("file not found", Publish(Path.Combine(mTemp, "Missing" + DeploymentConsts.PACKAGE_EXTENSION), null));
            Assert.Equal("load error", Publish(notAPackage, null));
            Assert.StartsWith("System.ArgumentNullException", Publish(" ", null));
        }

        [Fact]
        public void ServerTurnedOffInTheSettingStopsBeforeConnecting()
        {
            string package = MakePackage(mTemp);
            WriteCommonConfig("https://localhost:" + FreePort() + "/", false);

            // the Main exits 1
            Assert.Equal("loaded server disabled", Publish(package, null));
        }

        [Fact]
        public void CredentialsTheServerRefusesAreACredentialError()
        {
            string package = MakePackage(mTemp);
            WriteCommonConfig(StartServer("store", "another password"), true);

            // the Main exits 3; the server keeps nothing
            Assert.Equal("loaded verified credential error", Publish(package, null));
            Assert.Equal(new[] { "server.crt" }, Directory.GetFileSystemEntries(Path.Combine(mTemp, "store")).Select(Path.GetFileName));
        }

        [Fact]
        public void VersionTheServerHoldsAlreadyFailsTheDeploy()
        {
            string package = MakePackage(mTemp);
            WriteCommonConfig(StartServer("store", PASSWORD), true);

            Assert.Equal("loaded verified connected deployed", Publish(package, "first"));
            // the Main exits 4; the metadata of the first stays
            Assert.Equal("loaded verified connected deploy failed", Publish(package, "second"));
            Assert.Contains("\"comment\":\"first\"", File.ReadAllText(Path.Combine(mTemp, "store", "SampleProject", "1.0", "metadata.json")));
        }

        // the robot runtime started as an RPA robot (RuntimeController.ConnectToRobotManager, then the startup package
        // loader's package) against the server the package is published to: the robot the server holds, the package assigned
        // to it, is registered by the Registration Operator (whose credentials the publisher's run saved) and downloads the
        // package; a robot the server does not hold is refused
        [Fact]
        public void RpaRobotIsRegisteredAndDownloadsThePublishedPackageAssignedToIt()
        {
            string package = MakePackage(mTemp);
            WriteCommonConfig(StartServer("store", PASSWORD), true);
            Assert.Equal("loaded verified connected deployed", Publish(package, null));
            Directory.CreateDirectory(Path.Combine(mTemp, "store", "robots"));
            File.WriteAllText(Path.Combine(mTemp, "store", "robots", "Robot1.json"),
                "{\"workgroup\":\"Claims\",\"package_assignments\":[{\"package_id\":\"SampleProject!1.0\",\"package_name\":\"SampleProject\"}]}");

            string[] result = InOwnDomain(RunRobots, null, null).Split('|');

            Assert.Equal(new[] { "Robot9 registered: False", "Robot1 registered: True", "assigned: SampleProject 1.0" }, result.Take(3));
            Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(result[3]));
        }

        [Fact]
        public void ProgramWithoutAPackageShowsItsOptionsAndExitsMinus2()
        {
            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string programDir = Path.Combine(Root(testDir), "programs", "ServerDeploy", "bin", Configuration(testDir), "net48");
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(programDir, "ServerDeploy.exe")}\" -c \"a comment\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                if (((string)variable.Key).StartsWith("TORROVIO_", StringComparison.OrdinalIgnoreCase))
                    info.EnvironmentVariables.Remove((string)variable.Key);
            }
            // the tool's assembly resolver asks where the runtime product stands
            info.EnvironmentVariables["TORROVIO_PRODUCT_Runtime3"] = programDir;

            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000));
                Assert.Equal(-2, (int)(sbyte)process.ExitCode);
                Assert.Contains("Required option 'p, package' is missing", output + error.Result);
                Assert.Contains("--comment", output);
            }
        }

        // ---- the publisher, in a domain of its own ----

        /// <summary>
        /// Runs the publisher as the Main does (load the package, verify the server settings, connect, deploy) and
        /// returns the steps it passed, ending with the one that stopped it, or what it threw.
        /// </summary>
        private string Publish(string package, string comment) => InOwnDomain(RunPublisher, package, comment);

        /// <summary>
        /// Runs the callback in a new domain, given the package and the comment, and returns its result. The user's
        /// configuration folder (Mono's trust store of the user in it) and data folder (the product's log) are the test's
        /// own meanwhile.
        /// </summary>
        private string InOwnDomain(CrossAppDomainDelegate callback, string package, string comment)
        {
            string userConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), userData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", mUserConfig);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(mTemp, "user data"));
            var domain = AppDomain.CreateDomain("ServerDeploy-" + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("package", package);
                domain.SetData("comment", comment);
                domain.DoCallBack(callback);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", userConfig);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", userData);
            }
        }

        private static void RunPublisher()
        {
            var domain = AppDomain.CurrentDomain;
            // what the run throws comes back as text: not every exception of the product crosses domains
            try { domain.SetData("result", RunPublisher((string)domain.GetData("package"), (string)domain.GetData("comment"))); }
            catch (Exception e) { domain.SetData("result", e.ToString()); }
        }

        /// <summary>
        /// The robot runtime's connection to the Robot Manager, in the runtime's container: a robot the server does not
        /// hold, then one it holds, and the package of the latter.
        /// </summary>
        private static void RunRobots()
        {
            var domain = AppDomain.CurrentDomain;
            try
            {
                var robotManager = RobotManagerTests.BuildRuntimeContainer().GetInstance<IRobotManagerConnectionService>();
                string Register(string robot) => $"{robot} registered: {robotManager.Connect(robot, "Claims", "1", false, null, null, null, out _)}";
                string unknown = Register("Robot9"), known = Register("Robot1");
                string packagePath = robotManager.GetPackage(false, null, out var assignment);
                domain.SetData("result", string.Join("|", unknown, known, $"assigned: {assignment?.PackageId} {assignment?.VersionString}", packagePath));
            }
            catch (Exception e) { domain.SetData("result", e.ToString()); }
        }

        private static string RunPublisher(string package, string comment)
        {
            var publisher = BuildContainer(package, comment).GetInstance<IConsoleServerDeployService>();
            // the Registration Operator's credentials, saved in the secure data store as the product saves them
            RpaCredentialsHelper.SaveRpaCredentials(USER.ToSecureString(), PASSWORD.ToSecureString());

            if (!publisher.LoadPackage(package, out var runtimePackage, out bool fileNotFound, out bool loadError))
                return fileNotFound ? "file not found" : loadError ? "load error" : "not loaded";
            using (runtimePackage)
            {
                if (!publisher.VerifyServerSettings(out bool serverDisabled, out bool noCredentials))
                    return "loaded " + (serverDisabled ? "server disabled" : noCredentials ? "no credentials" : "not verified");
                if (!publisher.ConnectToServer(out bool isCredentialError))
                    return "loaded verified " + (isCredentialError ? "credential error" : "connection error");
                return "loaded verified connected " + (publisher.Deploy(package, runtimePackage, comment) ? "deployed" : "deploy failed");
            }
        }

        /// <summary>
        /// The tool's container as ServerDeployRegistrationService builds it (RegisterStartupServices, then
        /// RegisterRequiredServices of the tools and of the tool). The exe builds it itself and runs to the end under
        /// Mono; here, in the test's process, as in the runtime container's test, the UI service
        /// is a mock, the [Registration] classes that hold WPF windows (DialogService, MainWindowService) stand as none
        /// (the publisher uses none of the others), and the service classes whose types name WPF are left out. Of the
        /// container's startup initializations, the two the publisher rests on run: the legacy one (server
        /// configuration, connection manager) and the security one (the secure data store of the operator's credentials).
        /// </summary>
        private static IDIContainer BuildContainer(string package, string comment)
        {
            var container = new DIContainer();
            new ServerDeployRegistrationService(container).RegisterStartupServices(new[] { "-p", package, "-c", comment },
                new ServerDeployOptions { DeploymentPackage = package, Comment = comment });

            container.StubSingleton<Torrovio.Core.Shared.Services.IProcessingIndicator>();
            container.ResolveDependencies();
            container.RegisterCoreServices();
            container.AddSingleton<Torrovio.Core.Shared.Services.IDialogService>(() => null, false);
            container.AddSingleton<Torrovio.Core.Shared.Services.IMainWindowService>(() => null, false);
            var logger = container.GetInstance<ILogger>();
            logger.Initialize();
            global::RaltaRix.Diagnostics.Diagnostic.Initialize(logger);
            container.AddSingleton<IConsoleWriter, ConsoleWriter>();
            container.AddSingleton<IConsoleLogger, ConsoleLogger>();

            container.AddSingleton<IBootstrapServiceLoader, BootstrapServiceLoader>();
            container.GetInstance<IRemotingRegistrationService>().RegisterServices(container);
            container.AddSingleton<IOriginalServiceProvider, ServerDeployOriginalServiceProvider>();
            container.AddSingleton<IConsoleServerDeployService, ConsoleServerDeployService>();
            container.AddSingleton(() => new Moq.Mock<System.Windows.Forms.Design.IUIService>().Object);
            var loader = container.GetInstance<IBootstrapServiceLoader>().LoadBootstrapServices(container);

            // the product library as the reflection-only loader presents it, from the types Mono can load
            var product = typeof(ServerDeployRegistrationService).Assembly;
            var library = container.GetInstance<IServiceLibraryCreator>().CreateLibraryForAssembly(new ProductAssemblyView(product));
            var startups = new[] { typeof(global::Torrovio.Core.Services.LegacyStartupInitialization), typeof(global::Torrovio.Core.Services.SecurityServiceInitializer) };
            library.AssemblyEntries.Single().ClassEntries.RemoveAll(c => c.TypeName == typeof(global::Torrovio.Core.RaltaRixServices.WpfUIService).FullName
                || c.SingletonEntries.Any() && typeof(IStartupInitialization).IsAssignableFrom(product.GetType(c.TypeName)) && !startups.Any(t => t.FullName == c.TypeName));
            loader.LoadContainerServices(container, library, SupportedContainers.Unity10 | SupportedContainers.Rest4DotNet1);
            return container;
        }



        // ---- the package, the server and its setting ----

        /// <summary>
        /// The sample project packaged by the product's package writer, as a deployment of it: its two automations
        /// (Main the start) and an environments file with one environment that overrides one property of Main.
        /// </summary>
        internal static string MakePackage(string mTemp, params Type[] mainComponents) => MakePackage(mTemp, SampleProject.Create(mTemp, mainComponents));

        internal static string MakePackage(string mTemp, string projectFile)
        {
            string project = Path.GetDirectoryName(projectFile);
            string environments = Path.Combine(project, EnvironmentConsts.ENVIRONMENTS_FILE);
            File.WriteAllText(environments, "{ \"Environments\": [ { \"Id\": \"Environment-1\", \"Name\": \"Test\", \"Overrides\": [ { \"ComponentId\": \"Automator-1\", "
                + "\"DesignComponentName\": \"Main\", \"ComponentName\": \"entryPoint1\", \"PropertyName\": \"Timeout\", \"ValueText\": \"30\" } ] } ] }");

            var container = new DIContainer();
            container.AddSingleton<ILogger>(() => new Moq.Mock<ILogger>().Object);
            container.AddSingleton<ISerializerService, Torrovio.Shared.Persistence.SerializerService>();
            container.AddSingleton<Torrovio.Core.Services.IStreamProviderFactory, Torrovio.Core.Services.StreamProviderFactory>();
            container.AddTransient<Torrovio.Core.Services.IFileStreamProvider, Torrovio.Core.Services.FileStreamProvider>();
            container.AddTransient<IPackageCreator, PackageCreator>();
            container.AddSingleton<IPackageCreatorFactory, PackageCreatorFactory>();

            string packagePath = Path.Combine(mTemp, SampleProject.Name + DeploymentConsts.PACKAGE_EXTENSION);
            var info = new DeploymentInfo
            {
                Id = "Project-" + SampleProject.Name, Name = SampleProject.Name, Path = project, PackageType = PackageType.Project,
                DeploymentVersion = new Version(1, 0), RuntimeVersion = new Version(25, 1, 0, 0), RuntimeProductName = "Runtime",
            };
            using (var creator = container.GetInstance<IPackageCreatorFactory>().GetCreator(packagePath, info))
            {
                string main = Path.Combine(project, SampleProject.MainAutomation + SampleProject.AutomationExtension);
                // Main under its automator's id, as Deploy adds a design component: a run reads its document by that id
                string mainId = System.Xml.Linq.XElement.Load(main).Descendants().First(e => e.Attribute("Id") != null).Attribute("Id").Value;
                creator.AddFile(main, mainId, PackageFileType.DesignComponent, new PackageCreatorFileInfo(main) { IsStartupFile = true });
                creator.AddFile(Path.Combine(project, SampleProject.TestAutomation + SampleProject.AutomationExtension), "MainTest", PackageFileType.DesignComponent);
                creator.AddFile(environments, "Environments", PackageFileType.Overrides);
            }
            return packagePath;
        }

        /// <summary>
        /// Starts the stand-in on a free loopback port, keeping what it is sent in the store folder, and has this
        /// user trust its certificate (made at its start), as a machine trusts its server's: in Mono's trust store
        /// of the user, whose configuration folder is the test's own while the publisher runs.
        /// </summary>
        private string StartServer(string store, string password)
        {
            string url = "https://localhost:" + FreePort() + "/";
            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string exe = Path.Combine(Root(testDir), "stubs", "RobotManagerServer", "bin", Configuration(testDir), "net48", "RobotManagerServer.exe");
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --url {url} --store \"{Path.Combine(mTemp, store)}\" --user {USER} --password \"{password}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            mServers.Add(server);
            Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());

            var trust = new ProcessStartInfo("cert-sync", $"--quiet --user \"{Path.Combine(mTemp, store, "server.crt")}\"") { UseShellExecute = false };
            trust.EnvironmentVariables["XDG_CONFIG_HOME"] = mUserConfig;
            using (var sync = Process.Start(trust))
            {
                sync.WaitForExit();
            }
            return url;
        }

        /// <summary>
        /// The machine's common config names the Robot Manager at the address; the operator's secure data store
        /// stands in the test's folder.
        /// </summary>
        private void WriteCommonConfig(string url, bool enabled)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mCommonConfig));
            File.WriteAllText(mCommonConfig,
                $"<manifest><ConfigurationLocation>{mTemp}</ConfigurationLocation><ServerConfiguration><Servers>" +
                $"<Server name=\"RobotManager\" enabled=\"{enabled.ToString().ToLowerInvariant()}\" baseURL=\"{url}\" />" +
                "<Server name=\"CredentialManager\" enabled=\"false\" />" +
                "<Server name=\"IdP\" enabled=\"false\" />" +
                "</Servers></ServerConfiguration></manifest>");
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string Root(string testDir) => Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", ".."));

        private static string Configuration(string testDir) => Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/')));
    }
}
