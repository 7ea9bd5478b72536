/*
 * Runs a package's tests from a console and prints progress and a summary. RunTests loads the
 * package, builds a runtime container with the product search path service added, starts the
 * runtime, and hands off to InternalRunTests. It stops the runtime afterwards whether or not the
 * tests succeed. InternalRunTests gathers the package's tests and can narrow them to one
 * automation or one test case. It then chooses the environment, runs an optional startup
 * automation, calls the shared test runner, and prints totals. Initialize must run before a test
 * run so the runner's events reach the handlers that print per-automation and per-test-case lines,
 * and Dispose detaches them.
 */
namespace Torrovio.Testing.Services
{
    using global::RaltaRix;
    using global::RaltaRix.Automation;
    using global::RaltaRix.Design;
    using global::RaltaRix.Utils.Extensions;
    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.Environments;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Deployment.Services;
    using Torrovio.RaltaRix;
    using Torrovio.Runtime.Core;
    using Torrovio.Runtime.Core.Services;
    using Torrovio.Shared;
    using System;
    using System.ComponentModel.Design;
    using System.Linq;

    /// <summary>
    /// Perform Testing with nothing but a NET Console.
    /// </summary>
    [Service(typeof(IConsoleTestRunner), ServiceType.Singleton, SupportedContainers.All)]
    public class ConsoleTestRunner : IConsoleTestRunner, IStartupInitialization, IDisposable
    {
        private readonly IDIProvider mDiProvider;
        private readonly IPackageLoader mPackageLoader;
        private readonly IRuntimeContainerFactory mContainerFactory;
        private readonly IPackageTestInformationService mPackageTestInformationService;
        private readonly IConsoleTesterMessageService mMessageService;
        /// <summary>
        /// Shared test runner whose events drive the per-automation and per-test-case console
        /// output through the handlers attached in Initialize.
        /// </summary>
        private readonly ITestRunner mTestRunner;
        private readonly ILegacyTestResolver mLegacyTestResolver;
        private readonly IPackageTestCaseLoader mPackageTestCaseLoader;
        /// <summary>
        /// Replaced on every RunTests call with the service from that run's runtime container. The
        /// automation event handlers read it to turn ids into names, so they depend on a run having
        /// set it first.
        /// </summary>
        private IComponentInfoService mComponentInfoService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleTestRunner"/> class.
        /// </summary>
        /// <param name="diProvider">DI Provider for creating services.</param>
        /// <param name="packageLoader">Loader for packages (.pRaltaRix files).</param>
        /// <param name="containerFactory">Container Factory for creating and configuring containers.</param>
        /// <param name="packageTestInformationService">Use to retrieve information on tests in a package.</param>
        /// <param name="messageService">Used to display console messages to the console.</param>
        /// <param name="testRunner">Test Runner for running tests.</param>
        /// <param name="legacyTestResolver">Test Resolver for Legacy tests.</param>
        /// <param name="packageTestCaseLoader">Loader for test cases associated with a package.</param>
        public ConsoleTestRunner(
            IDIProvider diProvider,
            IPackageLoader packageLoader,
            IRuntimeContainerFactory containerFactory,
            IPackageTestInformationService packageTestInformationService,
            IConsoleTesterMessageService messageService,
            ITestRunner testRunner,
            ILegacyTestResolver legacyTestResolver,
            IPackageTestCaseLoader packageTestCaseLoader)
        {
            // Dependencies are stored as given, with no null checks. Nothing is resolved or
            // subscribed until Initialize or RunTests is called.
            this.mDiProvider = diProvider;
            this.mPackageLoader = packageLoader;
            this.mContainerFactory = containerFactory;
            this.mPackageTestInformationService = packageTestInformationService;
            this.mMessageService = messageService;
            this.mTestRunner = testRunner;
            this.mLegacyTestResolver = legacyTestResolver;
            this.mPackageTestCaseLoader = packageTestCaseLoader;
        }

        /// <inheritdoc/>
        public void Initialize()
        {
            // Subscribes the console handlers to the runner's events. The class is registered as a
            // singleton, so calling Initialize a second time would attach each handler again and
            // every line would print twice.
            this.mTestRunner.ProjectTestRunStarted += this.TestRunner_ProjectTestRunStarted;
            this.mTestRunner.AutomationTestRunStarted += this.TestRunner_AutomationTestRunStarted;
            this.mTestRunner.AutomationTestRunCompleted += this.TestRunner_AutomationTestRunCompleted;
            this.mTestRunner.TestCaseRunStarted += this.TestRunner_TestCaseRunStarted;
            this.mTestRunner.TestCaseRunCompleted += this.TestRunner_TestCaseRunCompleted;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Detaches the same method groups attached in Initialize, so the removed delegates
            // match the added ones.
            this.mTestRunner.ProjectTestRunStarted -= this.TestRunner_ProjectTestRunStarted;
            this.mTestRunner.AutomationTestRunStarted -= this.TestRunner_AutomationTestRunStarted;
            this.mTestRunner.AutomationTestRunCompleted -= this.TestRunner_AutomationTestRunCompleted;
            this.mTestRunner.TestCaseRunStarted -= this.TestRunner_TestCaseRunStarted;
            this.mTestRunner.TestCaseRunCompleted -= this.TestRunner_TestCaseRunCompleted;
        }

