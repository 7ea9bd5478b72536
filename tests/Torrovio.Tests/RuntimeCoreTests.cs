using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security;
using Torrovio.Core.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;
using Torrovio.RobotManager.Services;
using Torrovio.RobotManager.WebSocket;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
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

            private Fake(Type type) : base(type) { }

            public static T Of<T>(out Fake fake)
            {
                fake = new Fake(typeof(T));
                return (T)fake.GetTransparentProxy();
            }

            public static T Of<T>() => Of<T>(out _);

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
    }
}
