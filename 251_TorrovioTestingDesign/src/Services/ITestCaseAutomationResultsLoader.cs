using RaltaRix.Design;
using Torrovio.RaltaRix.Models;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides methods for loading and clearing test case automation results.
    /// </summary>
    public interface ITestCaseAutomationResultsLoader
    {
        /// <summary>
        /// Loads the specified test case identifier.
        /// </summary>
        /// <param name="testCaseId">The test case identifier.</param>
        /// <param name="automationResult">The automation result.</param>
        void Load(ComponentIdentity testCaseId, AutomationResult automationResult);
        /// <summary>
        /// Clears the specified test case.
        /// </summary>
        /// <param name="testCase">The test case.</param>
        void Clear(TestCase testCase);
    }
}
