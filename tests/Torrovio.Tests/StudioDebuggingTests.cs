using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Controls;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Models;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core.Playback;
using Torrovio.Shared;
using Torrovio.Shared.Persistence;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Debugging.Models.Playback;
using Torrovio.Studio.Debugging.Services.Evaluation;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Debugging.Services;
using Torrovio.Studio.Debugging.Services.Playback;
using Xunit;

namespace Torrovio.Tests
{
    // The lookup table debug editor's import and export (LookupTableImportExportService); the playback log read back.
    public class StudioDebuggingTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "StudioDebuggingTests_" + Guid.NewGuid().ToString("N"));
        private readonly LookupTableImportExportService mService = new LookupTableImportExportService(new FileService(null));

        public StudioDebuggingTests() => Directory.CreateDirectory(mFolder);

        public void Dispose() => Directory.Delete(mFolder, true);

        private static LookupTable MakeTable(string secondColumn)
        {
            var table = new LookupTable();
            var id = new LookupField();
            table.Fields.Add(id);
            id.FieldName = "Id";
            id.Type = typeof(int).FullName;
            var name = new LookupField();
            table.Fields.Add(name);
            name.FieldName = secondColumn;
            return table;
        }

        [Fact]
        public void ALookupTableExportedToXmlImportsBackIntoATableOfTheSameColumns()
        {
            LookupTable source = MakeTable("Name");
            source.GetTable().Rows.Add(1, "Alpha");
            source.GetTable().Rows.Add(2, "Beta");
            string file = Path.Combine(mFolder, "table.xml");

            Assert.True(mService.TryExport(source, file, out string exportError), exportError);
            LookupTable target = MakeTable("Name");
            Assert.True(mService.TryImport(target, file, out string importError), importError);

            DataTable data = target.GetTable();
            Assert.Equal(2, data.Rows.Count);
            Assert.Equal("Beta", data.Rows.Find(2)["Name"]);
        }

        [Fact]
        public void AnImportIsRefusedForAnotherSchemaOrAnUnknownExtension()
        {
            LookupTable source = MakeTable("Name");
            source.GetTable().Rows.Add(1, "Alpha");
            string file = Path.Combine(mFolder, "table.xml");
            Assert.True(mService.TryExport(source, file, out _));

            LookupTable other = MakeTable("Title");
            Assert.False(mService.TryImport(other, file, out string schemaError));
            Assert.StartsWith("Invalid xml schema", schemaError);
            Assert.Equal(0, other.GetTable().Rows.Count);

            Assert.False(mService.TryImport(other, Path.Combine(mFolder, "table.txt"), out string extensionError));
            Assert.Equal("Invalid file extension: .txt", extensionError);
        }
        [Fact]
        public void AQuotedTextAndAnEmptyNumberCellExportAndImportBack()
        {
            LookupTable source = MakeTable("Name");
            var count = new LookupField();
            source.Fields.Add(count);
            count.FieldName = "Count";
            count.Type = typeof(int).FullName;
            source.GetTable().Rows.Add(1, "say \"hi\", bye", null);

            foreach (string file in new[] { Path.Combine(mFolder, "table.xml"), Path.Combine(mFolder, "table.csv") })
            {
                Assert.True(mService.TryExport(source, file, out string exportError), exportError);
                Assert.True(mService.TryImport(source, file, out string importError), importError);
                Assert.Equal("say \"hi\", bye", source.GetTable().Rows.Find(1)["Name"]);
            }
        }

        [Fact]
        public void APlaybackLogReadsBackIntoSessionsThatCountEventAndPropertyLinksEvenWithoutTheirStart()
        {
            var lines = new List<LogLineModel>();
            var logger = new Mock<ILogger>();
            logger.Setup(l => l.LogInformation<PlaybackLogger>(It.IsAny<string>(), It.IsAny<string>()))
                .Callback<string, string>((category, message) => lines.Add(new LogLineModel { Category = category, Message = message, LineNumber = lines.Count + 1 }));
            var playback = new PlaybackLogger(logger.Object, new SerializerService(), new Mock<IDIProvider>().Object);
            var main = new ComponentIdentity("main");
            PlaybackStepInfo Step(string session, int part, string description) => new PlaybackStepInfo { AutomationId = main, SessionId = session, PartId = part, Description = description };

            playback.StartSession(main, "s1");
            playback.AddExecutionStep(Step("s1", 1, "Click"));
            playback.AddDataStep(Step("s1", 2, "Text"), "Orders", false);
            playback.AddDataStep(Step("s1", 2, "Text"), "Invoices", false);
            playback.StopSession(main, "s1");
            playback.AddExecutionStep(Step("s2", 3, "Closed")); // its session start is not in the log

            string header = "header";
            var logParser = new Mock<ILogParser>();
            logParser.Setup(p => p.ParseLog("playback.log", TraceLevel.Info, out header)).Returns(lines);
            var names = new Mock<IComponentInfoService>();
            names.Setup(n => n.GetName(main)).Returns("Main");
            var log = new PlaybackLogParser(new SerializerService(), names.Object, logParser.Object, new Mock<ILogger>().Object).Parse("playback.log", out _, out _);

            Assert.Equal(new[] { "s1", "s2" }, log.Sessions.Select(s => s.SessionId));
            var first = log.Sessions[0];
            Assert.True(first.Completed);
            Assert.Equal("Main.Click", first.Title);
            Assert.Equal(new[] { 2, 1, 2 }, new[] { first.DataLinkCount, first.EventLinkCount, first.LongestLoop });
            Assert.Equal(new[] { null, "Orders", "Invoices" }, first.Steps.Select(s => s.Data));
            Assert.Single(log.Sessions[1].Steps);
            Assert.False(log.Sessions[1].Completed);
            Assert.Equal(new[] { 0, 1 }, new[] { log.Sessions[1].DataLinkCount, log.Sessions[1].EventLinkCount });
        }

        [Fact]
        public void ABreakpointSetOnALinkOfAnOpenAutomationIsSavedAndPausesTheRunThereButNotOnAClosedOne()
        {
            var main = new ComponentIdentity("main");
            var host = new Mock<ConnectableProperties> { CallBase = true };
            host.Setup(h => h.InstanceType).Returns(typeof(object)); // the designer's type resolution is not here
            var block = Mock.Of<IConnectionBlock>(b => b.ConnectableHost == host.Object && b.ConnectableUniqueId == new ComponentIdentity("block"));
            var link = Mock.Of<IAutomationLink>(l => l.FromBlock == block && l.ToBlock == block && l.IsExecutionLink);
            var designer = Mock.Of<IAutomationDesigner>(d => d.GetLink(3) == link);
            IComponent automation = Mock.Of<IComponent>(c => c.Site == Mock.Of<ISite>(s => s.GetService(typeof(IAutomationDesigner)) == designer));
            var components = new Mock<IComponentDictionaryService>();
            components.Setup(c => c.TryGet(main, out automation)).Returns(true);
            var persistence = new Mock<IPersistenceService>();
            var project = Mock.Of<IProjectInformationService>(p => p.ProjectPath == Path.Combine(mFolder, "project.rpaproj"));
            var loader = new BreakpointLoader(persistence.Object, new SerializerService(), project, new FileService(null), new Mock<ILogger>().Object);
            var breakpoints = new BreakpointService(loader, components.Object, new Mock<IComponentInfoService>().Object, new Mock<IWorkspaceIndexService>().Object);

            breakpoints.ToggleBreakpoint(main, 3);
            persistence.Verify(p => p.Save(Path.Combine(mFolder, "project.pBreakpoints"), It.Is<object>(o => ((IEnumerable<BreakpointInfo>)o).Single().LinkPartId == 3)));
            var closed = Assert.Throws<ApplicationException>(() => breakpoints.AddBreakpoint(new ComponentIdentity("closed"), 1, true));
            Assert.Equal("Automation with id: closed does not exist", closed.Message);

            var debugger = new PlaybackDebugger(new Mock<IAutomationDebuggerMux>().Object, breakpoints, new Mock<IEvaluationService>().Object,
                new Mock<IAutomationDesignerResolver>().Object, new Mock<IComponentIndexService>().Object, new Mock<IPlaybackMatchingService>().Object, new Mock<ILogger>().Object);
            var session = new ExecutionSessionModel { SessionId = "s1" };
            session.Steps.AddRange(new[] { 1, 2, 3, 4 }.Select(part => new PlaybackStepModel { AutomationId = main, PartId = part }));
            var stops = new List<DebugLinkEventArgs>();
            debugger.LinkStopped += (sender, e) => stops.Add(e);
            debugger.SetSession(session);

            debugger.Start(true);
            debugger.Resume();
            Assert.Equal(new[] { 1, 3 }, stops.Select(e => e.LinkPartId));
            Assert.Null(stops[0].Breakpoint);
            Assert.Equal(3, stops[1].Breakpoint.LinkPartId);
            debugger.Resume();
            Assert.False(debugger.IsAttached);
        }

        [Fact]
        public void APlaybackLogCutShortAfterAnExceptionLineStillReadsBack()
        {
            var lines = new List<LogLineModel>();
            var logger = new Mock<ILogger>();
            logger.Setup(l => l.LogInformation<PlaybackLogger>(It.IsAny<string>(), It.IsAny<string>()))
                .Callback<string, string>((category, message) => lines.Add(new LogLineModel { Category = category, Message = message, LineNumber = lines.Count + 1 }));
            var playback = new PlaybackLogger(logger.Object, new SerializerService(), new Mock<IDIProvider>().Object);
            var main = new ComponentIdentity("main");
            playback.StartSession(main, "s1");
            playback.AddExecutionStep(new PlaybackStepInfo { AutomationId = main, SessionId = "s1", PartId = 1, Description = "Click" });
            lines.Add(new LogLineModel { Category = RuntimeLoggerConsts.EXCEPTION, Message = "Click failed", LineNumber = lines.Count + 1 });

            string header = "header";
            var logParser = new Mock<ILogParser>();
            logParser.Setup(p => p.ParseLog("playback.log", TraceLevel.Info, out header)).Returns(lines);
            var log = new PlaybackLogParser(new SerializerService(), new Mock<IComponentInfoService>().Object, logParser.Object, new Mock<ILogger>().Object).Parse("playback.log", out _, out _);

            Assert.Equal(2, log.Sessions.Single().Steps.Count);
            Assert.Equal("Click failed", log.Sessions.Single().Steps[1].Data);
        }

        [Fact]
        public void AnEvaluationCancelledAndStartedAgainStaysActiveWhenTheOldOneEnds()
        {
            var continuations = new List<Action<Task>>();
            var task = new Mock<ITask>();
            task.Setup(t => t.ContinueWith(It.IsAny<Action<Task>>())).Callback<Action<Task>>(continuations.Add).Returns(Task.CompletedTask);
            var runner = new Mock<ITaskRunner>();
            runner.Setup(r => r.Run(It.IsAny<Action>())).Returns(task.Object);
            var evaluator = new AutomationEvaluator(new Mock<IAutomationDebuggerService>().Object, runner.Object, new Mock<ILogger>().Object);
            var main = new ComponentIdentity("main");

            evaluator.StartEvaluation(main, new List<IEvaluationFitting>());
            evaluator.CancelAllEvaluations();
            evaluator.StartEvaluation(main, new List<IEvaluationFitting>());
            continuations[0](null);

            Assert.Equal(1, evaluator.ActiveEvaluationCount);
            evaluator.StartEvaluation(main, new List<IEvaluationFitting>());
            Assert.Equal(2, continuations.Count);
        }

        [Fact]
        public void RunToALinkThatRanTwiceInTheSessionPausesOnIt()
        {
            var main = new ComponentIdentity("main");
            var debugger = new PlaybackDebugger(new Mock<IAutomationDebuggerMux>().Object, new Mock<IBreakpointService>().Object, new Mock<IEvaluationService>().Object,
                new Mock<IAutomationDesignerResolver>().Object, new Mock<IComponentIndexService>().Object, new Mock<IPlaybackMatchingService>().Object, new Mock<ILogger>().Object);
            var session = new ExecutionSessionModel { SessionId = "s1" };
            session.Steps.AddRange(new[] { 1, 2, 3, 2 }.Select(part => new PlaybackStepModel { AutomationId = main, PartId = part }));
            var stops = new List<int>();
            debugger.LinkStopped += (sender, e) => stops.Add(e.LinkPartId);
            debugger.SetSession(session);

            debugger.Start(true);
            debugger.RunToLink("main", 2);
            Assert.Equal(new[] { 1, 2 }, stops);
        }

        [Fact]
        public void ATestThatStartsTheRuntimeAsksForItToBeStoppedAfterwards()
        {
            bool running = false;
            var runtime = new Mock<Torrovio.Design.Services.IRuntimeService>();
            runtime.Setup(r => r.IsRunning).Returns(() => running);
            runtime.Setup(r => r.Start(It.IsAny<IEnumerable<ComponentIdentity>>(), It.IsAny<ComponentIdentity>(), false, true, false)).Callback(() => running = true);
            bool hasEntryPoint = true;
            string error = null;
            var helper = new Mock<Torrovio.Design.Services.IAutomationTestHelper>();
            helper.Setup(h => h.CanTest(It.IsAny<IAutomator>(), out hasEntryPoint, out error)).Returns(true);
            var debugger = new StandardAutomationDebugger(runtime.Object, null, null, null, null, new Mock<IMessageService>().Object, new Mock<IComponentDictionaryService>().Object,
                new Mock<IAutomationDebugger>().Object, helper.Object, new Mock<ILogger>().Object, null, null, null, new Mock<Torrovio.RaltaRix.Services.IRuntimeStatusService>().Object);

            debugger.TestAutomation("main", false, new object[0], false);

            runtime.Verify(r => r.RunTest(It.IsAny<ComponentIdentity>(), It.Is<Torrovio.Runtime.Core.TestRunConfig>(c => c.StopAfterExecute), It.IsAny<object[]>(), false));
        }
    }
}
