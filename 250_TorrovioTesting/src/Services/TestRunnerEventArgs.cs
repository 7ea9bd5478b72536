/*
 * Defines the event data the test runner raises around automations, test cases and test steps.
 * Start events carry an automation id that must be neither null nor empty, and completion events
 * carry a result object that must not be null. TestCaseEventArgs also tells legacy tests apart: a
 * legacy test is announced with no test case, and handlers check the LegacyTest flag instead of
 * reading TestCase.
 */
using global::RaltaRix.Design;
using System;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Eventarguments for when a test is starting on an Automation.
    /// </summary>
    public class AutomationTestEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationTestEventArgs"/> class.
        /// </summary>
        /// <param name="automationId">Id of the automation being tested.</param>
        public AutomationTestEventArgs(ComponentIdentity automationId)
        {
            // Empty identities are rejected along with null ones, so handlers can always resolve a
            // name from AutomationId.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            this.AutomationId = automationId;
        }

        /// <summary>
        /// Id of the automation being tested.
        /// </summary>
        public ComponentIdentity AutomationId { get; }
    }

    /// <summary>
    /// Eventarguments for when a test has completed on an Automation.
    /// </summary>
    public class AutomationTestRunEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationTestRunEventArgs"/> class.
        /// </summary>
        /// <param name="testRun">Test results of the run.</param>
        public AutomationTestRunEventArgs(Models.AutomationTestRun testRun)
        {
            // Null results are rejected, so completion handlers can read counts and Success
            // without checking.
            this.AutomationTestRun = testRun ?? throw new ArgumentNullException(nameof(testRun));
        }

        /// <summary>
        /// Information on the specific test run.
        /// </summary>
        public Models.AutomationTestRun AutomationTestRun { get; }
    }

    /// <summary>
    /// Eventarguments for when a test case run is starting on an Automation.
    /// </summary>
    public class TestCaseEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestCaseEventArgs"/> class.
        /// </summary>
        /// <param name="automationId">Id of the automation being tested.</param>
        /// <param name="testCase">Information of the specific test case being run.</param>
        public TestCaseEventArgs(ComponentIdentity automationId, Models.TestCase testCase)
        {
            // Only the automation id is validated here, because the test case is allowed to be
            // null.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            this.AutomationId = automationId;
            this.TestCase = testCase;
            // LegacyTest is derived solely from whether testCase is null, so passing null is how a
            // legacy test is signalled. Handlers should check the flag before dereferencing
            // TestCase.
            this.LegacyTest = testCase == null;
        }

        /// <summary>
        /// Id of the automation being tested.
        /// </summary>
        public ComponentIdentity AutomationId { get; }

        /// <summary>
        /// Information of the specific test case being tested.
        /// </summary>
        public Models.TestCase TestCase { get; }

        /// <summary>
        /// True if this is a legacy test.
        /// </summary>
        public bool LegacyTest { get; }
    }

    /// <summary>
    /// Eventarguments for when a test has completed on an test case.
    /// </summary>
    public class TestCaseRunEventArgs : EventArgs
    {
        /// <summary>
        /// Iniitalizes a new instance of the <see cref="TestCaseRunEventArgs"/> class.
        /// </summary>
        /// <param name="testCaseRun">Test results for the test case run.</param>
        public TestCaseRunEventArgs(Models.TestCaseRun testCaseRun)
        {
            // Null is rejected, so handlers can read TestResult and Message directly.
            this.TestCaseRun = testCaseRun ?? throw new ArgumentNullException(nameof(testCaseRun));
        }

        /// <summary>
        /// Information on the specific test run.
        /// </summary>
        public Models.TestCaseRun TestCaseRun { get; }
    }

    /// <summary>
    /// Event arguments for when a Test Step is being started.
    /// </summary>
    public class TestStepEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestStepEventArgs"/> class.
        /// </summary>
        /// <param name="stepName">Name of the test step being executed.</param>
        public TestStepEventArgs(string stepName)
        {
            // Null, empty and whitespace-only names are rejected. The check runs only here, and
            // later assignments through the public setter are not validated.
            if (string.IsNullOrWhiteSpace(stepName))
            {
                throw new ArgumentNullException(nameof(stepName));
            }

            this.StepName = stepName;
        }

        /// <summary>
        /// Name of the test step being executed.
        /// </summary>
        public string StepName { get; set; }
    }
}
