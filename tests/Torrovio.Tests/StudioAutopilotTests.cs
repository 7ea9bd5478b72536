using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Moq;
using RaltaRix.Design;
using RaltaRix.Server;
using RaltaRix.Server.Client.Services;
using Torrovio.AI.Design.Services;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Capabilities.GenerateUnitTests;
using Torrovio.Autopilot.Design.ContextActions;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Design.Models;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Xunit;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Tests
{
    /// <summary>
    /// The studio's autopilot services (Torrovio.Autopilot.Design) and Buddy's state (Torrovio.AI.Design): the steps the AI proposes completed from the
    /// application model, the highlight colors, shortcuts, context actions.
    /// </summary>
    public class StudioAutopilotTests
    {
        private static ControlModel Control(int id, string name, string type, int topLevelId, long depth, IntPtr hwnd, Rectangle bounds)
        {
            var control = new ControlModel { ElementReferenceId = id, ControlId = name, ControlType = type };
            control.Metadata["WindowHandle"] = hwnd;
            control.Metadata["Depth"] = depth; // a number read back from JSON
            control.Metadata["BoundingRectangle"] = bounds;
            if (topLevelId > 0)
                control.Metadata["TopLevelReferenceId"] = topLevelId;
            return control;
        }

        private static StepHelper NewStepHelper(IComponentDictionaryService dictionary = null)
        {
            return new StepHelper(Mock.Of<IBestPracticesHelper>(), dictionary ?? Mock.Of<IComponentDictionaryService>()); // its best practices (RASL recording's UI elements) need UI Automation
        }

        [Fact]
        public void WindowsStepsAreCompletedFromTheModel()
        {
            var form = Control(1, "MainForm", "Form", 0, 0, (IntPtr)0x100, new Rectangle(0, 0, 800, 600));
            var save = Control(2, "SaveButton", "Button", 1, 1, (IntPtr)0x200, new Rectangle(10, 20, 80, 24));
            var name = Control(3, "NameBox", "TextBox", 1, 1, (IntPtr)0x300, new Rectangle(10, 60, 200, 24));
            form.ChildControls.AddRange(new[] { save, name });
            var model = new ApplicationModel { ApplicationName = "Invoices", Technology = "Windows", TopLevelContainers = { form } };

            var click = new ApplicationMethodStep { StepType = "ApplicationMethodStep", ElementReferenceId = 2, MethodName = "Click" };
            var typeName = new ApplicationValueStep { StepType = "ApplicationValueStep", ControlName = "namebox" };
            var unknown = new ApplicationMethodStep { StepType = "ApplicationMethodStep", ControlName = "NoSuchControl" };
            var decision = new DecisionStep { StepType = "DecisionStep", Cases = new Dictionary<string, List<BaseAutomationStep>> { ["yes"] = new List<BaseAutomationStep> { typeName } } };
            var steps = new List<BaseAutomationStep> { click, decision, unknown };
            var helper = NewStepHelper();

            helper.FixupWindowsApplicationSteps(steps, model);

            Assert.Equal(new object[] { "SaveButton", "Button", "Windows", "Invoices", (IntPtr)0x200, new Rectangle(10, 20, 80, 24), 1, "MainForm", "Form", (IntPtr)0x100, "MainForm", 0 },
                new object[] { click.ControlName, click.ControlType, click.ApplicationType, click.ApplicationName, click.WindowHandle, click.GlobalBoundingRectangle, click.Depth,
                    click.TopLevelContainerName, click.TopLevelContainerControlType, click.TopLevelContainerWindowHandle, click.ContainerName, click.ContainerDepth });
            Assert.Equal(new object[] { "NameBox", 3, (IntPtr)0x300 }, new object[] { typeName.ControlName, typeName.ElementReferenceId, typeName.WindowHandle });
            Assert.Equal(new object[] { "NoSuchControl", "Windows", IntPtr.Zero, null }, new object[] { unknown.ControlName, unknown.ApplicationType, unknown.WindowHandle, unknown.TopLevelContainerName });

        }

        [Fact]
        public void TextStepsTakeTheFieldPositionAndTheScreenAsContainer()
        {
            var screen = Control(1, "Logon", "Screen", 1, 0, (IntPtr)0x40, Rectangle.Empty);
            var field = Control(2, "Field_81", "Field", 1, 1, (IntPtr)0x40, Rectangle.Empty);
            field.Metadata["Position"] = 81L;
            field.Metadata["Length"] = 8;
            field.Metadata["Id"] = "1";
            screen.ChildControls.Add(field);
            var step = new ApplicationValueStep { StepType = "ApplicationValueStep", ElementReferenceId = 2 };

            NewStepHelper().FixupTextApplicationSteps(new BaseAutomationStep[] { step }, new ApplicationModel { Technology = "Text", TopLevelContainers = { screen } });

            Assert.Equal(new object[] { 81, 8, "1", TechnologyType.Text, "Logon", "Logon", (IntPtr)0x40 },
                new object[] { step.Position, step.Length, step.Id, step.Technology, step.TopLevelContainerName, step.ContainerName, step.ContainerWindowHandle });
        }

        [Fact]
        public void OnlyAConnectorTaskGivesItsStepsTheConnectorTechnology()
        {
            var connectorId = new ComponentIdentity(Guid.NewGuid().ToString());
            var connector = new Mock<IComponent>();
            connector.As<IAutopilotHierarchyProviderComponent>().Setup(c => c.Technology).Returns("Excel");
            var dictionary = Mock.Of<IComponentDictionaryService>(d => d.Get(connectorId, false) == connector.Object);
            var helper = NewStepHelper(dictionary);
            var read = new MethodStep { StepType = "MethodStep", MethodName = "ReadCell" };
            var web = new ApplicationMethodStep { StepType = "ApplicationMethodStep", ApplicationType = "Web" };
            var label = new LabelStep { StepType = "LabelStep" };

            helper.FixupConnectorSteps(new List<BaseAutomationStep> { label }, new ComponentTask { ComponentType = ComponentTaskType.Application, ComponentId = connectorId });
            helper.FixupConnectorSteps(new List<BaseAutomationStep> { read, web }, new ComponentTask { ComponentType = ComponentTaskType.ExcelConnector, ComponentId = connectorId });

            Assert.Equal(new[] { null, "Excel", "Web" }, new[] { label.ApplicationType, read.ApplicationType, web.ApplicationType });
            Assert.Throws<ArgumentNullException>(() => helper.FixupConnectorSteps(new List<BaseAutomationStep>(), null));
        }

        [Fact]
        public void HighlightColorsFollowTheStepTechnology()
        {
            var configuration = Mock.Of<IAutopilotConfigurationService>(c => c.WindowsApplicationHighlightColor == Color.Red && c.WebApplicationHighlightColor == Color.Green
                && c.TextApplicationHighlightColor == Color.Blue && c.TextApplicationTextColor == Color.White && c.WindowsApplicationTextColor == Color.Black);
            var colors = new StepHighlightColorService(configuration);

            Assert.Equal(new[] { Color.Green, Color.Blue, Color.Red, Color.Red }, new TechnologyType?[] { TechnologyType.Web, TechnologyType.Text, TechnologyType.Windows, null }.Select(colors.GetHighlightColor));
            Assert.Equal(new[] { Color.White, Color.Black }, new TechnologyType?[] { TechnologyType.Text, null }.Select(colors.GetTextColor));
        }

        [Fact]
        public void AShortcutGivesItsTargetArgumentsAndFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "StudioAutopilotTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var link = new List<byte>();
                link.AddRange(BitConverter.GetBytes(0x4C));
                link.AddRange(new byte[16]); // link CLSID
                link.AddRange(BitConverter.GetBytes(0x8 | 0x10 | 0x20 | 0x80)); // relative path, working folder, arguments, unicode
                link.AddRange(new byte[0x4C - link.Count]);
                foreach (string text in new[] { @"..\Tools\invoice.exe", @"C:\Work", "/open today" })
                {
                    link.AddRange(BitConverter.GetBytes((ushort)text.Length));
                    link.AddRange(Encoding.Unicode.GetBytes(text));
                }
                string lnk = Path.Combine(folder, "Invoice.lnk");
                File.WriteAllBytes(lnk, link.ToArray());
                var service = new ShortcutService();

                ShortcutInfo shortcut = service.GetShortcut(lnk);

                Assert.Equal(Path.GetFullPath(Path.Combine(folder, @"..\Tools\invoice.exe")), shortcut.TargetPath);
                Assert.Equal(new[] { @"C:\Work", "/open today" }, new[] { shortcut.WorkingDirectory, shortcut.Arguments });
                Assert.Null(service.GetShortcut(Path.Combine(folder, "Missing.lnk")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AContextActionRunsItsCapabilityOnTheSelectedBlocks()
        {
            var automationId = new ComponentIdentity(Guid.NewGuid().ToString());
            var unitTests = new Mock<IGenerateUnitTestsCapability>();
            unitTests.SetupAllProperties();
            var provider = Mock.Of<ICapabilityProvider>(p => p.GetCapability("GenerateUnitTests") == unitTests.Object);
            var executor = new Mock<ICapabilityExecutor>();
            var model = new ContextActionModel
            {
                AutomationId = automationId,
                SelectedBlockPartIds = new[] { 4, 7 },
                Capabilities = { new ContextActionCapabilityModel { CapabilityName = "GenerateUnitTests", DisplayName = "Generate unit tests" },
                    new ContextActionCapabilityModel { CapabilityName = "Retired" } }
            };

            var actions = new ContextActionService(provider, executor.Object).GetActions(model).ToList();
            actions[1].Action();
            actions[0].Action();

            Assert.Equal(new[] { "Generate unit tests", "Retired" }, actions.Select(a => a.DisplayName));
            Assert.Equal(automationId, unitTests.Object.AutomationId);
            Assert.Equal(new[] { 4, 7 }, unitTests.Object.SelectedBlockPartIds);
            executor.Verify(e => e.Execute(It.IsAny<ICapability>()), Times.Once());
            executor.Verify(e => e.Execute(unitTests.Object));
        }

        [Fact]
        public void BuddyIsAvailableOnlyOnAConnectedServerWithItsEndpoint()
        {
            string withBuddy = "http://buddy.studio.test", without = "http://nobuddy.studio.test";
            RobotManagerEndpointHelper.UpdateCache(withBuddy, "{\"RM_endpoints\":[{\"key\":\"generativeAI\",\"end_point\":\"/ai\"},{\"key\":\"buddyQuestion\",\"end_point\":\"/buddy\"}]}");
            RobotManagerEndpointHelper.UpdateCache(without, "{\"RM_endpoints\":[{\"key\":\"generativeAI\",\"end_point\":\"/ai\"}]}");
            BuddyUIService Buddy(string url, bool connected) => new BuddyUIService(Mock.Of<IServerConnectionService>(s => s.ServerUrl == url && s.IsConnected == connected),
                new RobotManagerEndpointsService(), Mock.Of<IAutopilotService>(), Mock.Of<ICapabilityExecutor>(), Mock.Of<IDIProvider>());

            Assert.Equal(new[] { true, false, false }, new[] { Buddy(withBuddy, true), Buddy(without, true), Buddy(withBuddy, false) }.Select(b => b.IsBuddyAIAvailable));
        }

        [Fact]
        public void EveryProjectAnalysisTheAutopilotStartsIsReportedAndNoOther()
        {
            var manager = new Mock<Torrovio.Design.Services.IProjectAnalysisManager>();
            var done = new Torrovio.Design.Services.ProjectAnalysisEventArgs(new AnalysisResult());
            manager.Setup(m => m.Analyze(true)).Callback(() => manager.Raise(m => m.AnalysisCompleted += null, done));
            var controller = new Mock<Torrovio.Design.Services.IAutopilotController>();
            var capability = new Torrovio.Autopilot.Design.Capabilities.Analyze.AnalyzeProjectCapability(
                Mock.Of<IDIProvider>(p => p.GetInstance<Torrovio.Design.Services.IAutopilotController>() == controller.Object), manager.Object,
                Mock.Of<IDebuggerToolsDisplayService>(), Mock.Of<IUIThreadInvoker>());

            manager.Raise(m => m.AnalysisCompleted += null, done); // one the studio started
            capability.Execute();
            capability.Execute();

            controller.Verify(c => c.AddResponse("Project analysis completed."), Times.Exactly(2));
        }

        [Fact]
        public void AWaitOnStepIsReadBackWithItsSetupStep()
        {
            var converters = new[] { new AutomationStepJsonConverter() };
            var serializer = new Torrovio.Shared.Persistence.SerializerService();
            var written = new CreateStepsResponse();
            written.Steps.Add(new WaitOnStep { StepType = "WaitOnStep", StepNumber = "1", ControlName = "SaveButton",
                SetupStep = new ApplicationMethodStep { StepType = "ApplicationMethodStep", StepNumber = "1.1", MethodName = "Click" } });

            var read = serializer.Deserialize<CreateStepsResponse>(serializer.Serialize(written, converters), converters);

            var waitOn = Assert.IsType<WaitOnStep>(Assert.Single(read.Steps));
            Assert.Equal(new[] { "SaveButton", "1.1", "Click" }, new[] { waitOn.ControlName, waitOn.SetupStep.StepNumber, waitOn.SetupStep.MethodName });
        }

        [Fact]
        public void AfterTheHistoryIsClearedUpGoesBackToTheDraft()
        {
            var history = new AutopilotPromptHistoryService();
            history.Add("open the portal");
            history.Add("save the invoice");
            history.Clear();

            Assert.Equal("", history.GetNext("log the greeting"));
            Assert.Equal("log the greeting", history.GetPrevious(""));
        }

        [Fact]
        public void AnExistingItemPickedOnTheSecondRowIsSetOnThatRow()
        {
            var review = new Torrovio.Autopilot.Design.ViewModels.ReviewTasksViewModel(
                new Torrovio.Core.Shared.Services.CommandFactory(Mock.Of<IMessageService>(), Mock.Of<ILogger>()), null, null, null, null, null, null);
            var portal = new ProjectComponent("Customer Portal", new ComponentIdentity(Guid.NewGuid().ToString()), ComponentTaskType.Application, null);
            review.InitializeControl(new Torrovio.Autopilot.Design.UI.TasksHubUI.ReviewTasksData(
                new Torrovio.Autopilot.Design.Capabilities.Automate.ComponentTaskResult { Tasks = new List<ComponentTask>() }, new[] { portal }, Mock.Of<ISyncEvent>()));
            review.AddNewTaskCommand.Execute(null);
            review.AddNewTaskCommand.Execute(null);
            var item = review.AvailableProjectItems.Single(p => p.Name == "Customer Portal");

            review.SelectExistingItemCommand.Execute((review.Tasks[1], item));

            Assert.Same(item, review.Tasks[1].SelectedProjectItem);
            Assert.Null(review.Tasks[0].SelectedProjectItem);
        }
    }
}
