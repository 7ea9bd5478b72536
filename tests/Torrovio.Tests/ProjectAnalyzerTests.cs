using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Moq;
using Newtonsoft.Json;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.ProjectAnalyzer.Models;
using Torrovio.ProjectAnalyzer.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Shared;
using Torrovio.Tools.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The project analyzer (Torrovio.ProjectAnalyzer): the built ProjectAnalyzer.exe started under Mono, and the analysis and
    /// report services its Main runs.
    /// </summary>
    public class ProjectAnalyzerTests : IDisposable
    {
        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "analyzer-" + Guid.NewGuid().ToString("N"));
        private readonly DIContainer mContainer = new DIContainer();
        private readonly Mock<IProjectService> mProjectService = new Mock<IProjectService>();
        private readonly Mock<IProjectAnalysisManager> mAnalysisManager = new Mock<IProjectAnalysisManager>();
        private readonly Mock<IViolationTypeLoaderService> mViolationTypes = new Mock<IViolationTypeLoaderService>();
        private readonly ConsoleWriter mConsole = new ConsoleWriter();
        private readonly ProjectAnalyzerLogger mLogger;

        public ProjectAnalyzerTests()
        {
            Directory.CreateDirectory(mTemp);
            mContainer.RegisterCoreServices();
            mLogger = new ProjectAnalyzerLogger(new ConsoleLogger(mContainer.GetInstance<ILogger>(), mConsole));
        }

        public void Dispose() => Directory.Delete(mTemp, true);

        [Fact]
        public void AnalyzerRunOnTheSampleProjectSavesItsReportToTheFile()
        {
            string project = SampleProject.Create(mTemp);
            string reportFile = Path.Combine(mTemp, "report.json");

            using var analyzer = Start($"-p \"{project}\" -o \"{reportFile}\"", out _);

            // 0 to 3: the highest severity reported (0 writes no report)
            int exitCode = (sbyte)analyzer.ExitCode;
            Assert.InRange(exitCode, 0, 3);
            if (exitCode > 0)
            {
                var report = JsonConvert.DeserializeObject<ProjectAnalyzerReport>(File.ReadAllText(reportFile));
                Assert.Equal(project, report.ProjectPath);
                Assert.Equal(report.Violations.Count, report.TotalCount);
            }
        }

        [Fact]
        public void AnalyzerWithoutAProjectPrintsItsOptionsAndExitsMinus2()
        {
            using var analyzer = Start("-o report.json", out string output);

            Assert.Equal(-2, (int)(sbyte)analyzer.ExitCode);
            Assert.Contains("Required option 'p, project' is missing.", output);
            Assert.Contains("--output-file", output);
        }

        [Fact]
        public void AnalysisCountsAndListsErrorsAlwaysAndWarningsAndInformationUnlessIgnored()
        {
            string project = CreateProjectFile();
            mProjectService.Setup(p => p.Open(project, false)).Returns(true);
            CompleteAnalysisWith(
                new Violation { Name = "E", Severity = ViolationSeverity.Error, File = "Main.pAutomation", LocationText = "entryPoint1" },
                new Violation { Name = "W", Severity = ViolationSeverity.Warning },
                new Violation { Name = "I1", Severity = ViolationSeverity.Information },
                new Violation { Name = "I2", Severity = ViolationSeverity.Information },
                new Violation { Name = "X", Severity = ViolationSeverity.Ignore });
            var service = CreateService();

            Assert.True(service.AnalyzeProject(project, true, true, false, 5000, out var report, out bool notFound, out bool openFailed, out bool timedOut));

            Assert.False(notFound || openFailed || timedOut);
            mViolationTypes.VerifySet(v => v.UseDefaultViolationTypes = true);
            Assert.Equal("sample-id", report.ProjectId);
            Assert.Equal(project, report.ProjectPath);
            Assert.Equal((1, 1, 0, 2), (report.ErrorCount, report.WarningCount, report.InformationCount, report.TotalCount));
            Assert.Equal(new[] { "E", "W" }, report.Violations.Select(v => v.Name));
            var error = report.Violations[0];
            Assert.Equal(("Error", "Main.pAutomation", "entryPoint1"), (error.Severity, error.FileName, error.Location));

            // warnings ignored: only the error is listed
            Assert.True(service.AnalyzeProject(project, false, false, true, 5000, out report, out _, out _, out _));
            Assert.Equal((1, 0, 2, 3), (report.ErrorCount, report.WarningCount, report.InformationCount, report.TotalCount));
        }

        [Fact]
        public void MissingProjectFileIsReportedWithoutOpeningIt()
        {
            var service = CreateService();

            Assert.False(service.AnalyzeProject(Path.Combine(mTemp, "none.torrovioProject"), false, false, false, 5000,
                out var report, out bool notFound, out bool openFailed, out bool timedOut));

            Assert.True(notFound);
            Assert.False(openFailed || timedOut);
            Assert.Null(report);
            mProjectService.Verify(p => p.Open(It.IsAny<string>(), It.IsAny<bool>()), Times.Never);
            Assert.Throws<ArgumentNullException>(() => service.AnalyzeProject(" ", false, false, false, 0, out _, out _, out _, out _));
        }

        [Fact]
        public void ProjectThatDoesNotOpenIsReportedAndNotAnalyzed()
        {
            string project = CreateProjectFile();
            var service = CreateService();

            mProjectService.Setup(p => p.Open(project, false)).Returns(false);
            Assert.False(service.AnalyzeProject(project, false, false, false, 5000, out _, out bool notFound, out bool openFailed, out _));
            Assert.True(openFailed && !notFound);

            // an exception while opening counts the same
            mProjectService.Setup(p => p.Open(project, false)).Throws(new InvalidDataException("broken"));
            Assert.False(service.AnalyzeProject(project, false, false, false, 5000, out _, out _, out openFailed, out _));
            Assert.True(openFailed);
            mAnalysisManager.Verify(m => m.Analyze(), Times.Never);
        }

        [Fact]
        public void AnalysisThatDoesNotCompleteInTimeIsReportedAsTimedOut()
        {
            string project = CreateProjectFile();
            mProjectService.Setup(p => p.Open(project, false)).Returns(true);
            var service = CreateService();

            Assert.False(service.AnalyzeProject(project, false, false, false, 50, out var report, out bool notFound, out bool openFailed, out bool timedOut));

            Assert.True(timedOut && !notFound && !openFailed);
            Assert.Null(report);
        }

        [Fact]
        public void ReportIsSavedToTheOutputFileOrElseWrittenToTheConsoleAsJson()
        {
            var report = new ProjectAnalyzerReport { ProjectId = "sample-id", ErrorCount = 1, TotalCount = 1 };
            report.Violations.Add(new ProjectAnalyzerViolation { Name = "E", Severity = "Error" });
            var reporter = new ProjectAnalyzerReporter(mContainer.GetInstance<IPersistenceService>(), mLogger);
            string lines = "";
            mConsole.LineWritten += (sender, e) => lines += e.Line + "\n";

            string file = Path.Combine(mTemp, "out", "report.json");
            reporter.ReportResults(report, file);
            var saved = JsonConvert.DeserializeObject<ProjectAnalyzerReport>(File.ReadAllText(file));
            Assert.Equal(("sample-id", 1, "E"), (saved.ProjectId, saved.ErrorCount, saved.Violations.Single().Name));
            Assert.Equal("", lines);

            reporter.ReportResults(report, " ");
            var printed = JsonConvert.DeserializeObject<ProjectAnalyzerReport>(lines);
            Assert.Equal(("sample-id", 0, "Error"), (printed.ProjectId, printed.WarningCount, printed.Violations.Single().Severity));
            Assert.Throws<ArgumentNullException>(() => reporter.ReportResults(null, file));
        }

        private ProjectAnalyzerService CreateService()
        {
            var information = new Mock<IProjectInformationService>();
            information.Setup(i => i.ProjectId).Returns("sample-id");
            return new ProjectAnalyzerService(mProjectService.Object, mContainer.GetInstance<IFileService>(), mLogger,
                mAnalysisManager.Object, information.Object, mViolationTypes.Object);
        }

        private void CompleteAnalysisWith(params Violation[] violations)
        {
            mAnalysisManager.Setup(m => m.Analyze()).Callback(() => mAnalysisManager.Raise(m => m.AnalysisCompleted += null,
                mAnalysisManager.Object, new ProjectAnalysisEventArgs(new AnalysisResult { Violations = violations })));
        }

        private string CreateProjectFile()
        {
            string file = Path.Combine(mTemp, "Sample.torrovioProject");
            File.WriteAllText(file, "{}");
            return file;
        }

        private Process Start(string arguments, out string output)
        {
            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string configuration = Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/')));
            string root = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", ".."));
            string analyzerDir = Path.Combine(root, "programs", "ProjectAnalyzer", "bin", configuration, "net48");

            var info = new ProcessStartInfo("mono", Path.Combine(analyzerDir, "ProjectAnalyzer.exe") + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                if (((string)variable.Key).StartsWith("TORROVIO_", StringComparison.OrdinalIgnoreCase))
                {
                    info.EnvironmentVariables.Remove((string)variable.Key);
                }
            }
            // the assembly resolver the Main starts looks for the Runtime3 product: the analyzer's own folder
            info.EnvironmentVariables["TORROVIO_PRODUCT_Runtime3"] = analyzerDir;
            info.EnvironmentVariables["HOME"] = mTemp;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            var process = Process.Start(info);
            output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(300000), "the analyzer did not exit");
            return process;
        }
    }
}
