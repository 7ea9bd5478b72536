using System;
using System.Collections.Generic;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Runs test cases and legacy test automations in a started runtime.
    /// </summary>
    public interface ITestRunner
    {
        event EventHandler<ProjectTestRunStartedEventArgs> ProjectTestRunStarted;
        event EventHandler<AutomationTestEventArgs> AutomationTestRunStarted;
        event EventHandler<AutomationTestRunEventArgs> AutomationTestRunCompleted;
        event EventHandler<TestCaseEventArgs> TestCaseRunStarted;
        event EventHandler<TestCaseRunEventArgs> TestCaseRunCompleted;
        event EventHandler<TestCaseRunSkippedEventArgs> TestCaseRunSkipped;
        event EventHandler<TestStepEventArgs> TestStepRunning;

        /// <summary>
        /// Runs every test of the project: the test case sets, then the legacy test automations.
        /// </summary>
        ProjectTestRun RunTests(TestRunConfig config, ProjectTestInformation testInformation);

        /// <summary>
        /// Runs the given test cases of one automation's test case set.
        /// </summary>
        List<TestCaseRun> RunTests(TestRunConfig config, AutomationTestCaseSet testCaseSet, IEnumerable<TestCase> testCases);
    }
}
