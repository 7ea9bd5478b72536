using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using RaltaRix.Server;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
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
    /// The server deploy tool publishing a deployment package to the Robot Manager stand-in
    /// (stubs/RobotManagerServer), started on a free loopback port that CommonConfig.xml names.
    /// Each publish runs in an application domain of its own, as the tool runs in a process of its
    /// own: the server configuration, the connection and the operator's credentials are static
    /// state read once.
    /// </summary>
    public class ServerDeployTests : IDisposable
    {
        private const string USER = "operator";
        private const string PASSWORD = "secret";

        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "ServerDeployTests-" + Guid.NewGuid().ToString("N"));
        private readonly List<Process> mServers = new List<Process>();
        private readonly string mCommonConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrera", "CommonConfig.xml");
        private readonly string mSavedCommonConfig;
        private readonly string mUserConfig;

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
        public void PublishesThePackageAndItsCommentToTheServer()
        {
            string package = MakePackage("Invoices");
            string url = StartServer("store", USER, PASSWORD);
            WriteCommonConfig(url, true);

            var result = Publish(package, "first release", USER, PASSWORD);

            File.WriteAllText("/tmp/sd-result.txt", result); Process.Start("cp", $"-r \"{mTemp}\" /tmp/sd-keep").WaitForExit(); // DEBUG
            Assert.Equal("loaded verified connected deployed", result);
        }

        // ---- the run of the tool, in a domain of its own ----

        private string Publish(string package, string comment, string user, string password)
        {
            // the user's configuration folder (Mono's trust store of the user among it) is the test's own while the tool runs
            string userConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", mUserConfig);
            var domain = AppDomain.CreateDomain("ServerDeploy-" + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("package", package);
                domain.SetData("comment", comment);
                domain.SetData("user", user);
                domain.SetData("password", password);
                domain.DoCallBack(RunPublisher);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", userConfig);
            }
        }

        private static void RunPublisher()
        {
            // what the run throws is handed back as text: not every exception of the product crosses domains
            try { Run(); }
            catch (Exception e) { AppDomain.CurrentDomain.SetData("result", e.ToString()); }
        }

        private static void Run()
        {
            var domain = AppDomain.CurrentDomain;
            string package = (string)domain.GetData("package");
            var steps = new List<string>();
            var dbg = new StreamWriter("/tmp/sd-console.txt") { AutoFlush = true }; Console.SetOut(dbg); Trace.Listeners.Add(new TextWriterTraceListener(dbg)); Trace.AutoFlush = true; // DEBUG
            var container = BuildContainer(package, (string)domain.GetData("comment"));

            // the Registration Operator's credentials, saved as the product saves them
            RpaCredentialsHelper.SaveRpaCredentials(((string)domain.GetData("user")).ToSecureString(), ((string)domain.GetData("password")).ToSecureString());

            foreach (var t in new[] { typeof(Torrovio.Design.Services.IPackageUploadService), typeof(IPackageLoader), typeof(Torrovio.Shared.IFileService), typeof(Torrovio.Core.Services.IServerConnectionService), typeof(IConsoleLogger), typeof(Torrovio.Design.Services.IAssetUploadService), typeof(IPackageServerClient) })
            { try { container.GetInstance(t); } catch (Exception e) { throw new Exception("DEBUG " + t + ": " + e.Message, e); } }
            var publisher = container.GetInstance<IConsoleServerDeployService>();
            if (publisher.LoadPackage(package, out var runtimePackage, out bool fileNotFound, out bool loadError))
            {
                steps.Add("loaded");
                using (runtimePackage)
                {
                    if (publisher.VerifyServerSettings(out bool serverDisabled, out bool noCredentials))
                    {
                        steps.Add("verified");
                        if (publisher.ConnectToServer(out bool isCredentialError))
                        {
                            steps.Add("connected");
                            steps.Add(publisher.Deploy(package, runtimePackage, (string)domain.GetData("comment")) ? "deployed" : "deploy failed");
                            try { steps.Add(RaltaRixServerHelper.ConnectionManagerService.Connect(Torrovio.RaltaRix.Configuration.ServerType.RobotManager, false, ExceptionNotificationType.All, true, true, false).ToString()); } catch (Exception e) { steps.Add(e.ToString()); } // DEBUG
                        }
                        else
                        {
                            steps.Add(isCredentialError ? "credential error" : "connection error"); steps.Add(RaltaRixServerHelper.GetAuthenticationServerUrl()); try { var r = global::RaltaRix.Server.Clients.RESTClient.ExecuteRequest(RaltaRixServerHelper.GetAuthenticationServerUrl() + "api/robotics/v1/RM/details", "GET", null, global::RaltaRix.Server.Clients.HttpConfigurationHelper.GetBasicHttpConfiguration("operator".ToSecureString(), "secret".ToSecureString(), null)); steps.Add(r.StatusCode.ToString()); } catch (Exception e) { steps.Add(e.ToString()); } // DEBUG
                        }
                    }
                    else
                    {
                        steps.Add(serverDisabled ? "server disabled" : noCredentials ? "no credentials" : "not verified");
                    }
                }
            }
            else
            {
                steps.Add(fileNotFound ? "file not found" : loadError ? "load error" : "not loaded");
            }

            domain.SetData("result", string.Join(" ", steps));
        }

        /// <summary>
        /// The tool's container as ServerDeployRegistrationService builds it (RegisterStartupServices, then
        /// RegisterRequiredServices of the tools and of the tool), less what needs WPF, which Mono lacks: the
        /// [Registration] classes RegistrationService&lt;T&gt; finds by reading all types of the product, and the
        /// service classes whose types name WPF. Of the startup initializations of the container, the two the
        /// publisher rests on run: the legacy one (server configuration, connection manager) and the security
        /// one (the secure data store of the operator's credentials).
        /// </summary>
        private static IDIContainer BuildContainer(string package, string comment)
        {
            var container = new DIContainer();
            var registration = new ServerDeployRegistrationService(container);
            registration.RegisterStartupServices(new[] { "-p", package, "-c", comment }, new ServerDeployOptions { DeploymentPackage = package, Comment = comment });

            container.StubSingleton<Torrovio.Core.Shared.Services.IProcessingIndicator>();
            container.ResolveDependencies();
            container.RegisterCoreServices();
            var logger = container.GetInstance<ILogger>();
            logger.Initialize();
            global::RaltaRix.Diagnostics.Diagnostic.Initialize(logger);
            container.AddSingleton<IConsoleWriter, ConsoleWriter>();
            container.AddSingleton<IConsoleLogger, ConsoleLogger>();

            container.AddSingleton<IBootstrapServiceLoader, BootstrapServiceLoader>();
            container.GetInstance<IRemotingRegistrationService>().RegisterServices(container);
            container.AddSingleton<IOriginalServiceProvider, ServerDeployOriginalServiceProvider>();
            container.AddSingleton<IConsoleServerDeployService, ConsoleServerDeployService>();
            // of the [Registration] classes, DialogService and MainWindowService hold WPF windows: they stand as none
            container.AddSingleton<Torrovio.Core.Shared.Services.IDialogService>(() => null, false);
            container.AddSingleton<Torrovio.Core.Shared.Services.IMainWindowService>(() => null, false);
            // the UI service (WpfUIService, which implements WPF interfaces, is left out) stands as a mock: the connection manager shows its errors there
            container.AddSingleton(() => new Moq.Mock<System.Windows.Forms.Design.IUIService>().Object);
            var loader = container.GetInstance<IBootstrapServiceLoader>().LoadBootstrapServices(container);

            var product = typeof(ServerDeployRegistrationService).Assembly;
            var library = container.GetInstance<IServiceLibraryCreator>().CreateLibraryForAssembly(new ProductAssemblyView(product));
            var startups = new[] { typeof(global::Torrovio.Core.Services.LegacyStartupInitialization), typeof(global::Torrovio.Core.Services.SecurityServiceInitializer) };
            library.AssemblyEntries.Single().ClassEntries.RemoveAll(c => !Loads(product.GetType(c.TypeName))
                || c.TypeName == typeof(global::Torrovio.Core.RaltaRixServices.WpfUIService).FullName
                || c.SingletonEntries.Any() && typeof(IStartupInitialization).IsAssignableFrom(product.GetType(c.TypeName)) && !startups.Any(t => t.FullName == c.TypeName));
            try { loader.LoadContainerServices(container, library, SupportedContainers.Unity10 | SupportedContainers.Rest4DotNet1); }
            catch (Exception) { container.GetInstance<IConnectionManagerService>(); throw; } // DEBUG
            return container;
        }

        private static bool Loads(Type type)
        {
            // a type whose fields or members name WPF types does not load under Mono
            try { typeof(IStartupInitialization).IsAssignableFrom(type); return type != null; }
            catch (TypeLoadException) { return false; }
        }

        private class TypeView : IReflectionOnlyType
        {
            public TypeView(IReflectionOnlyAssembly assembly, Type type) { Assembly = assembly; Type = type; }
            public IReflectionOnlyAssembly Assembly { get; }
            public Type Type { get; }
            public string FullName => Type.FullName;
            public bool HasAttribute<T>() => GetAttributes<T>().Any();
            public IEnumerable<IReflectionOnlyAttribute> GetAttributes() => Type.GetCustomAttributesData().Select(a => new ReflectionOnlyAttribute(a));
            public IEnumerable<IReflectionOnlyAttribute> GetAttributes<T>() => GetAttributes().Where(a => a.AttributeTypeName == typeof(T).FullName);
        }

        // the product library as the reflection-only loader presents it, from the types Mono can load
        private class ProductAssemblyView : IReflectionOnlyAssembly
        {
            private readonly Assembly mAssembly;
            public ProductAssemblyView(Assembly assembly) { mAssembly = assembly; }
            public string FullName => mAssembly.FullName;
            public AssemblyName GetName() => mAssembly.GetName();
            public IEnumerable<IReflectionOnlyType> GetTypes()
            {
                Type[] types;
                try { types = mAssembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                return types.Where(Loads).Select(t => new TypeView(this, t));
            }
            public IEnumerable<IReflectionOnlyType> GetTypesWithAttribute<T>() => GetTypes().Where(t => t.HasAttribute<T>());
            public bool HasAttribute<T>() => mAssembly.GetCustomAttributesData().Any(a => a.AttributeType.FullName == typeof(T).FullName);
        }

        // ---- input, server and configuration ----

        private string MakePackage(string name)
        {
            var container = new DIContainer();
            container.AddSingleton<ILogger>(() => new Moq.Mock<ILogger>().Object);
            container.AddSingleton<ISerializerService, Torrovio.Shared.Persistence.SerializerService>();
            container.AddSingleton<Torrovio.Core.Services.IStreamProviderFactory, Torrovio.Core.Services.StreamProviderFactory>();
            container.AddTransient<Torrovio.Core.Services.IFileStreamProvider, Torrovio.Core.Services.FileStreamProvider>();
            container.AddTransient<IPackageCreator, PackageCreator>();
            container.AddSingleton<IPackageCreatorFactory, PackageCreatorFactory>();
            var project = Path.Combine(mTemp, "Project");
            Directory.CreateDirectory(project);
            var main = Path.Combine(project, "Main.xml");
            File.WriteAllText(main, "<automation/>");
            var packagePath = Path.Combine(mTemp, name + DeploymentConsts.PACKAGE_EXTENSION);
            using (var creator = container.GetInstance<IPackageCreatorFactory>().GetCreator(packagePath, new DeploymentInfo
            {
                Id = "project-" + name, Name = name, Path = project, PackageType = PackageType.Project,
                DeploymentVersion = new Version(1, 2), BasedOnVersion = new Version(1, 1), VersionHistory = { new Version(1, 0), new Version(1, 1) },
                RuntimeVersion = new Version(25, 1, 0, 0), RuntimeProductName = "Runtime",
            }))
            {
                creator.AddFile(main, "main-id", PackageFileType.DesignComponent);
            }
            return packagePath;
        }

        private string StartServer(string store, string user, string password)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string url = $"https://127.0.0.1:{port}/";

            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string configuration = Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/')));
            string root = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", ".."));
            string exe = Path.Combine(root, "stubs", "RobotManagerServer", "bin", configuration, "net48", "RobotManagerServer.exe");
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --url {url} --store \"{Path.Combine(mTemp, store)}\" --user {user} --password {password}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            mServers.Add(server);
            Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
            // this user trusts the stand-in's certificate (made at its start), as a machine trusts its server's: in
            // Mono's trust store of the user, whose configuration folder is the test's own while the tool runs
            var trust = new ProcessStartInfo("cert-sync", $"--quiet --user \"{Path.Combine(mTemp, store, "server.crt")}\"") { UseShellExecute = false };
            trust.EnvironmentVariables["XDG_CONFIG_HOME"] = mUserConfig;
            using (var sync = Process.Start(trust))
            {
                sync.WaitForExit();
            }
            return url;
        }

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
    }
}
