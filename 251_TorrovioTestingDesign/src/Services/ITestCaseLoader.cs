using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides methods that are used for loading persistent test cases from a file.
    /// </summary>
    public interface ITestCaseLoader
    {
        /// <summary>
        /// Gets the test case set for a given automation.
        /// </summary>
        /// <param name="automationId">The automation ID.</param>
        /// <returns>The test cases associated with an automation.</returns>
        AutomationTestCaseSet GetTestCaseSet(ComponentIdentity automationId);

        /// <summary>
        /// Updates the test case set for a given automation.
        /// </summary>
        /// <param name="automationId">The automation ID.</param>
        /// <param name="testCaseSet">The test case set to store.</param>
        void UpdateTestCaseSet(ComponentIdentity automationId, AutomationTestCaseSet testCaseSet);

        /// <summary>
        /// Deletes the test case set for a given automation.
        /// </summary>
        /// <param name="automationId">The automation ID.</param>
        void DeleteTestCaseSet(ComponentIdentity automationId);
    }
}
