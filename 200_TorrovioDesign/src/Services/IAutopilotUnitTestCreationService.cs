/*
 * Declares creating unit test cases for an automation from a JSON string and a sequence of names,
 * taking a CancellationToken so the work can be cancelled.
 */
using System.Collections.Generic;
using System.Threading;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IAutopilotUnitTestCreationService
{
    void CreateTestCases(ComponentIdentity automationId, string testCasesJson, IEnumerable<string> testCaseNames, CancellationToken cancellationToken);
}
