/*
 * Declares reading an automation's test cases as a JSON string and counting them.
 */
using RaltaRix.Design;

namespace Torrovio.Design.Services;

/// <summary>
/// Serializes the unit tests for the give automation
/// </summary>
public interface IUnitTestsSerializer
{
    string GetTestCasesJson(ComponentIdentity automationId);
    int GetTestCaseCount(ComponentIdentity automationId);
}
