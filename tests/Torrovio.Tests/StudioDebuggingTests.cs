using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Controls;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Models;
using Torrovio.Core.Services;
using Torrovio.Runtime.Core.Playback;
using Torrovio.Shared;
using Torrovio.Shared.Persistence;
using Torrovio.Shared.System.Services;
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
    }
}
