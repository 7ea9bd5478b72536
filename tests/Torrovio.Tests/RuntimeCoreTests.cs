using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security;
using System.IO;
using RaltaRix.Design;
using RaltaRix.Events;
using RaltaRix.Robotics;
using RaltaRix.Server;
using RaltaRix.Server.Events;
using Torrovio.Core.Services;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Settings;
using Torrovio.RobotManager.Services;
using Torrovio.RobotManager.WebSocket;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Playback;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared.Persistence;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    public class RuntimeCoreTests
    {
        /// <summary>
        /// A loose fake of an interface: records calls, answers from set-up handlers, and otherwise returns
        /// the default value, or another loose fake where the return type is an interface.
        /// </summary>
        private class Fake : RealProxy
        {
            private readonly Dictionary<string, Func<object[], object>> mHandlers = new Dictionary<string, Func<object[], object>>();
            private readonly Dictionary<string, object> mAutoFakes = new Dictionary<string, object>();
            private readonly Dictionary<string, Delegate> mEvents = new Dictionary<string, Delegate>();
            public readonly List<string> Calls = new List<string>();

            private readonly Type mType;

            private Fake(Type type) : base(type) { mType = type; }

            public static T Of<T>(out Fake fake)
            {
                fake = new Fake(typeof(T));
                return (T)fake.GetTransparentProxy();
            }

            public static T Of<T>() => Of<T>(out _);

            /// <summary>Creates T through its constructor, with the given objects where they fit and loose fakes elsewhere
            /// (null for an interface that names WPF types, which Mono cannot proxy).</summary>
            public static T Build<T>(params object[] given)
            {
                var parameters = typeof(T).GetConstructors().Single().GetParameters();
                return (T)Activator.CreateInstance(typeof(T), parameters.Select(p =>
                    given.FirstOrDefault(g => p.ParameterType.IsAssignableFrom(
                        System.Runtime.Remoting.RemotingServices.GetRealProxy(g) is Fake fake ? fake.mType : g.GetType())) ?? (CanFake(p.ParameterType) ? new Fake(p.ParameterType).GetTransparentProxy() : null)).ToArray());
            }

            private static bool CanFake(Type type)
            {
                try
                {
                    return type.GetInterfaces().Concat(new[] { type }).SelectMany(i => i.GetMethods())
                        .All(m => m.ReturnType != null && m.GetParameters().All(p => p.ParameterType != null));
                }
                catch (Exception)
                {
                    return false;
                }
            }

            public Fake On(string name, Func<object[], object> handler) { mHandlers[name] = handler; return this; }

            public Fake Returns(string name, object value) => On(name, _ => value);

            public int Count(string name) => Calls.Count(c => c == name);

            public void Raise(string eventName, params object[] args) => mEvents[eventName].DynamicInvoke(args);

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                Calls.Add(method.Name);
                object result;
                if (method.Name.StartsWith("add_"))
                {
                    mEvents[method.Name.Substring(4)] = (Delegate)call.Args[0];
                    result = null;
                }
                else if (mHandlers.TryGetValue(method.Name, out var handler))
                {
                    result = handler(call.Args);
                }
                else if (method.ReturnType.IsInterface)
                {
                    var key = method.Name + method.ReturnType.FullName;
                    if (!mAutoFakes.TryGetValue(key, out result))
                    {
                        result = mAutoFakes[key] = new Fake(method.ReturnType).GetTransparentProxy();
                    }
                }
                else
                {
                    result = method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
                }
                var args = call.Args;
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
        }

        private class ControllerSetup
        {
            public Fake RobotManager, Termination, StartupLoader, WebSocket, Logoff, Runtime, ContainerFactory;
            public RuntimeConfigModel Config = new RuntimeConfigModel();
            public IRuntime RuntimeInstance;
            public RuntimeController Controller;

            public ControllerSetup()
            {
                var robotManager = Fake.Of<IRobotManagerConnectionService>(out RobotManager);
                var termination = Fake.Of<IRuntimeTerminationService>(out Termination);
                var startupLoader = Fake.Of<IStartupPackageLoader>(out StartupLoader);
                var webSocket = Fake.Of<IRobotManagerWebSocketService>(out WebSocket);
                var logoff = Fake.Of<IWindowsLogoffService>(out Logoff);
                RuntimeInstance = Fake.Of<IRuntime>(out Runtime);
                var container = Fake.Of<IDIContainer>(out var containerFake);
                containerFake.On("GetInstance", _ => RuntimeInstance);
                var containerFactory = Fake.Of<IRuntimeContainerFactory>(out ContainerFactory);
                ContainerFactory.Returns("CreateContainer", container);
                var configService = Fake.Of<IRuntimeConfigService>(out var configFake);
                configFake.On("GetRuntimeConfigModel", _ => Config);
                StartupLoader.On("LoadStartupPackage", args => { args[1] = false; return null; });
                RobotManager.On("Connect", args => { args[7] = false; return false; });

                Controller = new RuntimeController(Fake.Of<IPackageLoader>(), robotManager, Fake.Of<ILogger>(), configService, termination,
                    Fake.Of<IWaitService>(), logoff, Fake.Of<IRuntimeContextIdResolver>(), Fake.Of<IRuntimeOptionsService>(), containerFactory,
                    webSocket, startupLoader, Fake.Of<IDIProvider>(), Fake.Of<IMessageService>(), Fake.Of<IRuntimeSplashScreenService>(),
                    Fake.Of<ILocalPackageCacheService>());
            }

            /// <summary>Initializes with a context id, so that a runtime is started without a package.</summary>
            public void StartWithContext(bool connectedRobot = false)
            {
                if (connectedRobot)
                {
                    RobotManager.Returns("get_IsConnected", true).Returns("get_IsRpa", true);
                }
                Controller.Initialize(new RuntimeOptions { ContextId = "ctx", RunOffline = true });
            }
        }

        [Fact]
        public void RobotThatCannotConnectTerminatesTheRuntimeBeforeLoadingAPackage()
        {
            var setup = new ControllerSetup();
            setup.Config.AppSettings.RuntimeShutdownTimeout = 42;
            setup.RobotManager.Returns("get_IsConfigured", true).Returns("get_IsRpa", true);
            int timeout = 0;
            setup.Termination.On("Terminate", args => { timeout = (int)args[0]; return null; });

            setup.Controller.Initialize(new RuntimeOptions { RobotOperatorId = "robot1", ServerPassword = "" });

            Assert.Equal(1, setup.RobotManager.Count("Connect"));
            Assert.Equal(42, timeout);
            Assert.Equal(0, setup.StartupLoader.Count("LoadStartupPackage"));
        }

        [Fact]
        public void AttendedRuntimeThatCannotConnectStillLoadsItsStartupPackage()
        {
            var setup = new ControllerSetup();
            setup.RobotManager.Returns("get_IsConfigured", true);

            setup.Controller.Initialize(new RuntimeOptions { ServerPassword = "" });

            Assert.Equal(1, setup.StartupLoader.Count("LoadStartupPackage"));
            Assert.Equal(0, setup.Termination.Count("Terminate"));
            Assert.Equal(0, setup.ContainerFactory.Count("CreateContainer"));
        }

        [Fact]
        public void ImmediateRobotStopWhileWaitingForAutomationsOnlyStopsTheWaiting()
        {
            var setup = new ControllerSetup();
            setup.StartWithContext(connectedRobot: true);
            setup.Runtime.Returns("get_IsWaitingForAutomations", true);

            setup.RobotManager.Raise("RobotStopped", null, true);

            Assert.Equal(1, setup.Runtime.Count("StopWaitingForAutomations"));
            Assert.Equal(0, setup.Runtime.Count("Stop"));
            Assert.Equal(0, setup.Termination.Count("Terminate"));
            Assert.Equal(0, setup.Logoff.Count("LogoffWindows"));
        }

        [Fact]
        public void GracefulRobotStopWaitsForAutomationsThenTerminatesAndLogsOff()
        {
            var setup = new ControllerSetup();
            setup.StartWithContext(connectedRobot: true);

            setup.RobotManager.Raise("RobotStopped", null, false);

            Assert.Equal(1, setup.Runtime.Count("WaitForAutomations"));
            Assert.Equal(1, setup.Runtime.Count("Stop"));
            Assert.Equal(1, setup.Termination.Count("Terminate"));
            Assert.Equal(1, setup.Logoff.Count("LogoffWindows"));
        }

        [Theory]
        [InlineData(true, false, true, true)]
        [InlineData(true, true, true, false)]
        [InlineData(false, false, true, false)]
        [InlineData(true, false, false, false)]
        public void MessagingWebSocketStartsOnlyForAConnectedNonRpaRuntimeWithMessagingEnabled(bool connected, bool rpa, bool messaging, bool expected)
        {
            var setup = new ControllerSetup();
            setup.Config.PlatformInvocations.UseMessagingService = messaging;

            setup.RobotManager.Returns("get_IsConnected", connected).Returns("get_IsRpa", rpa);

            setup.StartWithContext();

            Assert.Equal(expected ? 1 : 0, setup.WebSocket.Count("Start"));
        }
    
        private static IRuntimePackage Package(string name, params FileManifest[] files)
        {
            var manifest = new PackageManifest { Name = name };
            manifest.Files.AddRange(files);
            var package = Fake.Of<IRuntimePackage>(out var fake);
            fake.Returns("GetManifest", manifest).Returns("get_Name", name)
                .On("TryGetStreamById", args => { args[1] = new MemoryStream(); return !((string)args[0]).StartsWith("missing"); });
            return package;
        }

        [Fact]
        public void StartupIdsFollowTheContextAndItsForcePreloadSetting()
        {
            var package = Package("p",
                new FileManifest { Id = "a", IsStartupFile = true },
                new FileManifest { Id = "b", FileType = PackageFileType.ProjectPackage },
                new FileManifest { Id = "c" },
                new FileManifest { Id = "d", ContextId = "ctx", IsStartupFile = true },
                new FileManifest { Id = "e", ContextId = "ctx" });
            var settings = Fake.Of<IProjectSettingsService>(out var settingsFake);
            bool forcePreload = false;
            settingsFake.On("GetSettingValue", args => (string)args[0] == ProjectSettingsConsts.CONTEXT_FORCE_PRELOAD && forcePreload);
            var resolver = new PackageStartupIdResolver(settings);
            string Ids(string contextId) => string.Join(",", resolver.GetStartupIds(package, contextId).Select(id => id.ToString()));

            Assert.Equal("a,b", Ids(null));
            Assert.Equal("d", Ids("ctx"));
            forcePreload = true;
            Assert.Equal("d,e", Ids("ctx"));
        }

        [Fact]
        public void ContextNamedOnTheCommandLineIsTheOneOfThatNameAmongSeveral()
        {
            var package = Package("p",
                new FileManifest { Id = "prod", File = "Contexts/Production.context", FileType = PackageFileType.Context },
                new FileManifest { Id = "test", File = "Contexts/Test.context", FileType = PackageFileType.Context });
            var fileService = Fake.Of<IFileService>(out var fileServiceFake);
            fileServiceFake.On("GetFileNameWithoutExtension", args => Path.GetFileNameWithoutExtension((string)args[0]));
            var options = Fake.Of<IRuntimeOptionsService>(out var optionsFake);
            optionsFake.Returns("GetOptions", new RuntimeOptions { ContextName = "test" });

            Assert.Equal("test", new RuntimeContextIdResolver(fileService, options, Fake.Of<ILogger>()).GetContextId(package));
        }

        [Fact]
        public void NestedChildPackageThatFailsIsSkippedButATopLevelOneThrows()
        {
            var nested = Package("nested");
            var child = Package("child",
                new FileManifest { Id = "missing1", File = "gone.zip", FileType = PackageFileType.Package },
                new FileManifest { Id = "n", File = "nested.zip", FileType = PackageFileType.Package });
            var loader = Fake.Of<IPackageLoader>(out var loaderFake);
            loaderFake.On("TryLoadPackage", args => { args[2] = (string)args[1] == "child.zip" ? child : nested; return true; });
            var root = Package("root",
                new FileManifest { Id = "c", File = "child.zip", FileType = PackageFileType.Package },
                new FileManifest { Id = "x", File = "x.dll", FileType = PackageFileType.Assembly });

            var all = new ChildPackageProvider(root, loader, Fake.Of<ILogger>()).GetAllChildPackages();

            Assert.Equal(new[] { "child", "nested" }, all.Select(p => p.Name));
            var broken = Package("root", new FileManifest { Id = "missing2", File = "child.zip", FileType = PackageFileType.Package });
            Assert.Throws<ApplicationException>(() => new ChildPackageProvider(broken, loader, Fake.Of<ILogger>()).GetChildPackages());
        }
    
        [Fact]
        public void PlaybackDataStepIsLoggedAsOneJsonLineWithSensitiveDataMasked()
        {
            var logger = Fake.Of<ILogger>(out var loggerFake);
            var lines = new List<string>();
            loggerFake.On("LogInformation", args => { lines.Add((string)args[args.Length - 1]); return null; });
            var playbackLogger = new PlaybackLogger(logger, new SerializerService(), Fake.Of<IDIProvider>());
            var step = new global::RaltaRix.Automation.PlaybackStepInfo { AutomationId = new ComponentIdentity("a1"), SessionId = "s1", Description = "typed" };

            playbackLogger.AddDataStep(step, "secret-value", true);

            var line = Assert.Single(lines);
            Assert.DoesNotContain("\n", line);
            Assert.DoesNotContain("secret-value", line);
            Assert.Contains("[Sensitive]", line);
            Assert.StartsWith(PlaybackConsts.STEP_LOG_TAG + PlaybackConsts.LOG_SEPARATOR + "{", line);
        }
    
        public class RecordingConsumer : BaseEventConsumer
        {
            protected override byte[] SerializeBatch(ICollection<EventDataArgs> eventBatch) => new byte[0];
            protected override bool SendBatch(byte[] batchData) => true;
        }

        [Fact]
        public void EnabledConfiguredEventConsumersAreLoadedAndStoppedAndABadOneIsOnlyLogged()
        {
            var config = new RuntimeConfigModel();
            var consumerType = typeof(RecordingConsumer);
            config.EventConsumers.Consumers.Add(new ConsumerModel { Enabled = true, Type = consumerType.FullName, Assembly = consumerType.Assembly.FullName, BatchSize = 10 });
            config.EventConsumers.Consumers.Add(new ConsumerModel { Enabled = false, Type = consumerType.FullName, Assembly = consumerType.Assembly.FullName });
            config.EventConsumers.Consumers.Add(new ConsumerModel { Enabled = true, Type = "No.Such.Consumer" });
            var configService = Fake.Of<IRuntimeConfigService>(out var configFake);
            configFake.Returns("GetRuntimeConfigModel", config);
            var eventData = Fake.Of<IEventDataService>(out var eventDataFake);
            var provider = Fake.Of<IDIProvider>(out var providerFake);
            providerFake.On("GetService", args => (Type)args[0] == typeof(IEventDataService) ? eventData : null);
            var logger = Fake.Of<ILogger>(out var loggerFake);
            var helper = new EventConsumerHelper(configService, provider, logger);

            helper.LoadConsumers();
            // Give the consumer's queue thread time to wait for its first batch: stopped before that, it waits its full exit timeout.
            System.Threading.Thread.Sleep(300);
            helper.StopConsumers();

            Assert.Equal(1, eventDataFake.Count("add_EventDataOccurred"));
            Assert.Equal(1, eventDataFake.Count("remove_EventDataOccurred"));
            Assert.Equal(1, loggerFake.Count("LogError"));
        }
    
        private class LoaderSetup
        {
            public Fake RobotManager, PackageLoader, Messages;
            public RuntimeConfigModel Config = new RuntimeConfigModel();
            public StartupPackageLoader Loader;
            public bool ConfirmOffline;

            public LoaderSetup(bool connected = false, ConnectionManagerStatus status = ConnectionManagerStatus.Connected)
            {
                var robotManager = Fake.Of<IRobotManagerConnectionService>(out RobotManager);
                RobotManager.Returns("get_IsConnected", connected);
                var packageLoader = Fake.Of<IPackageLoader>(out PackageLoader);
                PackageLoader.On("TryLoadPackage", args => { args[1] = Fake.Of<IRuntimePackage>(); args[2] = null; return true; });
                var messages = Fake.Of<IMessageService>(out Messages);
                Messages.On("ShowMessageConfirmation", _ => ConfirmOffline);
                var configService = Fake.Of<IRuntimeConfigService>(out var configFake);
                configFake.On("GetRuntimeConfigModel", _ => Config);
                var server = Fake.Of<IServerConnectionService>(out var serverFake);
                serverFake.Returns("get_ConnectionManagerStatus", status);
                var cache = Fake.Of<ILocalPackageCacheService>(out var cacheFake);
                cacheFake.On("GetUserPackageLocation", args => args[0]);
                Loader = new StartupPackageLoader(packageLoader, robotManager, Fake.Of<ILogger>(), configService, messages, server, cache);
            }

            public IRuntimePackage Load(RuntimeOptions options, out bool shutdown) => Loader.LoadStartupPackage(options, out shutdown);
        }

        [Theory]
        [InlineData(WorkOfflineMode.Never, false, true)]
        [InlineData(WorkOfflineMode.Prompt, false, true)]
        [InlineData(WorkOfflineMode.Prompt, true, false)]
        [InlineData(WorkOfflineMode.Always, false, false)]
        public void UnconnectedRuntimeRunsOfflineOnlyAsTheConfigurationAllows(WorkOfflineMode mode, bool userConfirms, bool expectShutdown)
        {
            var setup = new LoaderSetup { ConfirmOffline = userConfirms };
            setup.Config.AppSettings.AllowRunOffline = mode;
            setup.Config.AppSettings.AllowRunWithNoPackage = true;

            setup.Load(new RuntimeOptions(), out var shutdown);

            Assert.Equal(expectShutdown, shutdown);
        }

        [Fact]
        public void StartupProjectIsLoadedWithItsEnvironmentAndNoPackageAtAllShutsDown()
        {
            var setup = new LoaderSetup(connected: true);
            setup.Config.AppSettings.StartupProject = "start.zip";
            setup.Config.AppSettings.StartupEnvironment = "Test";
            var options = new RuntimeOptions();

            Assert.NotNull(setup.Load(options, out var shutdown));
            Assert.False(shutdown);
            Assert.Equal("Test", options.ActiveEnvironmentName);

            setup.Config.AppSettings.StartupProject = null;
            Assert.Null(setup.Load(new RuntimeOptions(), out shutdown));
            Assert.True(shutdown);
            Assert.Equal(1, setup.Messages.Count("ShowMessage"));
        }

        [Fact]
        public void LoginRetryIsCanceledOnlyWhenTheUserChoseToWorkOffline()
        {
            var offline = new LoaderSetup(status: ConnectionManagerStatus.WorkOffline);
            var online = new LoaderSetup(status: ConnectionManagerStatus.CredentialsError);
            var offlineArgs = new System.ComponentModel.CancelEventArgs();
            var onlineArgs = new System.ComponentModel.CancelEventArgs();

            offline.RobotManager.Raise("RetryLogin", null, offlineArgs);
            online.RobotManager.Raise("RetryLogin", null, onlineArgs);

            Assert.True(offlineArgs.Cancel);
            Assert.False(onlineArgs.Cancel);
        }

        [Fact]
        public void RobotManagerConnectionRetriesAFailedLoginUntilAHandlerCancels()
        {
            var server = Fake.Of<IServerConnectionService>(out var serverFake);
            serverFake.Returns("Connect", false);
            var connection = new RobotManagerConnectionService(server, Fake.Of<IDIProvider>(), Fake.Of<ILogger>());
            int retries = 0;
            connection.RetryLogin += (s, e) => e.Cancel |= ++retries == 2;

            Assert.False(connection.Connect(null, null, null, false, null, null, null, out var authCanceled));
            Assert.Equal(2, retries);
            Assert.Equal(2, serverFake.Count("Connect"));
            Assert.False(connection.IsRpa);
            Assert.False(authCanceled);
        }

        [Fact]
        public void RobotOperatorIsRegisteredAndItsCanceledSignInIsReported()
        {
            var server = Fake.Of<IServerConnectionService>(out var serverFake);
            serverFake.Returns("Connect", true);
            var robotics = Fake.Of<IRoboticsService>(out var roboticsFake);
            string registered = null;
            roboticsFake.On("RegisterRobot", args => { registered = (string)args[0]; args[4] = true; return false; });
            var provider = Fake.Of<IDIProvider>(out var providerFake);
            providerFake.On("TryGetInstance", _ => robotics);
            var connection = new RobotManagerConnectionService(server, provider, Fake.Of<ILogger>());

            Assert.False(connection.Connect("robot1", "wg", "1", false, null, null, null, out var authCanceled));
            Assert.True(authCanceled);
            Assert.True(connection.IsRpa);
            Assert.Equal("robot1", registered);
        }

        [Fact]
        public void RobotManagerPackageComesFromTheGivenAssignmentElseFromTheServerUnlessServerPackagesAreOff()
        {
            var repository = Fake.Of<IClientPackageRepositoryService>(out var repositoryFake);
            repositoryFake.On("VerifyUserPackage", args => { args[1] = "assigned.zip"; args[2] = null; return true; })
                .On("GetPackageToRun", _ => Fake.Of<IPackageAssignment>())
                .On("GetUserPackage", args => { args[1] = "server.zip"; return true; });
            var provider = Fake.Of<IDIProvider>(out var providerFake);
            providerFake.On("TryGetInstance", _ => repository);
            var connection = new RobotManagerConnectionService(Fake.Of<IServerConnectionService>(), provider, Fake.Of<ILogger>());

            Assert.Equal("assigned.zip", connection.GetPackage(true, "{}", out _));
            Assert.Null(connection.GetPackage(true, null, out _));
            Assert.Equal("server.zip", connection.GetPackage(false, null, out var assignment));
            Assert.NotNull(assignment);
        }
    
        /// <summary>Runtime implements IRuntimeWindowService, whose members name WPF's Window: where WPF is missing (Mono)
        /// Runtime's type cannot load, and the facts about Runtime itself are skipped.</summary>
        private static readonly string sWithoutWpf = Type.GetType("System.Windows.Window, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null
            ? "Runtime implements IRuntimeWindowService, which names WPF's Window; this runtime has no WPF" : null;

        public sealed class RuntimeFactAttribute : FactAttribute
        {
            public RuntimeFactAttribute() { Skip = sWithoutWpf; }
        }

        public sealed class RuntimeTheoryAttribute : TheoryAttribute
        {
            public RuntimeTheoryAttribute() { Skip = sWithoutWpf; }
        }

        [RuntimeFact]
        public void RuntimeStartsOnlyFromAnUnloadedOrStoppedStateAndExecutesOnlyOnceStarting()
        {
            var status = Fake.Of<IRuntimeStatusService>(out var statusFake);
            statusFake.Returns("GetStatus", RuntimeStatus.Started);
            var runtime = Fake.Build<Torrovio.Runtime.Core.Services.Runtime>(status);

            runtime.Start("ctx", new RuntimeInfo());

            Assert.Equal(0, statusFake.Count("SetStatus"));
            statusFake.Returns("GetStatus", RuntimeStatus.Stopping);
            Assert.Throws<RuntimeAbortedException>(() => runtime.ExecuteAutomation(new ComponentIdentity("a1"), new object[0]));
            Assert.True(runtime.Stop());
        }

        [RuntimeTheory]
        [InlineData(ShutdownBehavior.WaitForAutomations, 1)]
        [InlineData(ShutdownBehavior.Immediate, 0)]
        public void RuntimeWaitsForRunningAutomationsOnlyWhenConfiguredTo(ShutdownBehavior behavior, int waits)
        {
            var config = new RuntimeConfigModel();
            config.AppSettings.ShutdownBehavior = behavior;
            var configService = Fake.Of<IRuntimeConfigService>(out var configFake);
            configFake.Returns("GetRuntimeConfigModel", config);
            var tracker = Fake.Of<global::RaltaRix.Automation.IExecutionTracker>(out var trackerFake);
            var runtime = Fake.Build<Torrovio.Runtime.Core.Services.Runtime>(configService, tracker);

            runtime.WaitForAutomations();

            Assert.Equal(waits, trackerFake.Count("WaitForExecution"));
            Assert.False(runtime.IsWaitingForAutomations);
        }

        [Theory]
        [InlineData(SuppressErrorBehavior.Default, true, true)]
        [InlineData(SuppressErrorBehavior.Default, false, false)]
        [InlineData(SuppressErrorBehavior.AlwaysSuppress, false, true)]
        [InlineData(SuppressErrorBehavior.NeverSuppress, true, false)]
        public void PackageSuppressErrorBehaviourOverridesTheAutomatorsOwnSetting(SuppressErrorBehavior behavior, bool automatorSuppresses, bool expected)
        {
            var package = Package("p");
            package.GetManifest().SuppressErrorBehavior = behavior;
            var automator = Fake.Of<global::RaltaRix.Automation.IAutomator>(out var automatorFake);
            automatorFake.Returns("get_SuppressErrors", automatorSuppresses);

            Assert.Equal(expected, new AutomationBehaviorService(package).ShouldSuppressErrors(automator));
        }

        private class OverriddenComponent : System.ComponentModel.Component
        {
            public string Url { get; set; } = "http://design";
        }

        [Fact]
        public void DesignComponentGetsOnlyItsOwnActiveEnvironmentOverridesBeforeItIsInitialized()
        {
            var environmentId = new ComponentIdentity("env");
            var componentId = new ComponentIdentity("comp");
            var component = new OverriddenComponent();
            var model = new Torrovio.Core.Environments.EnvironmentOverrideModel();
            model.Environments.Add(new Torrovio.Core.Environments.EnvironmentInformation
            {
                Id = environmentId,
                Overrides =
                {
                    new Torrovio.Core.Environments.EnvironmentOverride { ComponentId = componentId, DesignComponentName = "Main", PropertyName = "Url", ValueText = "http://test" },
                    new Torrovio.Core.Environments.EnvironmentOverride { ComponentId = componentId, DesignComponentName = "Other", PropertyName = "Url", ValueText = "http://other" },
                }
            });
            var environment = Fake.Of<Torrovio.Core.Environments.IActiveEnvironmentService>(out var environmentFake);
            environmentFake.Returns("GetActiveEnvironment", environmentId);
            var content = Fake.Of<IProjectContentService>(out var contentFake);
            contentFake.On("TryGetContent", args => { args[1] = "overrides"; return true; });
            var serializer = Fake.Of<ISerializerService>(out var serializerFake);
            serializerFake.Returns("Deserialize", model);
            var designComponent = Fake.Of<IDesignComponent>(out var designComponentFake);
            designComponentFake.Returns("get_Name", "Main");
            var dictionary = Fake.Of<Torrovio.Core.ComponentServices.IComponentDictionaryService>(out var dictionaryFake);
            dictionaryFake.Returns("GetDesignComponentNoStart", designComponent)
                .On("TryGet", args => { args[1] = args[0].Equals(componentId) ? component : null; return args[1] != null; });
            var conversion = Fake.Of<ITypeConversionService>(out var conversionFake);
            conversionFake.On("ConvertTo", args => args[0]);
            var overrideLoader = Fake.Build<Torrovio.Core.Environments.DesignComponentOverrideLoader>(environment, content, serializer, dictionary, conversion);
            var diProvider = Fake.Of<IDIProvider>(out var diProviderFake);
            diProviderFake.Returns("GetInstance", overrideLoader);
            string urlAtInitialize = null;
            var designLoader = Fake.Of<Torrovio.Core.ComponentServices.IDesignComponentLoader>(out var designLoaderFake);
            designLoaderFake.On("Initialize", _ => { urlAtInitialize = component.Url; return null; });

            Fake.Build<RuntimeDesignComponentProvider>(designLoader, diProvider).Initialize(designComponent);

            Assert.Equal("http://test", urlAtInitialize);
        }

        [Fact]
        public void StatusSetJustBeforeTheWaiterIsListedStillReleasesIt()
        {
            RuntimeStatusService status = null;
            var events = Fake.Of<ISyncEventFactory>(out var eventsFake);
            eventsFake.On("CreateManualResetEvent", _ => { status.SetStatus(RuntimeStatus.Started); return new Torrovio.Shared.System.Services.ManualResetSynchEvent(false); });
            status = new RuntimeStatusService(events);

            Assert.True(status.WaitForStatus(RuntimeStatus.Started, 200));
        }
    }
}
