/*
 * Runs one legacy test automation on a runtime and converts its unit-test outcome into a
 * TestCaseRunResult. Legacy automations take no arguments, so they are executed with an empty
 * argument list and report through the unit-test result on the execution result.
 */
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Testing.Models;
using System;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// The class that is being used for legacy test case run.
    /// </summary>
    [Service(typeof(ILegacyTestCaseRunner), ServiceType.Transient, SupportedContainers.Runtime | SupportedContainers.Designer | SupportedContainers.Studio)]
    public class LegacyTestCaseRunner : ILegacyTestCaseRunner
    {
        /// <inheritdoc/>
        public TestCaseRunResult Run(global::RaltaRix.Design.ComponentIdentity automationId, IRuntime runtime)
        {
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (runtime == null)
            {
                throw new ArgumentNullException(nameof(runtime));
            }

            // The message is not assigned in the NotCompleted case because there is no unit-test
            // result to read it from.
            var runResult = new TestCaseRunResult();
            var result = runtime.ExecuteAutomation(automationId, new object[0]);
            // The outcome is chosen in a fixed order. No unit-test result gives NotCompleted;
            // otherwise a known issue wins over pass or fail, and only then does Passed decide
            // Success or Failure. For example, a result that is both a known issue and not passed
            // is recorded as KnownIssue with the known-issue message.
            if (result.UnitTestResult == null)
            {
                // Did not complete - no one called Assert
                runResult.TestResult = TestResult.NotCompleted;
            }
            else if (result.UnitTestResult.KnownIssue)
            {
                // Known Issue was thrown
                runResult.TestResult = TestResult.KnownIssue;
                runResult.Message = result.UnitTestResult.KnownIssueMessage;
            }
            else if (result.UnitTestResult.Passed)
            {
                // The test succeeded.
                runResult.TestResult = TestResult.Success;
                runResult.Message = result.UnitTestResult.Message;
            }
            else
            {
                // Assertion failed.
                runResult.TestResult = TestResult.Failure;
                runResult.Message = result.UnitTestResult.Message;
            }

            return runResult;
        }
    }
}
