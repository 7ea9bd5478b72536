using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using RuntimeAbortedException = Torrovio.Runtime.Core.RuntimeAbortedException;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Runs the test case sets and the legacy test automations of a project in a started runtime, one automation
    /// after another, and counts their results.
    /// </summary>
    [Service(typeof(ITestRunner), ServiceType.Transient, SupportedContainers.All)]
    public class TestRunner : ITestRunner
    {
        private const string NOT_FOUND = "Not found";

        private readonly ITestCaseRunner mTestCaseRunner;
        private readonly ILegacyTestCaseRunner mLegacyTestCaseRunner;
        private readonly IProductService mProductService;

        public TestRunner(ITestCaseRunner testCaseRunner, ILegacyTestCaseRunner legacyTestCaseRunner, IProductService productService)
        {
            mTestCaseRunner = testCaseRunner;
            mLegacyTestCaseRunner = legacyTestCaseRunner;
            mProductService = productService;
        }

        public event EventHandler<ProjectTestRunStartedEventArgs> ProjectTestRunStarted;
        public event EventHandler<AutomationTestEventArgs> AutomationTestRunStarted;
        public event EventHandler<AutomationTestRunEventArgs> AutomationTestRunCompleted;
        public event EventHandler<TestCaseEventArgs> TestCaseRunStarted;
        public event EventHandler<TestCaseRunEventArgs> TestCaseRunCompleted;
        public event EventHandler<TestCaseRunSkippedEventArgs> TestCaseRunSkipped;
        public event EventHandler<TestStepEventArgs> TestStepRunning;

        /// <inheritdoc/>
        public ProjectTestRun RunTests(TestRunConfig config, ProjectTestInformation testInformation)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            if (testInformation == null)
            {
                throw new ArgumentNullException(nameof(testInformation));
            }

            var stopwatch = Stopwatch.StartNew();
            var projectTestRun = new ProjectTestRun
            {
                ProjectPath = config.Runtime.GetProjectPath(),
                TestEnvironment = GetTestEnvironment(),
                StartTime = DateTime.Now,
            };

            ProjectTestRunStarted?.Invoke(this, new ProjectTestRunStartedEventArgs(projectTestRun.TestEnvironment));

            foreach (var testCaseSet in testInformation.AutomationTestCaseSets)
            {
                if (config.IsRuntimeStopped)
                {
                    break;
                }

                var automationTestRun = StartAutomationTestRun(config, testCaseSet.AutomationId);
                automationTestRun.TestCaseRuns.AddRange(RunTests(config, testCaseSet, testCaseSet.TestCases));

                // The results of test cases marked to ignore their results are reported, not counted.
                var ignored = testCaseSet.TestCases.Where(t => t.IgnoreResults).Select(t => t.TestCaseId).ToList();
                CompleteAutomationTestRun(automationTestRun, automationTestRun.TestCaseRuns.Where(r => !ignored.Contains(r.TestCaseId)));
                projectTestRun.AutomationTestResults.Add(automationTestRun);
            }

            foreach (var automationId in testInformation.LegacyTestAutomationIds)
            {
                if (config.IsRuntimeStopped)
                {
                    break;
                }

                var automationTestRun = StartAutomationTestRun(config, automationId);
                automationTestRun.TestCaseRuns.Add(RunLegacyTest(config, automationId));
                CompleteAutomationTestRun(automationTestRun, automationTestRun.TestCaseRuns);
                projectTestRun.AutomationTestResults.Add(automationTestRun);
            }

            var groups = projectTestRun.AutomationTestResults;
            projectTestRun.SuccessCount = groups.Sum(g => g.SuccessCount);
            projectTestRun.FailureCount = groups.Sum(g => g.FailureCount);
            projectTestRun.DidNotFinishCount = groups.Sum(g => g.DidNotFinishCount);
            projectTestRun.KnownIssueCount = groups.Sum(g => g.KnownIssueCount);
            projectTestRun.ExceptionCount = groups.Sum(g => g.ExceptionCount);
            projectTestRun.TotalTests = groups.Sum(g => g.TotalTests);
            projectTestRun.Success = groups.All(g => g.Success);
            projectTestRun.ExecutionTime = stopwatch.Elapsed;

            return projectTestRun;
        }

        /// <inheritdoc/>
        public List<TestCaseRun> RunTests(TestRunConfig config, AutomationTestCaseSet testCaseSet, IEnumerable<TestCase> testCases)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            if (testCaseSet == null)
            {
                throw new ArgumentNullException(nameof(testCaseSet));
            }

            if (testCases == null)
            {
                throw new ArgumentNullException(nameof(testCases));
            }

            var runs = new List<TestCaseRun>();
            var toRun = new List<TestCase>();
            foreach (var testCase in testCases.OrderBy(t => t.SortOrder))
            {
                var skipReason = GetSkipReason(config, testCase);
                if (skipReason == null)
                {
                    toRun.Add(testCase);
                }
                else
                {
                    TestCaseRunSkipped?.Invoke(this, new TestCaseRunSkippedEventArgs(testCase, skipReason));
                }
            }

            if (!toRun.Any())
            {
                return runs;
            }

            RunStep(config, testCaseSet.SetupAutomationId, "Running setup automation...");

            foreach (var testCase in toRun)
            {
                if (config.IsRuntimeStopped)
                {
                    break;
                }

                RunStep(config, testCaseSet.TestCaseSetupAutomationId, "Running test case setup automation...");
                runs.Add(RunTestCase(config, testCaseSet.AutomationId, testCase));
                RunStep(config, testCaseSet.TestCaseCleanupAutomationId, "Running test case cleanup automation...");
            }

            RunStep(config, testCaseSet.CleanupAutomationId, "Running cleanup automation...");

            return runs;
        }

        private static string GetSkipReason(TestRunConfig config, TestCase testCase)
        {
            if (config.BatchRun && !testCase.IncludeInBatchExecution)
            {
                return "The test case is not included in batch execution.";
            }

            // No environments named: the test case runs in any (the default one included).
            if (testCase.SupportedEnvironments.Any() && !ComponentIdentity.IsNullOrEmpty(config.ActiveEnvironment)
                && !testCase.SupportedEnvironments.Contains(config.ActiveEnvironment))
            {
                return "The test case does not support the active environment.";
            }

            return null;
        }

        private void RunStep(TestRunConfig config, ComponentIdentity automationId, string stepName)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId) || config.IsRuntimeStopped)
            {
                return;
            }

            TestStepRunning?.Invoke(this, new TestStepEventArgs(stepName));

            try
            {
                config.Runtime.ExecuteAutomation(automationId, new object[0]);
            }
            catch (RuntimeAbortedException)
            {
                config.IsRuntimeStopped = true;
            }
        }

        private TestCaseRun RunTestCase(TestRunConfig config, ComponentIdentity automationId, TestCase testCase)
        {
            TestCaseRunStarted?.Invoke(this, new TestCaseEventArgs(automationId, testCase));

            var testCaseRun = new TestCaseRun
            {
                AutomationId = automationId,
                TestCaseId = testCase.TestCaseId,
                DebuggerAttached = config.DebuggerAttached,
                StartTime = DateTime.Now,
            };

            var stopwatch = Stopwatch.StartNew();
            TestCaseRunResult result;
            try
            {
                // A test case that only names an expected return value is checked by it; any other by its outcome conditions.
                var validateResult = testCase.OutcomeConditions.Any() || testCase.ReturnTestData == null;
                result = mTestCaseRunner.Run(automationId, testCase, config.Runtime, validateResult);
                testCaseRun.Executed = true;
            }
            catch (RuntimeAbortedException e)
            {
                config.IsRuntimeStopped = true;
                result = new TestCaseRunResult { TestResult = TestResult.NotCompleted, Message = e.Message };
            }

            return CompleteTestCaseRun(testCaseRun, result, stopwatch);
        }

        private TestCaseRun RunLegacyTest(TestRunConfig config, ComponentIdentity automationId)
        {
            TestCaseRunStarted?.Invoke(this, new TestCaseEventArgs(automationId, null));

            var testCaseRun = new TestCaseRun
            {
                AutomationId = automationId,
                DebuggerAttached = config.DebuggerAttached,
                StartTime = DateTime.Now,
            };

            var stopwatch = Stopwatch.StartNew();
            TestCaseRunResult result;
            try
            {
                result = mLegacyTestCaseRunner.Run(automationId, config.Runtime);
                testCaseRun.Executed = true;
            }
            catch (RuntimeAbortedException e)
            {
                config.IsRuntimeStopped = true;
                result = new TestCaseRunResult { TestResult = TestResult.NotCompleted, Message = e.Message };
            }
            catch (Exception e)
            {
                result = new TestCaseRunResult { TestResult = TestResult.ExceptionThrown, Message = $"Unexpected {e.GetType().Name} thrown. '{e.Message}'" };
            }

            return CompleteTestCaseRun(testCaseRun, result, stopwatch);
        }

        private TestCaseRun CompleteTestCaseRun(TestCaseRun testCaseRun, TestCaseRunResult result, Stopwatch stopwatch)
        {
            testCaseRun.ExecutionTime = stopwatch.Elapsed;
            testCaseRun.TestResult = result.TestResult;
            testCaseRun.Message = result.Message;
            testCaseRun.KnownIssue = result.TestResult == TestResult.KnownIssue;
            testCaseRun.AutomationResult = result.AutomationResult;

            TestCaseRunCompleted?.Invoke(this, new TestCaseRunEventArgs(testCaseRun));

            return testCaseRun;
        }

        private AutomationTestRun StartAutomationTestRun(TestRunConfig config, ComponentIdentity automationId)
        {
            AutomationTestRunStarted?.Invoke(this, new AutomationTestEventArgs(automationId));

            return new AutomationTestRun
            {
                AutomationId = automationId,
                Name = config.Runtime.GetInstance<IComponentInfoService>()?.GetFullName(automationId),
                StartTime = DateTime.Now,
            };
        }

        private void CompleteAutomationTestRun(AutomationTestRun automationTestRun, IEnumerable<TestCaseRun> countedRuns)
        {
            var runs = countedRuns.ToList();
            automationTestRun.SuccessCount = runs.Count(r => r.TestResult == TestResult.Success);
            automationTestRun.FailureCount = runs.Count(r => r.TestResult == TestResult.Failure);
            automationTestRun.DidNotFinishCount = runs.Count(r => r.TestResult == TestResult.NotCompleted);
            automationTestRun.KnownIssueCount = runs.Count(r => r.TestResult == TestResult.KnownIssue);
            automationTestRun.ExceptionCount = runs.Count(r => r.TestResult == TestResult.ExceptionThrown);
            automationTestRun.TotalTests = runs.Count;

            // A known issue does not fail the run.
            automationTestRun.Success = automationTestRun.FailureCount == 0 && automationTestRun.DidNotFinishCount == 0 && automationTestRun.ExceptionCount == 0;
            automationTestRun.ExecutionTime = DateTime.Now - automationTestRun.StartTime;

            AutomationTestRunCompleted?.Invoke(this, new AutomationTestRunEventArgs(automationTestRun));
        }

        private TestEnvironment GetTestEnvironment()
        {
            var browsers = mProductService.GetBrowserVersions();

            return new TestEnvironment
            {
                WindowsVersion = Environment.OSVersion.VersionString,
                Is64Bit = Environment.Is64BitOperatingSystem,
                JavaVersion = ReadLocalMachineValue(@"SOFTWARE\JavaSoft\Java Runtime Environment", "CurrentVersion"),
                IEVersion = ReadLocalMachineValue(@"SOFTWARE\Microsoft\Internet Explorer", "svcVersion"),
                EdgeVersion = browsers.TryGetValue("Edge", out var edge) && edge != null ? edge.ToString() : NOT_FOUND,
                ChromeVersion = browsers.TryGetValue("Chrome", out var chrome) && chrome != null ? chrome.ToString() : NOT_FOUND,
            };
        }

        private static string ReadLocalMachineValue(string keyName, string valueName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(keyName, false))
            {
                return key?.GetValue(valueName) as string ?? NOT_FOUND;
            }
        }
    }
}
