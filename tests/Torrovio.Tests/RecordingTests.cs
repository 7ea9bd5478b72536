using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using Torrovio.Applications.Recording.Services;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Models;
using Torrovio.Recording.Services;
using Torrovio.Recording.Shared.Models;
using Moq;
using Torrovio.Core.ComponentServices;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    public class RecordingTests
    {
        private static StepModelService NewStepModelService() =>
            new StepModelService(null, null, null, null, null, null, null, null, null);

        [Fact]
        public void RecordedPropertyReadOffersOutputsOtherStepsDoNot()
        {
            var service = NewStepModelService();
            var get = new MemberData(typeof(string).GetProperty("Length"), MemberUsage.PropertyGet, "Length");
            var method = new MemberData(typeof(string).GetMethod("Trim", Type.EmptyTypes), MemberUsage.Method, "Trim");

            Assert.Equal(new[] { OutputTypes.Parameter, OutputTypes.Variable }, service.GetValidOutputTypes(get).ToArray());
            Assert.Equal(new[] { OutputTypes.None }, service.GetValidOutputTypes(method).ToArray());
            Assert.Equal(new[] { OutputTypes.None }, service.GetValidOutputTypes(null).ToArray());
            // a manual step calling a method may hand its result on
            Assert.Equal(new[] { OutputTypes.Parameter, OutputTypes.Variable }, service.GetValidManualStepOutputTypes(method).ToArray());
        }

        [Fact]
        public void GeneratorRefusesMissingStepsOrAutomation()
        {
            var generator = new AutomationGenerator(null, null, null, null, null, null);

            Assert.Throws<ArgumentNullException>(() => generator.Generate(null, new ComponentIdentity(Guid.NewGuid().ToString()), AutomationGeneration.Overwrite, false));
            Assert.Throws<ArgumentNullException>(() => generator.Generate(new List<Step>(), ComponentIdentity.Empty, AutomationGeneration.AddToExisting, false));
        }

        [Fact]
        public void LoginDetectionWithoutStepsIsNotDetected()
        {
            Assert.Equal(LoginDetectionState.None, new LoginStepsDetectedEventArgs(0, 0, Enumerable.Empty<Step>()).State);
        }

        // Recording: each action recorded on a control of a known application becomes the next step, with the input
        // the resolver made of the value typed and no output; an action on a control of no known application is dropped.
        [Fact]
        public void RecordedActionsBecomeStepsInTheirOrder()
        {
            var app = Mock.Of<IRecordableApplication>();
            var appId = new ComponentIdentity(Guid.NewGuid().ToString());
            var info = new Mock<IComponentInfoService>();
            info.Setup(i => i.GetDesignComponentId(It.IsAny<ComponentIdentity>())).Returns(ComponentIdentity.Empty);
            var user = new ComponentIdentity(Guid.NewGuid().ToString());
            var login = new ComponentIdentity(Guid.NewGuid().ToString());
            info.Setup(i => i.GetDesignComponentId(user)).Returns(appId);
            info.Setup(i => i.GetDesignComponentId(login)).Returns(appId);
            var inputs = new Mock<IInputResolver>();
            inputs.Setup(r => r.GetInputInfo(It.IsAny<ComponentIdentity>(), null, It.IsAny<MemberData>(), It.IsAny<object>()))
                .Returns((ComponentIdentity c, object t, MemberData m, object v) => new InputInfo { InputType = InputTypes.Static, InputValue = v });
            var ui = new Mock<IUIThreadInvoker>();
            ui.Setup(u => u.Invoke(It.IsAny<Action>(), It.IsAny<object[]>())).Callback((Action a, object[] _) => a()).Returns(true);
            var session = new RecordingSession(inputs.Object, null, new StepFactory(Mock.Of<IStepInfoService>()), null, null,
                Mock.Of<IApplicationManager>(m => m.GetApplication(appId) == app), null, Mock.Of<global::Torrovio.RaltaRix.Design.IGlobalComponentChangeService>(), info.Object, ui.Object, null, null, null, null, null,
                Mock.Of<ILogger>(), null, Mock.Of<ILoginDetectionService>(), null, null, null, null);
            var text = new MemberData(typeof(System.Text.StringBuilder).GetProperty("Capacity"), MemberUsage.PropertySet, "Text");
            var click = new MemberData(typeof(System.Text.StringBuilder).GetProperty("Length"), MemberUsage.PropertySet, "Click");

            // Start names the WPF window that picks an application, so Mono cannot compile it: the session is put into
            // Recording the way Start does without an automation.
            typeof(RecordingSession).GetMethod("ChangeState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(session, new object[] { RecordingState.Recording });
            session.AddStep(user, null, text, "ada", null);
            session.AddStep(new ComponentIdentity(Guid.NewGuid().ToString()), null, click, null, null);
            session.AddStep(login, null, click, null, null);

            Assert.Equal(new[] { user, login }, session.Steps.Select(s => s.ControlId));
            Assert.True(session.Steps[0].Id < session.Steps[1].Id);
            Assert.Same(app, session.Steps[0].Application);
            Assert.Equal("ada", session.Steps[0].InputInfo.Single().InputValue);
            Assert.Equal(OutputTypes.None, session.Steps[1].OutputInfo.OutputType);
        }

        // The recording window (RecordingView, shown by RecordingController from the recording's container over the studio's)
        // takes RecordingViewModel, whose full constructor the studio's container fills.
        [Fact]
        public void StudioContainer_MakesTheRecordingViewModelWithItsFullConstructor() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.MakeRecordingViewModel));

        // Export to Word (RecordingViewModel's ExportToWordCommand): each step gets its header and the screenshot of its
        // control's window, or the "no screenshot" part where its control is not on the screen; the document is then opened.
        [Fact]
        public void ExportingTwoStepsWritesTheScreenshotOfEachOrItsNoScreenshotPart()
        {
            var window = new Mock<IWindow>();
            window.Setup(w => w.Handle).Returns(new IntPtr(1));
            window.Setup(w => w.ScreenRectangle).Returns(new Rectangle(0, 0, 80, 60));
            window.Setup(w => w.GetTopParentForm()).Returns(window.Object);
            IComponent shown = Mock.Of<IControl>(c => c.Target == Mock.Of<IBasicControlTarget>(t => t.Visible && t.ParentTarget == window.Object
                && t.ScreenRectangle == new Rectangle(10, 10, 30, 20)));
            IComponent hidden = Mock.Of<IControl>(c => c.Target == Mock.Of<IBasicControlTarget>(t => !t.Visible && t.ParentTarget == window.Object));
            var components = new Mock<IComponentDictionaryService>();
            var save = new ComponentIdentity(Guid.NewGuid().ToString());
            var cancel = new ComponentIdentity(Guid.NewGuid().ToString());
            components.Setup(c => c.TryGet(save, out shown)).Returns(true);
            components.Setup(c => c.TryGet(cancel, out hidden)).Returns(true);
            string document = null;
            var process = new Mock<IProcessService>();
            process.Setup(p => p.StartProcess(It.IsAny<string>())).Callback<string>(f => document = f);
            var container = new DIContainer();
            container.AddTransient<IWordDocumentService>(() => new WordDocumentService(Mock.Of<ILogger>()));
            var export = new ExportRecordingStepsService(new DirectoryService(Mock.Of<ILogger>()), process.Object,
                new WordDocumentServiceFactory(container), new ScreenshotService(components.Object));

            export.ExportToWord(new[] { save, cancel }.Select((id, i) => new Step(i)
            {
                ApplicationName = "Billing", ControlName = id == save ? "Save" : "Cancel", ActionDescription = "Click", ControlId = id,
                InputInfo = new[] { new InputInfo { InputType = InputTypes.None } }, OutputInfo = new OutputInfo { OutputType = OutputTypes.None }
            }).ToList());

            try
            {
                using (var word = WordprocessingDocument.Open(document, false))
                {
                    var items = word.MainDocumentPart.Document.Body.Elements().ToList();
                    // after each step's header and its description
                    var saveShot = items[items.FindIndex(e => e.InnerText == "Click of Billing.Save") + 2];
                    var cancelShot = items[items.FindIndex(e => e.InnerText == "Click of Billing.Cancel") + 2];
                    Assert.NotEmpty(saveShot.Descendants<DocumentFormat.OpenXml.Wordprocessing.Drawing>());
                    Assert.Equal("[No screenshot available]", cancelShot.InnerText);
                    // the logo and the one screenshot
                    Assert.Equal(2, word.MainDocumentPart.ImageParts.Count());
                }
            }
            finally
            {
                File.Delete(document);
            }
        }

        // RecordableAdapterApplication.StartRecording starts its mouse tracker for its adapter; a target the tracker makes
        // ready for a step reaches the recording (the application manager, whose TargetReady the session passes on to the
        // recording window); StopRecording stops the tracker.
        [Fact]
        public void ATargetTheApplicationsMouseTrackerMakesReadyReachesTheRecording()
        {
            var appId = new ComponentIdentity(Guid.NewGuid().ToString());
            var site = Mock.Of<ISite>(s => s.GetService(typeof(IInterrogationService)) == Mock.Of<IInterrogationService>(i => i.StartInterrogation(false, true)));
            var adapter = Mock.Of<IAdapter>(a => a.UniqueId == appId && a.Site == site);
            var tracker = new Mock<IRecordingMousePositionTracker>();
            var application = new RecordableAdapterApplication(null, null, null, Mock.Of<ILogger>(), tracker.Object);
            var index = new ApplicationIndexService();
            var manager = new ApplicationManager(Mock.Of<IDesignerIndexService>(), index, Mock.Of<ITaskRunner>(), Mock.Of<ILogger>());
            ApplicationTargetReadyEventArgs ready = null;
            manager.TargetReady += (sender, e) => ready = e;

            application.Initialize(adapter);
            index.AddApplication(application);
            manager.StartApplications(new[] { appId });
            tracker.Verify(t => t.Start(adapter, application));
            var target = new ApplicationTargetReadyEventArgs(application, new ComponentIdentity(Guid.NewGuid().ToString()), "TargetId_1",
                new System.Windows.Rect(10, 20, 30, 40), null, false);
            tracker.Raise(t => t.TargetReady += null, target);
            application.StopRecording(false);

            Assert.Same(target, ready);
            tracker.Verify(t => t.Stop());
        }

        // Restarting a recording of two applications stops both and, once the last has stopped, starts both again.
        [Fact]
        public void RestartingTheRecordingStartsEveryApplicationAgain()
        {
            var index = new ApplicationIndexService();
            var stops = new List<Action>();
            var runner = new Mock<ITaskRunner>();
            runner.Setup(r => r.Run(It.IsAny<Action>())).Callback<Action>(stops.Add);
            var apps = new[] { new Mock<IRecordableApplication>(), new Mock<IRecordableApplication>() };
            foreach (var app in apps)
            {
                app.Setup(a => a.Id).Returns(new ComponentIdentity(Guid.NewGuid().ToString()));
                app.Setup(a => a.StartRecording()).Raises(a => a.Started += null, new ApplicationEventArgs(app.Object));
                app.Setup(a => a.StopRecording(false)).Raises(a => a.Stopped += null, new ApplicationEventArgs(app.Object));
                index.AddApplication(app.Object);
            }
            var manager = new ApplicationManager(Mock.Of<IDesignerIndexService>(), index, runner.Object, Mock.Of<ILogger>());

            manager.StartApplications(apps.Select(a => a.Object.Id));
            manager.RestartApplications();
            stops.ForEach(stop => stop());

            Assert.Equal(ApplicationManagerState.Started, manager.CurrentState);
            foreach (var app in apps)
            {
                app.Verify(a => a.StartRecording(), Times.Exactly(2));
                Assert.Same(app.Object, manager.GetApplication(app.Object.Id));
            }
        }

        /// <summary>The recording box's click handler takes WPF's RoutedEventArgs: where WPF is missing (Mono) the tracker
        /// cannot make it, and the fact is skipped.</summary>
        public sealed class WpfFactAttribute : FactAttribute
        {
            public WpfFactAttribute()
            {
                Skip = Type.GetType("System.Windows.RoutedEventArgs, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null
                    ? "the recording box's click handler takes WPF's RoutedEventArgs; this runtime has no WPF" : null;
            }
        }

        // RecordingMousePositionTracker: the target under the mouse, as the adapter's designer finds it for its interrogation,
        // gets one recording box; the box's click makes it ready with the control the interrogation service makes for it and
        // the box's rectangle.
        [WpfFact]
        public void ATargetUnderTheMouseGetsARecordingBoxWhoseClickMakesItReady()
        {
            var mouse = new Point(40, 30);
            var target = Mock.Of<IBasicControlTarget>(t => t.UniqueId == "TargetId_1" && t.Name == "Save");
            var designer = Mock.Of<IInterrogationTargetDesigner>(d => d.Target == target);
            var adapterDesigner = new Mock<IDesigner>();
            adapterDesigner.As<IInterrogationTargetProvider>().Setup(p => p.GetDesignerAtPoint(mouse, "Default")).Returns(designer);
            var controlId = new ComponentIdentity(Guid.NewGuid().ToString());
            var newlyCreated = true;
            var interrogation = new Mock<IInterrogationService>();
            interrogation.Setup(i => i.SelectedMode).Returns("Default");
            interrogation.Setup(i => i.TryGetOrCreateControl(It.Is<CreateControlArgs>(a => a.ControlName == "Save" && a.FromRecording), out controlId, out newlyCreated)).Returns(true);
            var site = new Mock<ISite>();
            site.Setup(s => s.GetService(typeof(IInterrogationService))).Returns(interrogation.Object);
            var adapter = Mock.Of<IAdapter>(a => a.UniqueId == new ComponentIdentity("app1") && a.Site == site.Object);
            site.Setup(s => s.GetService(typeof(IDesignerHost))).Returns(Mock.Of<IDesignerHost>(h => h.GetDesigner(adapter) == adapterDesigner.Object));
            TargetButtonClickEventHandler click = null;
            var boxes = new Mock<IRecordingBoxFactory>();
            boxes.Setup(f => f.CreateRecordingBox(target, designer, mouse, It.IsAny<TargetButtonClickEventHandler>(), It.IsAny<PromptForRecordStepHandler>(),
                    It.IsAny<ControlCreationHandler>(), false))
                .Callback<IBasicControlTarget, IInterrogationTargetDesigner, Point, TargetButtonClickEventHandler, PromptForRecordStepHandler, ControlCreationHandler, bool>(
                    (t, d, p, c, prompt, create, automatic) => click = c)
                .Returns(Mock.Of<IRecordingBox>(b => b.Target == target));
            var ui = new Mock<IUIThreadInvoker>();
            ui.Setup(u => u.Invoke(It.IsAny<Action>(), It.IsAny<object[]>())).Callback((Action a, object[] _) => a()).Returns(true);
            var tracker = new RecordingMousePositionTracker(boxes.Object, Mock.Of<IRecordingController>(), ui.Object);
            var application = Mock.Of<IRecordableAdapterApplication>();
            ApplicationTargetReadyEventArgs ready = null;
            tracker.TargetReady += (sender, e) => ready = e;

            tracker.Start(adapter, application);
            tracker.CheckMousePosition(mouse);
            tracker.CheckMousePosition(mouse);
            click(null, null, target, new System.Windows.Rect(10, 20, 30, 40));
            tracker.Stop();

            boxes.Verify(f => f.CreateRecordingBox(target, designer, mouse, It.IsAny<TargetButtonClickEventHandler>(), It.IsAny<PromptForRecordStepHandler>(),
                It.IsAny<ControlCreationHandler>(), false), Times.Once);
            Assert.Same(application, ready.Application);
            Assert.Equal(controlId, ready.ControlId);
            Assert.Equal(new System.Windows.Rect(10, 20, 30, 40), ready.TargetControlScreenRectangle);
        }
    }

    internal partial class StudioStart
    {
        public void MakeRecordingViewModel()
        {
            Start();
            // the view model (its fields are WPF's) does not load under Mono: its constructor is read from the library's metadata,
            // and what the studio's container serves from its [Service] entries, as ApplicationDesignerOpenTests reads them
            var taken = ApplicationDesignerOpenTests.LargestConstructor("Torrovio.Recording.ViewModels.RecordingViewModel");
            var served = ApplicationDesignerOpenTests.StudioServices();
            // their classes (the core UI's DialogService, the Studio's WindowManagementService and MessageService) name WPF: Mono does not load them
            served.AddRange(new[] { "Torrovio.Core.Shared.Services.IDialogService", "Torrovio.Core.Shared.Services.IWindowManagementService", "Torrovio.Shared.IMessageService" });
            Assert.Equal(21, taken.Count);
            Assert.Equal("", string.Join(", ", taken.Where(t => !served.Contains(t))));
            // the one of them whose class took what no class served (the screenshot service)
            Assert.IsType<ExportRecordingStepsService>(mContainer.GetInstance<IExportRecordingStepsService>());
        }
    }
}
