using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Moq;
using Newtonsoft.Json.Linq;
using RaltaRix.Design;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.Services;
using Torrovio.Design.CompareOperators;
using Torrovio.RaltaRix.Query;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Testing;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using Xunit;
using TestResult = Torrovio.Testing.Models.TestResult;

namespace Torrovio.Tests
{
    public class TesterTests
    {
        private static (int ExitCode, string Output) RunTester(string arguments, string workingDirectory)
        {
            return Run("Tester", arguments, workingDirectory);
        }

        /// <summary>
        /// Starts a built program (Tester.exe, Deploy.exe) with the runtime product pointing at its folder, as the
        /// tools' assembly resolver needs, and returns its exit code and output.
        /// </summary>
        private static (int ExitCode, string Output) Run(string program, string arguments, string workingDirectory)
        {
            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string configuration = Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/')));
            string root = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", ".."));
            string testerDir = Path.Combine(root, "programs", program, "bin", configuration, "net48");

            var info = new ProcessStartInfo("mono", Path.Combine(testerDir, program + ".exe") + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workingDirectory
            };
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                if (((string)variable.Key).StartsWith("TORROVIO_", StringComparison.OrdinalIgnoreCase))
                {
                    info.EnvironmentVariables.Remove((string)variable.Key);
                }
            }
            // the product the tester's assembly resolver belongs to is the folder it runs from
            info.EnvironmentVariables["TORROVIO_PRODUCT_Runtime3"] = testerDir;
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        [Fact(Skip = "The tester stops with exit code -1 while its runtime container (COMMON) loads: a startup service (the script "
            + "provider) reaches the content serializer, whose legacy serializer is the studio's and the designer's, and the design side's "
            + "startup services that name no container stand in it too; and the package Deploy makes here holds no automation: the "
            + "designer views that declare the file types (.pAutomation) are WPF classes, which Mono does not load, so the project's index is empty")]
        public void TesterRunsTheTestAutomationsOfADeployedPackageAndReportsTheRun()
        {
            var folder = Path.Combine(Path.GetTempPath(), "TesterTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string project = SampleProject.Create(folder);
                string output = Path.Combine(folder, "out");
                Assert.Equal(0, Run("Deploy", $"-p \"{project}\" -o \"{output}\" -d SampleProject.torrovio", folder).ExitCode);
                string package = Path.Combine(output, "SampleProject.torrovio");

                // MainTest, a unit test, runs; Main, no test, does not
                var (exitCode, console) = RunTester($"-p \"{package}\" -o results.json", folder);
                Assert.InRange(exitCode, 0, 1);
                Assert.Contains($"Test results written to '{Path.Combine(folder, "results.json")}'", console);
                var run = JObject.Parse(File.ReadAllText(Path.Combine(folder, "results.json")));
                Assert.Single(run["AutomationTestResults"]);

                // a test or a package that is not there ends the run with an error
                (exitCode, console) = RunTester($"-p \"{package}\" -t Missing", folder);
                Assert.Equal(255, exitCode);
                Assert.Contains("Error running tests. Message: 'Test named: 'Missing' is not found.'", console);
                (exitCode, console) = RunTester("-p Missing.torrovio", folder);
                Assert.Equal(255, exitCode);
                Assert.Contains("Error loading package", console);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TesterWithoutAPackageExitsWithInvalidArgumentsAndShowsItsOptions()
        {
            var (exitCode, output) = RunTester("--startup Main", Path.GetTempPath());

            // -2, of which a Unix exit status keeps the low 8 bits
            Assert.Equal(254, exitCode);
            Assert.Contains("Required option 'p, package' is missing.", output);
            Assert.Contains("-o, --outputFile", output);
            Assert.Contains("-t, --test", output);
            Assert.Contains("-e, --environment", output);
        }

        [Fact]
        public void ReporterWritesTheRunAsJsonToTheGivenFileElseToTheDefaultFileInTheCurrentFolder()
        {
            var container = new DIContainer();
            container.RegisterCoreServices();
            var reporter = new TestRunReporter(container.GetInstance<IPersistenceService>());
            var run = new ProjectTestRun { ProjectPath = "Sample.pRaltaRix", Success = false, TotalTests = 2, SuccessCount = 1, FailureCount = 1 };
            var automationRun = new AutomationTestRun { AutomationId = new ComponentIdentity("MainTest"), Name = "MainTest" };
            automationRun.TestCaseRuns.Add(new TestCaseRun { TestResult = TestResult.Failure, Message = "expected 5" });
            run.AutomationTestResults.Add(automationRun);
            var folder = Path.Combine(Path.GetTempPath(), "TesterTests-" + Guid.NewGuid().ToString("N"));
            try
            {
                var file = Path.Combine(folder, "results", "run.json");
                Assert.True(reporter.ReportResults(run, file, out string written));
                Assert.Equal(file, written);
                var json = JObject.Parse(File.ReadAllText(file));
                Assert.Equal(2, (int)json["TotalTests"]);
                Assert.Equal("MainTest", (string)json["AutomationTestResults"][0]["Name"]);
                Assert.Equal("expected 5", (string)json["AutomationTestResults"][0]["TestCaseRuns"][0]["Message"]);

                // no output file: TestResults.json where the tester runs
                Assert.True(reporter.ReportResults(run, " ", out written));
                try
                {
                    Assert.Equal(Path.GetFullPath(TestingConsts.DEFAULT_TEST_RESULT_FILE), written);
                    Assert.True(File.Exists(written));
                }
                finally
                {
                    File.Delete(written);
                }
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void CompareOperatorProviderFindsTheOperatorsTheOutcomeConditionsName()
        {
            // the provider the tester registers finds the operators by the services of its assembly that are compare operators
            var container = new DIContainer();
            container.RegisterCoreServices();
            container.AddSingleton<IAssemblyLoaderService>(() => new AssemblyLoaderService(container.GetInstance<ILogger>(), container));
            container.AddSingleton<IServiceDiscovery, ServiceDiscovery>();
            foreach (var type in new AssemblyWrapper(typeof(ICompareOperator).Assembly).GetTypes().Where(t => t.Namespace == typeof(ICompareOperator).Namespace && t.IsInterface && t.Name.EndsWith("CompareOperator") && t != typeof(ICompareOperator)))
            {
                container.AddSingleton(type, typeof(ICompareOperator).Assembly.GetType(typeof(ICompareOperator).Namespace + "." + type.Name.Substring(1)));
            }
            container.AddSingleton<System.ComponentModel.Design.ITypeResolutionService>(() => new Mock<System.ComponentModel.Design.ITypeResolutionService>().Object);
            var provider = new CompareOperatorProvider(container.GetInstance<IServiceDiscovery>());

            var isEqual = provider.GetOperator(CompareOperator.IsEqualTo);
            Assert.True(isEqual.Compare("5", "5"));
            Assert.False(provider.GetOperator(CompareOperator.DoesNotContain).Compare("abc", "b"));
            Assert.True(provider.GetOperator(CompareOperator.LessThan).Compare(2, 3));
            // in the order their relationships give
            var forStrings = provider.GetOperators(typeof(string)).Select(o => o.Id).ToList();
            Assert.True(forStrings.IndexOf(CompareOperator.IsEqualTo) < forStrings.IndexOf(CompareOperator.Contains));
        }
    }
}