        /// <inheritdoc/>
        public Models.ProjectTestRun RunTests(string packageFile, string startupAutomationName, string individualTestName, string environment)
        {
            // Only the package path is validated. The other arguments may be null or empty,
            // meaning no startup automation, all tests, and the default environment.
            if (string.IsNullOrWhiteSpace(packageFile))
            {
                throw new ArgumentNullException(nameof(packageFile));
            }

            // A package that fails to load ends the call before any container or runtime is
            // created.
            if (!this.mPackageLoader.TryLoadPackage(packageFile, out var runtimePackage))
            {
                throw new ApplicationException($"Error loading package: '{packageFile}'");
            }

            // Local service container given to the runtime container factory as an extra source of
            // services for the new runtime container.
            ServiceContainer serviceContainer = new ServiceContainer();

            // Product Search Path Service is not provided to the container currently due to the file not being
            // wrapped in a delivered package. So, adding it here.
            serviceContainer.AddService<IProductSearchPathService>(this.mDiProvider.GetInstance<IProductSearchPathService>(), false);

            var runtimeContainer = this.mContainerFactory.CreateContainer(runtimePackage, serviceContainer, null);

            // Captured from the new container so the event handlers can later resolve automation
            // names for this run.
            this.mComponentInfoService = runtimeContainer.GetInstance<IComponentInfoService>();
            bool suppressProjectStarted = false;
            // The package may have no test-case data, in which case tests is null and
            // project-started suppression stays false.
            var tests = this.mPackageTestCaseLoader.LoadTestCasesForPackage(runtimePackage.Uri);
            if (tests != null)
            {
                suppressProjectStarted = tests.SuppressProjectStarted;
            }

            // Dependencies are resolved before the runtime instance is fetched from the container.
            runtimeContainer.ResolveDependencies();
            var runtime = runtimeContainer.GetInstance<IRuntime>();

            // The environment is set here before Start. InternalRunTests sets it again and reports
            // whether it was found.
            if (!string.IsNullOrEmpty(environment))
            {
                var activeEnvironmentService = runtime.GetInstance<IActiveEnvironmentService>();
                activeEnvironmentService.SetActiveEnvironment(environment);
            }

            var startArgs = new RuntimeStartArguments
            {
                SuppressProjectStarted = suppressProjectStarted,
                RuntimeInfo = new RuntimeInfo
                {
                    ProjectPath = packageFile,
                },
            };

            // Start comes before the try block, so the finally that stops the runtime only covers
            // the test phase.
            runtime.Start(startArgs);

            Models.ProjectTestRun testRuns;
            try
            {
                testRuns = this.InternalRunTests(runtime, runtimePackage, startupAutomationName, individualTestName, environment);
            }
            finally
            {
                // Runs even when InternalRunTests throws, for example for a test name that is not
                // found, so the runtime is never left running after a failed lookup.
                runtime.Stop(true);
            }

            return testRuns;
        }

