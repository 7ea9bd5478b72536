using RaltaRix.Design;
using Torrovio.Runtime.Core.Services;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Runs one test case: the automation with the test case's inputs.
    /// </summary>
    public interface ITestCaseRunner
    {
        /// <summary>
        /// Runs the test case and compares the result with the test case's expected return value.
        /// </summary>
        TestCaseRunResult Run(ComponentIdentity automationId, TestCase testCase, IRuntime runtime);

        /// <summary>
        /// Runs the test case; with <paramref name="validateResult"/> the outcome conditions decide the result.
        /// </summary>
        TestCaseRunResult Run(ComponentIdentity automationId, TestCase testCase, IRuntime runtime, bool validateResult);
    }
}
