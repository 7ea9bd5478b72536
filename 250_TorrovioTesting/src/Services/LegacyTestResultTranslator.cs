/*
 * Converts a ProjectTestRun into the LegacyTestSuiteRun shape. Project-level totals, environment
 * and timing are copied over unchanged, and each automation result becomes at most one legacy
 * test-case result, because legacy runs allow only a single test case per automation.
 */
using Torrovio.RaltaRix;
using Torrovio.Testing.Models;
using System;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Translates the ProjectTestRun to a legacy TestRun.
    /// </summary>
    [Service(typeof(ILegacyTestResultTranslator), ServiceType.Transient, SupportedContainers.Runtime)]
    public class LegacyTestResultTranslator : ILegacyTestResultTranslator
    {
        /// <inheritdoc/>
        public LegacyTestSuiteRun Translate(ProjectTestRun projectTestRun)
        {
            if (projectTestRun == null)
            {
                throw new ArgumentNullException(nameof(projectTestRun));
            }

            var ltsr = new LegacyTestSuiteRun
            {
                ProjectPath = projectTestRun.ProjectPath,
                TestEnvironment = projectTestRun.TestEnvironment,
                Success = projectTestRun.Success,
                SuccessCount = projectTestRun.SuccessCount,
                DidNotFinishCount = projectTestRun.DidNotFinishCount,
                FailureCount = projectTestRun.FailureCount,
                KnownIssueCount = projectTestRun.KnownIssueCount,
                ExceptionCount = projectTestRun.ExceptionCount,
                TotalTests = projectTestRun.TotalTests,
                TotalTime = projectTestRun.ExecutionTime,
            };

            foreach (var atr in projectTestRun.AutomationTestResults)
            {
                // Automations with no case runs are skipped. TestCaseResults can therefore be
                // shorter than the automation list, while TotalTests still comes from the project
                // run.
                if (atr.TestCaseRuns.Count == 0)
                {
                    // No tests were defined for this legacy test.
                    continue;
                }
                else if (atr.TestCaseRuns.Count > 1)
                {
                    // Two or more case runs on any automation abort the whole translation, so no
                    // partial result is returned.
                    throw new ApplicationException("More than 1 test per automation not allowed for legacy test runs");
                }

                // Legacy Tests only allow 1 result per test
                var testCaseRun = atr.TestCaseRuns[0];
                // The name comes from the automation result, not the case. Success is derived and
                // is true only for TestResult.Success, so KnownIssue and NotCompleted both map to
                // false.
                var result = new LegacyTestCaseResult
                {
                    AutomationId = testCaseRun.AutomationId,
                    Executed = testCaseRun.Executed,
                    ExecutionTime = testCaseRun.ExecutionTime,
                    KnownIssue = testCaseRun.KnownIssue,
                    Message = testCaseRun.Message,
                    Name = atr.Name,
                    Success = testCaseRun.TestResult == TestResult.Success,
                    TestResult = testCaseRun.TestResult,
                };

                ltsr.TestCaseResults.Add(result);
            }

            return ltsr;
        }
    }
}
