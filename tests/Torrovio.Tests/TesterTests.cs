using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Moq;
using Newtonsoft.Json.Linq;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment;
using Torrovio.Deployment.Design.AssetFinalizers;
using Torrovio.Deployment.Design.Contributors;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.Design.Services;
using Torrovio.Core.Services;
using Torrovio.Design.CompareOperators;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Query;
using Torrovio.RaltaRix.Settings;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.Persistence;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Shared;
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

        /// <summary>
        /// The sample project's package as the deployment designer's deployment creator makes it from the open project, given its automation files
        /// as the Windows run's workspace index collects them (design components by the id their file holds): here the index is
        /// empty, its file types being declared by WPF designer views, which Mono does not load.
        /// </summary>
        private static string DeployPackage(string projectFile, string output)
        {
            var directory = Path.GetDirectoryName(projectFile);
            var files = new[] { SampleProject.MainAutomation, SampleProject.TestAutomation }
                .Select(name => Path.Combine(directory, name + SampleProject.AutomationExtension))
                .Select(path => new FileInformation(path, (string)XDocument.Load(path).Root.Element("Component").Elements().First().Attribute("Id"), DesignerType.DesignComponent))
                .ToArray();
            var container = new DIContainer();
            container.RegisterCoreServices();
            container.AddSingleton(() => Mock.Of<IWorkspaceIndexService>(w => w.GetAllFiles() == files));
            container.AddSingleton(() => Mock.Of<IProjectInformationService>(p => p.ProjectPath == projectFile && p.ProjectId == (string)JObject.Parse(File.ReadAllText(projectFile))["Id"]));
            container.AddSingleton(() => Mock.Of<IProjectSettingsService>(p => p.GetSettingValue<Version>(ProjectSettingsConsts.DEPLOYMENT_VERSION) == new Version(1, 0)));
            container.AddSingleton(() => Mock.Of<IApplicationInformation>(a => a.ProductVersion == new Version(25, 1, 0, 0)));
            container.AddSingleton(() => Mock.Of<IRuntimeProductNameService>(r => r.RuntimeProductName == "Runtime"));
            container.AddSingleton(() => Mock.Of<IWorkspaceFileInformationService>(w => w.GetSettingsContent() == File.ReadAllText(projectFile)));
            foreach (var type in new[] { typeof(IContextHelperService), typeof(IStartupFileAnalyzer), typeof(IPublicAssemblyHelperService), typeof(IAssetManager), typeof(IAssistedSignOnAnalyzer),
                typeof(IFileInformationService), typeof(IComponentInfoService), typeof(IDirectoryFileCollector), typeof(IAssetSettingsService) })
            {
                var mock = (Mock)Activator.CreateInstance(typeof(Mock<>).MakeGenericType(type));
                container.AddSingleton(type, () => mock.Object);
            }
            container.AddSingleton<IAssetFinalizerManager>(() => new AssetFinalizerManager());
            container.AddSingleton<ISerializerService, SerializerService>();
            container.AddSingleton<IStreamProviderFactory, StreamProviderFactory>();
            container.AddTransient<IFileStreamProvider, FileStreamProvider>();
            container.AddSingleton<IFileService, FileService>();
            container.AddSingleton<IDirectoryService, DirectoryService>();
            container.AddTransient<IRuntimePackage, RuntimePackage>();
            container.AddTransient<IRuntimePackageFactory, RuntimePackageFactory>();
            container.AddTransient<IPackageCreator, PackageCreator>();
            container.AddSingleton<IPackageCreatorFactory, PackageCreatorFactory>();
            container.AddSingleton<IDeploymentContributorManager, DeploymentContributorManager>();
            container.AddSingleton<IPackageBuilder, PackageBuilder>();
            container.AddTransient<IDeploymentFileResolver, DeploymentFileResolver>();
            container.AddTransient<IDesignComponentContributor, DesignComponentContributor>();
            container.AddTransient<INonDesignComponentContributor, NonDesignComponentContributor>();
            container.AddTransient<IProjectSettingsContributor, ProjectSettingsContributor>();
            container.AddTransient<IMiscellaneousContributor, MiscellaneousContributor>();
            container.AddTransient<IDeploymentCreator, DeploymentCreator>();
            Assert.True(container.GetInstance<IDeploymentCreator>().Deploy(output, SampleProject.Name + DeploymentConsts.PACKAGE_EXTENSION, out string package, out string error), error);
            return package;
        }

        [Fact(Skip = "The tester's runtime container (COMMON) loads (given the common configuration, /usr/share/Dalrera/CommonConfig.xml, "
            + "which its security initializer reads), but the package's runtime container has no IRuntime: the runtime core's Runtime "
            + "(235_TorrovioRuntimeCore/src/Services/Runtime.cs:34, [Service(typeof(IRuntime))]) implements IRuntimeWindowService, whose "
            + "GetMainWindow (Runtime.cs:1202) returns WPF's Window; Mono cannot load the class (TypeLoadException 'Could not resolve the "
            + "signature of a virtual method'), the container loader leaves it out ('Error loading service class type: "
            + "Torrovio.Runtime.Core.Services.Runtime'), and ConsoleTestRunner.RunTests (ConsoleTestRunner.cs:116) stops with "
            + "'Error running tests. Message: 'No service is registered for 'Torrovio.Runtime.Core.Services.IRuntime'.'' (exit -1)")]
        public void TesterRunsTheTestAutomationsOfADeployedPackageAndReportsTheRun()
        {
            var folder = Path.Combine(Path.GetTempPath(), "TesterTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string package = DeployPackage(SampleProject.Create(folder), Path.Combine(folder, "out"));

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
        public void RunnerFindsNoTestsInAPackageWithoutTestCasesOrUnitTestAutomationsAndStopsItsRuntime()
        {
            // no test run: the tester prints 'No tests found.' and exits 2
            var packageFile = Path.Combine(Path.GetTempPath(), "TesterTests-" + Guid.NewGuid().ToString("N") + DeploymentConsts.PACKAGE_EXTENSION);
            var runtimePackage = Mock.Of<IRuntimePackage>(p => p.Uri == packageFile);
            var packageLoader = new Mock<IPackageLoader>();
            packageLoader.Setup(l => l.TryLoadPackage(packageFile, out runtimePackage)).Returns(true);
            var runtime = new Mock<IRuntime> { DefaultValue = DefaultValue.Mock };
            var container = new Mock<IDIContainer> { DefaultValue = DefaultValue.Mock };
            container.Setup(c => c.GetInstance<IRuntime>()).Returns(runtime.Object);
            var containerFactory = Mock.Of<IRuntimeContainerFactory>(f => f.CreateContainer(runtimePackage, It.IsAny<IServiceProvider>(), null) == container.Object);
            // the package's automations, none of them a unit test (the resolver reads them through the runtime's WPF message loop)
            var resolver = Mock.Of<ILegacyTestResolver>(r => r.GetTestIds(runtime.Object, runtimePackage) == new ComponentIdentity[0]);
            var files = new DIContainer();
            files.RegisterCoreServices();
            var testCaseLoader = new PackageTestCaseLoader(files.GetInstance<IPersistenceService>(), new FileService(Mock.Of<ILogger>()), null);
            var runner = new ConsoleTestRunner(new Mock<IDIProvider> { DefaultValue = DefaultValue.Mock }.Object, packageLoader.Object, containerFactory,
                new PackageTestInformationService(testCaseLoader, resolver), Mock.Of<IConsoleTesterMessageService>(), Mock.Of<ITestRunner>(), resolver, testCaseLoader);

            Assert.Null(runner.RunTests(packageFile, null, null, null));
            runtime.Verify(r => r.Start(It.Is<RuntimeStartArguments>(a => a.RuntimeInfo.ProjectPath == packageFile)), Times.Once);
            runtime.Verify(r => r.Stop(true), Times.Once);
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

        [Fact]
        public void ANumberComparedWithAWordIsUnequalRatherThanAnError()
        {
            Assert.False(new IsEqualCompareOperator().Compare(5, "five"));
            Assert.True(new IsNotEqualCompareOperator().Compare(5, "five"));
        }
    }
}
