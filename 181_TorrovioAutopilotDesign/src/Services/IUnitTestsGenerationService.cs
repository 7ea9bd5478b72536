using RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Service for generating unit tests for automations
/// </summary>
public interface IUnitTestsGenerationService
{
    /// <summary>
    /// Generates unit tests for a given automation
    /// </summary>
    /// <param name="automationId">The automation identity containing API context and automation details</param>
    /// <param name="cancellationToken">Cancellation token for the async operation</param>
    /// <returns>Response containing generated test cases and reasoning</returns>
    GetTestCasesResponse GenerateUnitTests(ComponentIdentity automationId, CancellationToken cancellationToken);

    /// <summary>
    /// Generates unit tests focused on the selected RASL block ids (reduced automation context)
    /// </summary>
    GetTestCasesResponse GenerateUnitTestsForBlocks(ComponentIdentity automationId, IEnumerable<int> selectedBlockPartIds, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the count of existing test cases for a given automation
    /// </summary>
    /// <param name="automationId">The automation identity containing API context and automation details</param>
    /// <returns>The number of existing test cases, or 0 if none exist</returns>
    int GetExistingTestCaseCount(ComponentIdentity automationId);
}