        private Models.ProjectTestRun InternalRunTests(IRuntime runtime, IRuntimePackage runtimePackage, string startupAutomationName, string individualTestName, string environment)
        {
            // Collects the modern automation test-case sets and the legacy test ids that the
            // runtime exposes for this package.
            var testInformation = this.mPackageTestInformationService.GetTestInformation(runtime, runtimePackage, true);

            // With no tests, nothing is printed and null is returned. The runtime has still been
            // started and will still be stopped, and callers of RunTests must handle a null
            // result.
            if (!testInformation.HasTests)
            {
                return null;
            }

            this.mMessageService.DisplayMessage($"Running Tests for Project: '{runtimePackage.Uri}'...");
            this.mMessageService.DisplayDivider();

            if (!string.IsNullOrEmpty(individualTestName))
            {
                ComponentIdentity automationId = null;
                // The name is split on dots. 'Login' selects a whole automation, 'Login.ValidUser'
                // selects one test case of a modern automation, and a name with more parts such as
                // 'A.B.C' is rejected.
                var testInfo = individualTestName.Split('.');

                if (testInfo.Length == 1)
                {
                    // Determine if this is a legacy automation.
                    automationId = this.mLegacyTestResolver.GetStartupId(runtime, runtimePackage, individualTestName, true);

                    if (automationId == null)
                    {
                        // Check to see if this is a modern test
                        automationId = this.mLegacyTestResolver.GetStartupId(runtime, runtimePackage, individualTestName, false);
                    }

                    // Covers both the null returned when no file matches and an empty identity.
                    if (ComponentIdentity.IsNullOrEmpty(automationId))
                    {
                        throw new ApplicationException($"Test named: '{individualTestName}' is not found.");
                    }
                }
                else if (testInfo.Length == 2)
                {
                    // Individual Tests can only be modern...
                    automationId = this.mLegacyTestResolver.GetStartupId(runtime, runtimePackage, testInfo[0], false);

                    if (ComponentIdentity.IsNullOrEmpty(automationId))
                    {
                        throw new ApplicationException($"Test named: '{testInfo[0]}' is not found.");
                    }

                    // Finds the automation's set by id, then the test case by exact,
                    // case-sensitive name. A missing set leaves individualTestCase null, which is
                    // reported as not found.
                    var automationTestCase = testInformation.AutomationTestCaseSets.FirstOrDefault(s => s.AutomationId == automationId);
                    var individualTestCase = automationTestCase?.TestCases.FirstOrDefault(t => t.TestCaseName == testInfo[1]);

                    if (individualTestCase == null)
                    {
                        throw new ApplicationException($"Test named: '{individualTestName}' is not found.");
                    }

                    // Trims the matched set's case list in place to the single requested case, so
                    // the runner executes only that case.
                    automationTestCase.TestCases.Clear();
                    automationTestCase.TestCases.Add(individualTestCase);
                }
                else
                {
                    throw new ApplicationException($"Test name: '{individualTestName}' is not formed correctly. Expected format: 'AutomationName.TestCaseName'");
                }

                // Removes every other automation from both the modern sets and the legacy ids, so
                // the run is limited to the chosen automation.
                testInformation.AutomationTestCaseSets.RemoveAll(i => i.AutomationId != automationId);
                testInformation.LegacyTestAutomationIds.RemoveAll(id => id != automationId);
            }

            var environmentService = runtime.GetInstance<IActiveEnvironmentService>();

            // A whitespace-only environment name counts as none here and the default is reported.
            if (string.IsNullOrWhiteSpace(environment))
            {
                this.mMessageService.DisplayMessage("No environment provided, using default environment to run tests.");
            }
            else
            {
                environmentService.SetActiveEnvironment(environment);

                // An unknown environment does not fail the run. If the active environment is still
                // null or empty after setting it, the default is used and a message says so.
                if (ComponentIdentity.IsNullOrEmpty(environmentService.GetActiveEnvironment()))
                {
                    this.mMessageService.DisplayMessage($"Environment '{environment}' not found, using default environment to run tests.");
                }
                else
                {
                    this.mMessageService.DisplayMessage($"Tests running under environment: '{environment}'");
                }
            }

            // Execute startup automation if specified.
            if (!string.IsNullOrEmpty(startupAutomationName))
            {
                // A startup automation is resolved only with the legacy rule, so it must have a
                // parameterless entry point.
                var automationId = this.mLegacyTestResolver.GetStartupId(runtime, runtimePackage, startupAutomationName, true);

                if (ComponentIdentity.IsNullOrEmpty(automationId))
                {
                    throw new ApplicationException($"Startup automation named: '{startupAutomationName}' not found.");
                }

                this.mMessageService.DisplayMessage($"Running startup automation: '{startupAutomationName}'...");

                // Runs with an empty argument list, matching that rule. Its result is ignored, and
                // any exception propagates to RunTests, which still stops the runtime.
                runtime.ExecuteAutomation(automationId, new object[0]);

                this.mMessageService.DisplayMessage($"Startup automation: '{startupAutomationName}' completed.");
            }

            // Build test config
            var runConfig = new Models.TestRunConfig(runtime)
            {
                BatchRun = true,
                ActiveEnvironment = environmentService.GetActiveEnvironment(),
            };

            // Run tests
            var testRun = this.mTestRunner.RunTests(runConfig, testInformation);

            this.mMessageService.DisplayEmptyLine();
            this.mMessageService.DisplayDivider();

            // On failure the banner is followed by all four counts. On success only the banner is
            // printed.
            if (!testRun.Success)
            {
                this.mMessageService.DisplayMessage("TEST RUN FAILED");
                this.mMessageService.DisplayDivider();
                // Pluralises by count: exactly 1 prints '1 test passed', while any other count,
                // including 0, prints 'tests'.
                this.mMessageService.DisplayMessage($"{testRun.SuccessCount} test{(testRun.SuccessCount == 1 ? string.Empty : "s")} passed.");
                this.mMessageService.DisplayMessage($"{testRun.FailureCount} test{(testRun.FailureCount == 1 ? string.Empty : "s")} failed.");
                this.mMessageService.DisplayMessage($"{testRun.DidNotFinishCount} test{(testRun.DidNotFinishCount == 1 ? string.Empty : "s")} did not finish.");
                this.mMessageService.DisplayMessage($"{testRun.ExceptionCount} test{(testRun.ExceptionCount == 1 ? string.Empty : "s")} threw exceptions.");
            }
            else
            {
                this.mMessageService.DisplayMessage("TEST RUN PASSED");
                this.mMessageService.DisplayDivider();
            }

            // Known issues are reported for both passed and failed runs.
            this.mMessageService.DisplayMessage($"{testRun.KnownIssueCount} ran with known issues.");
            this.mMessageService.DisplayDivider();
            // Prints whole seconds, truncated by the int cast, followed by three-digit
            // milliseconds. For example, a 2.05-second run shows '2.050 seconds'.
            this.mMessageService.DisplayMessage($"Test run completed in {(int)testRun.ExecutionTime.TotalSeconds}.{testRun.ExecutionTime.Milliseconds:D3} seconds.");
            return testRun;
        }

