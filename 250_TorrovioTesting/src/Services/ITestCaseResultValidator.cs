using Torrovio.RaltaRix.Models;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Decides whether an automation's result meets a test case's outcome conditions.
    /// </summary>
    public interface ITestCaseResultValidator
    {
        TestCaseRunResult Validate(TestCase testCase, AutomationResult automationResult);
    }
}
