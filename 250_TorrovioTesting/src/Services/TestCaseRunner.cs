/*
 * Runs one test case by executing an automation in a given runtime, passing the case's parameter
 * values in order. The outcome becomes a pass, fail or exception result. The three-argument
 * overload only compares the return value with the expected one. The overload with validateResult
 * instead hands the automation result to the result validator, which evaluates the outcome
 * conditions.
 */
using System;
using System.Linq;
using Torrovio.Testing.Models;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;


namespace Torrovio.Testing.Services
{
    /// <summary>
    /// An implementation of <see cref="ITestCaseRunner"/> that is available on both Network and Desktop containers.
    /// </summary>
    [Service(typeof(ITestCaseRunner), ServiceType.Pooled, Containers = SupportedContainers.Desktop | SupportedContainers.Network)]
    public class TestCaseRunner : ITestCaseRunner
    {
        private readonly ITestDataHelper mTestDataHelper;
        private readonly ITestCaseResultValidator mTestCaseResultValidator;

        public TestCaseRunner(ITestDataHelper testDataHelper, ITestCaseResultValidator testCaseResultValidator)
        {
            mTestDataHelper = testDataHelper;
            mTestCaseResultValidator = testCaseResultValidator;
        }

        public TestCaseRunResult Run(ComponentIdentity automationId, TestCase testCase, IRuntime runtime)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException("automationId");

            if (testCase == null)
                throw new ArgumentNullException("testCase");

            if (runtime == null)
                throw new ArgumentNullException("runtime");

            var runResult = new TestCaseRunResult();
            // Values are passed by position in the order of ParamTestDataEntries, so that order
            // must match the automation's parameters. This is built outside the try, so a failure
            // here propagates instead of becoming an ExceptionThrown result.
            var testData = testCase.ParamTestDataEntries.Select(e => e.Value).ToArray();

            try
            {
                var automationResult = runtime.ExecuteAutomation(automationId, testData);

                // Without an expected return value, the run passes as long as the automation did
                // not throw.
                if (testCase.ReturnTestData == null)
                {
                    runResult.Message = "Test case completed with no errors.";
                    runResult.TestResult = TestResult.Success;
                }
                else
                {
                    var valuesMatch = mTestDataHelper.ValuesMatch(testCase.ReturnTestData.Value, automationResult.Result);

                    runResult.TestResult = valuesMatch ? TestResult.Success : TestResult.Failure;

                    if (valuesMatch)
                    {
                        runResult.Message = $"Expected value '{automationResult.Result}' returned.";
                    }
                    else
                    {
                        // Nulls are shown as "<Null>", so an expected null against a returned 0
                        // reads "Expected '<Null>' but returned '0'.".
                        var expected = testCase.ReturnTestData.Value?.ToString() ?? "<Null>";
                        var received = automationResult.Result?.ToString() ?? "<Null>";

                        runResult.Message = $"Expected '{expected}' but returned '{received}'.";
                    }
                }

                return runResult;
            }
            catch (Exception e)
            {
                // Any exception from the automation or the comparison becomes an ExceptionThrown
                // result instead of propagating.
                runResult.Message = $"Unexpected {e.GetType().Name} thrown. '{e.Message}'";
                runResult.TestResult = TestResult.ExceptionThrown;

                return runResult;
            }
        }

        public TestCaseRunResult Run(ComponentIdentity automationId, TestCase testCase, IRuntime runtime, bool validateResult)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException("automationId");

            if (testCase == null)
                throw new ArgumentNullException("testCase");

            if (runtime == null)
                throw new ArgumentNullException("runtime");

            if (validateResult == false)
            {
                // Without validation this is the plain return-value check of the other overload.
                return this.Run(automationId, testCase, runtime);
            }

            var runResult = new TestCaseRunResult();

            try
            {
                var testData = testCase.ParamTestDataEntries.Select(e => e.Value).ToArray();
                var automationResult = runtime.ExecuteAutomation(automationId, testData);

                var runtimeStatusService = runtime.GetInstance<IRuntimeStatusService>();

                // The status is read after the automation returns. A missing status service, or a
                // runtime that is no longer Started, is reported as an abort rather than judged as
                // a result.
                if (runtimeStatusService == null || runtimeStatusService.GetStatus() != global::Torrovio.RaltaRix.Services.RuntimeStatus.Started)
                {
                    // Assume manual shutdown by user.
                    throw new RuntimeAbortedException("Runtime stopped.");
                }

                // The validator builds a new result, replacing the empty one created above.
                runResult = mTestCaseResultValidator.Validate(testCase, automationResult);
                runResult.AutomationResult = automationResult;

                return runResult;
            }
            catch (RuntimeAbortedException)
            {
                // Aborts are rethrown so the caller can stop the run; otherwise the general
                // handler below would turn them into an ExceptionThrown result.
                throw;
            }
            catch (Exception e)
            {
                runResult.Message = $"Unexpected {e.GetType().Name} thrown. '{e.Message}'";
                runResult.TestResult = TestResult.ExceptionThrown;
            }

            return runResult;
        }        
    }
}