        private void TestRunner_ProjectTestRunStarted(object sender, ProjectTestRunStartedEventArgs e)
        {
            // Prints the host details carried by the event: OS version with bitness, then the Java
            // and browser versions.
            this.mMessageService.DisplayMessage($"OS: {e.TestEnvironment.WindowsVersion} ({(e.TestEnvironment.Is64Bit ? "x64" : "x86")})");
            this.mMessageService.DisplayMessage($"Java: {e.TestEnvironment.JavaVersion}");
            this.mMessageService.DisplayMessage($"IE: {e.TestEnvironment.IEVersion}");
            this.mMessageService.DisplayMessage($"Edge: {e.TestEnvironment.EdgeVersion}");
            this.mMessageService.DisplayMessage($"Chrome: {e.TestEnvironment.ChromeVersion}");
        }

        private void TestRunner_TestCaseRunStarted(object sender, TestCaseEventArgs e)
        {
            var legacy = string.Empty;
            var data = string.Empty;
            // A legacy test has no test case, so its inputs print as None. Otherwise the input
            // parameters are listed in position order.
            if (e.LegacyTest)
            {
                legacy = " legacy";
                data = "None";
            }
            else
            {
                legacy = string.Empty;

                // Only input entries are listed, ordered by Position, and empty values print as ''
                // so they stay visible. For example, inputs 'a', empty and 'c' print as a, '', c.
                var inputs = e.TestCase.ParamTestDataEntries
                         .Where(p => p.IsIn)
                         .OrderBy(p => p.Position)
                         .Select(p => string.IsNullOrEmpty(p.ValueText) ? "''" : p.ValueText);

                data = string.Join(", ", inputs);
            }

            this.mMessageService.DisplayMessage($"  Running{legacy} test. Inputs: {data}");
        }

        private void TestRunner_TestCaseRunCompleted(object sender, TestCaseRunEventArgs e)
        {
            // Prints the case's result and message, indented under the automation line printed
            // when that automation's run started.
            this.mMessageService.DisplayMessage($"  Test {e.TestCaseRun.TestResult}. {e.TestCaseRun.Message}");
        }

        private void TestRunner_AutomationTestRunStarted(object sender, AutomationTestEventArgs e)
        {
            // The automation's full name comes from the component info service captured in
            // RunTests.
            var automationName = this.GetAutomationName(e.AutomationId);
            this.mMessageService.DisplayMessage($"Running Tests for Automation: '{automationName}'...");
        }

        private void TestRunner_AutomationTestRunCompleted(object sender, AutomationTestRunEventArgs e)
        {
            var name = this.GetAutomationName(e.AutomationTestRun.AutomationId);
            var success = e.AutomationTestRun.Success ? "PASSED" : "FAILED";
            // The per-automation summary omits the exception count, which appears only in the
            // overall totals.
            this.mMessageService.DisplayMessage($"Summary for '{name}': Status: {success} Success: {e.AutomationTestRun.SuccessCount} Fail: {e.AutomationTestRun.FailureCount} Did Not Finish: {e.AutomationTestRun.DidNotFinishCount} Known Issue: {e.AutomationTestRun.KnownIssueCount}");
        }

        private string GetAutomationName(ComponentIdentity automationId)
        {
            return this.mComponentInfoService.GetFullName(automationId);
        }
    }
}
