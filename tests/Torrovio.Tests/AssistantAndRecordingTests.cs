using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using Moq;
using Newtonsoft.Json.Linq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Events;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using RaltaRix.Server;
using RaltaRix.Server.Client.Services;
using RaltaRix.Server.Configuration;
using Torrovio.AI.Design.Services;
using Torrovio.AI.Services;
using Torrovio.Applications.Recording.Models;
using Torrovio.Applications.Recording.Recorders;
using Torrovio.Applications.Recording.Services;
using Torrovio.Container.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Recording.Models;
using Torrovio.Recording.Services;
using Torrovio.Recording.Shared.Models;
using Torrovio.Recording.Shared.Services;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The assistant, the script and the test data generation (Torrovio.AI.Design) in the Robot Manager mode, against the generative AI stand-in (stubs/GenerativeAIServer)
    /// started on a free loopback port as AutopilotTests starts it: the connection names it and the endpoint cache
    /// holds what its details answer.
    /// </summary>
    public class AIBuddyServerTests : IDisposable
    {
        private readonly Process mServer;
        private readonly string mUrl;

        public AIBuddyServerTests()
        {
            mServer = AutopilotTests.StartServer(out mUrl);
        }

        public void Dispose()
        {
            mServer.StandardInput.Close();
            if (!mServer.WaitForExit(10000))
                mServer.Kill();
            mServer.Dispose();
        }

        // the connection, logged in, to the stand-in at url as the Robot Manager server
        internal static IServerConnectionService Connection(string url)
        {
            var connection = new Mock<IServerConnectionService>();
            connection.Setup(c => c.IsServerEnabled).Returns(true);
            connection.Setup(c => c.IsConnected).Returns(true);
            connection.Setup(c => c.ServerUrl).Returns(url);
            connection.Setup(c => c.GetServerConfigurationItem(ServerType.RobotManager))
                .Returns(new ServerConfigurationItem { Name = ServerType.RobotManager, BaseUrl = url, Enabled = true });
            HttpClientHandler handler;
            connection.Setup(c => c.GetAuthenticatedHttpClient(out handler)).Returns(() => new HttpClient());
            return connection.Object;
        }

        // the studio's container as its loader fills it from the product library's [Service] entries (SupportedContainers.Studio),
        // of the AI engine, the script and test data generation and the Robot Manager's AI and endpoint services; what they take
        // from the rest of the studio (the connection, the component index, the UI thread, the message boxes, the legacy start) stands in
        private IDIContainer Studio()
        {
            var container = new DIContainer();
            var loader = new BootstrapServiceLoader().LoadBootstrapServices(container);
            container.AddSingleton(() => Connection(mUrl));
            container.AddSingleton(() => Mock.Of<IComponentIndexService>());
            container.AddSingleton(() => Mock.Of<IUIThreadInvoker>());
            container.AddSingleton(() => Mock.Of<IMessageService>());
            container.AddSingleton(() => Mock.Of<ILegacyStartupInitialization>());
            var served = new[] { typeof(AIEngine), typeof(AIMethodGenerationService), typeof(AITestDataGenerationService), typeof(RobotManagerAIService), typeof(RobotManagerEndpointsService) };
            var library = container.GetInstance<IServiceLibraryCreator>().CreateLibraryForAssembly(new ProductAssemblyView(typeof(AIEngine).Assembly));
            library.AssemblyEntries.Single().ClassEntries.RemoveAll(c => !served.Any(t => t.FullName == c.TypeName));
            loader.LoadContainerServices(container, library, SupportedContainers.Studio);
            return container;
        }

        // BuddyQuestionViewModel.ProcessResponse: the connection factory gives the response service of the mode; in the
        // server mode the question goes through the Buddy AI engine and its Robot Manager service to the generativeAI endpoint.
        [Fact]
        public void AQuestionInTheServerModeIsAnsweredByTheServer()
        {
            var logger = Mock.Of<ILogger>();
            var connection = Connection(mUrl);
            var endpoints = new RobotManagerEndpointsService();
            var engine = new BuddyAIEngine(logger, new RobotManagerAIService(logger, connection, endpoints, null, null, null),
                new Torrovio.Shared.Persistence.SerializerService(), new BuddyRobotManagerAIService(logger, connection, endpoints, null, null, null));
            var factory = new BuddyConnectionFactory(Mock.Of<IBuddyDemoModeService>(), new BuddyResponseGenerationService(engine));

            var response = factory.CreateResponseInstance(BuddyConnectionMode.RMServer).GetResponseData("How do I compare two dates?", out string error);

            Assert.Null(error);
            Assert.Equal("How do I compare two dates?", response.Question);
            // the stand-in answers with what it derives from the user prompt it got: the question
            Assert.Contains("\"StepDescription\":\"How do I compare two dates?\"", response.Answer);
        }

        // AIScriptQueryViewModel (the script editor's AI query): the method's code is asked through the AI engine the studio serves
        [Fact]
        public void AMethodIsGeneratedByTheServer()
        {
            var studio = Studio();

            var code = studio.GetInstance<IAIMethodGenerationService>().Generate(studio.GetInstance<IAIEngine>(), "checks the invoice total", out string methodName, out string error);

            Assert.Equal(string.Empty, error);
            Assert.Equal("ChecksTheInvoiceTotal", methodName);
            Assert.Contains("public bool ChecksTheInvoiceTotal(out string message)", code);
        }

        // test data for a method of two parameters (string.Insert(int startIndex, string value)), one JSON object a set
        [Fact]
        public void TestDataForAMethodIsGeneratedByTheServer()
        {
            var data = Studio().GetInstance<IAITestDataGenerationService>()
                .GenerateTestData(new ComponentIdentity(Guid.NewGuid().ToString()), typeof(string).GetMethod("Insert"), 3, out string error);

            Assert.Null(error);
            var sets = JArray.Parse(data);
            Assert.Equal(3, sets.Count);
            Assert.All(sets, set => Assert.Equal(new[] { "startIndex", "value" }, ((JObject)set).Properties().Select(p => p.Name)));
            Assert.Equal(JTokenType.Integer, sets[0]["startIndex"].Type);
        }

        // without an AI server the engine's error comes back with no data, not an exception
        [Fact]
        public void TestDataWithoutTheAIServerGivesTheEnginesError()
        {
            var engine = new AIEngine(Mock.Of<ILogger>(), Mock.Of<IRobotManagerAIService>(), Mock.Of<ISerializerService>());
            var service = new AITestDataGenerationService(engine, Mock.Of<IComponentIndexService>());

            Assert.Equal("", service.GenerateTestData(new ComponentIdentity(Guid.NewGuid().ToString()), typeof(string).GetMethod("Insert"), 3, out string error));
            Assert.Equal("AI is not available.", error);
        }
    }

    /// <summary>
    /// An application designer's recordable application (Torrovio.Applications.Recording) recording into the recording session (Torrovio.Recording).
    /// </summary>
    public class ApplicationRecordingTests
    {
        private class ButtonTarget : Target
        {
            public override ITarget ParentTarget => null;
        }

        // AdapterDesignerViewModelBase.Initialize hands the application its adapter and adds it to the index; the
        // recording's application manager starts it; a click on a button (the event the recorder subscriber asked
        // for) goes to the button's action recorder, whose step the step creator adds through the recording controller.
        [Fact]
        public void AClickInARecordedApplicationBecomesAStepOfTheRecordingUnlessPaused()
        {
            var logger = Mock.Of<ILogger>();
            var targets = new RecordersTargetConfig();
            targets.Targets.Add(new RecorderTargetModel
            {
                FullName = typeof(ButtonTarget).FullName + ", " + typeof(ButtonTarget).Assembly.GetName().Name,
                Action = new ActionTargetModel { Enabled = true, RecorderName = typeof(GenericActionRecorder).AssemblyQualifiedName, Member = "Click" }
            });
            var configuration = new Mock<IConfigurationService>();
            configuration.Setup(c => c.Load(out targets)).Returns(true);

            var appId = new ComponentIdentity(Guid.NewGuid().ToString());
            var controlId = new ComponentIdentity(Guid.NewGuid().ToString());
            var control = Mock.Of<IControl>(c => c.UniqueId == controlId);
            var click = new MemberData(typeof(IControlTarget).GetMethod("PerformClick", Type.EmptyTypes), MemberUsage.Method, "Click");
            var members = Mock.Of<IPriorityMemberFinder>(f => f.GetActionPriorityMember(control) == click);

            // the recording session as RecordingTests makes it, put into Recording as Start does
            var index = new ApplicationIndexService();
            var manager = new ApplicationManager(Mock.Of<IDesignerIndexService>(), index, Mock.Of<ITaskRunner>(), logger);
            var info = Mock.Of<IComponentInfoService>(i => i.GetDesignComponentId(controlId) == appId);
            var inputs = new Mock<IInputResolver>();
            inputs.Setup(r => r.GetInputInfo(controlId, It.IsAny<object>(), click, null)).Returns(new InputInfo { InputType = InputTypes.Static });
            var ui = new Mock<IUIThreadInvoker>();
            ui.Setup(u => u.Invoke(It.IsAny<Action>(), It.IsAny<object[]>())).Callback((Action a, object[] _) => a()).Returns(true);
            var session = new RecordingSession(inputs.Object, null, new StepFactory(Mock.Of<IStepInfoService>()), null, null, manager, null,
                Mock.Of<global::Torrovio.RaltaRix.Design.IGlobalComponentChangeService>(), info, ui.Object, null, null, null, null, null,
                logger, null, Mock.Of<ILoginDetectionService>(), null, null, null, Mock.Of<IMethodDescriptorFactory>());
            typeof(RecordingSession).GetMethod("ChangeState", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(session, new object[] { RecordingState.Recording });
            // RecordingController.StartRecording shows the recording window (WPF): its session is set as StartRecording sets it
            var controller = new RecordingController(null, null, logger, members);
            typeof(RecordingController).GetField("mSession", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, session);

            var recorders = new RecorderDictionary(configuration.Object, new StepCreator(controller, members, logger), new TargetValueFinder(logger),
                controller, Mock.Of<IEqualityService>(), logger);
            var application = new RecordableAdapterApplication(new RecorderEventSubscriber(recorders, new EventProxyProvider(), logger), recorders, members, logger,
                Mock.Of<IRecordingMousePositionTracker>());
            var interrogation = new Mock<IInterrogationService>();
            interrogation.Setup(i => i.StartInterrogation(false, true)).Returns(true);
            var site = new Mock<System.ComponentModel.ISite>();
            site.Setup(s => s.GetService(typeof(IInterrogationService))).Returns(interrogation.Object);
            site.Setup(s => s.GetService(typeof(ITargetContainer))).Returns(Mock.Of<ITargetContainer>());
            var adapter = Mock.Of<IWindowsAdapter>(a => a.UniqueId == appId && a.Site == site.Object);

            application.Initialize(adapter);
            index.AddApplication(application);
            manager.StartApplications(new[] { appId });

            Assert.Equal(ApplicationManagerState.Started, manager.CurrentState);
            interrogation.VerifySet(i => i.Recording = true);

            var button = new ButtonTarget();
            button.Attach(control);
            application.HandleEventProxyEvent(new TargetEventOccurredEventArgs("Click", EventArgs.Empty, button));
            manager.ChangePauseState(true);
            application.HandleEventProxyEvent(new TargetEventOccurredEventArgs("Click", EventArgs.Empty, button));

            var step = Assert.Single(session.Steps);
            Assert.Equal(controlId, step.ControlId);
            Assert.Same(application, step.Application);
            Assert.Same(click, step.MemberData);
        }

        // two handlers subscribed to one event on two targets of one type: each target's event goes to its own handler
        [Fact]
        public void ASecondHandlerOnTheSameEventOfATargetTypeIsNotified()
        {
            var provider = new EventProxyProvider();
            var first = new Mock<IAdapterEventHandler>();
            var second = new Mock<IAdapterEventHandler>();
            var button = new ButtonTarget();
            provider.SubscribeToEvent(new ButtonTarget(), "Reparented", first.Object);
            provider.SubscribeToEvent(button, "Reparented", second.Object);

            button.OnReparented();

            second.Verify(h => h.HandleEventProxyEvent(It.Is<TargetEventOccurredEventArgs>(a => a.Target == button)), Times.Once());
            first.Verify(h => h.HandleEventProxyEvent(It.IsAny<TargetEventOccurredEventArgs>()), Times.Never());
        }
    }
}
