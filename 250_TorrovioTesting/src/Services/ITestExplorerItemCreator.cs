using RaltaRix.Design;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Makes new test explorer items of an automation.
    /// </summary>
    public interface ITestExplorerItemCreator
    {
        /// <summary>True if the automation already has a test case of this name.</summary>
        bool TestCaseExists(ComponentIdentity automationId, string testCaseName);

        /// <summary>Makes a new test case of the automation.</summary>
        TestCase CreateTestCase(ComponentIdentity automationId);
    }
}
