using Torrovio.Design.Models;
using Torrovio.RASL.Design.Recording.Models;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Interface for recording step management operations: best-practice cleanup and fixup.
/// </summary>
public interface IRecordingStepHelper
{
    /// <summary>
    /// Applies best practices to automation steps.
    /// </summary>
    IEnumerable<BaseAutomationStep> ApplyBestPractices(IEnumerable<BaseAutomationStep> steps);

    /// <summary>
    /// Fixes up recorded windows application steps.
    /// </summary>
    /// <param name="steps">The steps to fix up.</param>
    /// <param name="userActions">The user actions associated with the steps.</param>
    void FixupRecordedWindowsApplicationSteps(IEnumerable<BaseAutomationStep> steps, List<UserAction> userActions);

    /// <summary>
    /// Fixes up recorded unified web application steps.
    /// </summary>
    /// <param name="steps">The steps to fix up.</param>
    /// <param name="userActions">The user actions associated with the steps.</param>
    void FixupRecordedUwaApplicationSteps(IEnumerable<BaseAutomationStep> steps, List<UserAction> userActions);
}
