using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Design.Models;
using Torrovio.RaltaRix.Models.Application;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Interface for automation step management operations
/// </summary>
public interface IStepHelper
{
    /// <summary>
    /// Applies best practices to automation steps
    /// </summary>
    /// <param name="steps">The steps to apply best practices to</param>
    /// <returns>The steps with best practices applied</returns>
    IEnumerable<BaseAutomationStep> ApplyBestPractices(IEnumerable<BaseAutomationStep> steps);

    /// <summary>
    /// Fixes up Windows Application steps
    /// </summary>
    /// <param name="steps">The steps to fix up</param>
    /// <param name="applicationModel">The target application model</param>
    void FixupWindowsApplicationSteps(IEnumerable<BaseAutomationStep> steps, ApplicationModel applicationModel);

    /// <summary>
    /// Fixes up steps related to text (ocr) applications
    /// </summary>
    /// <param name="steps">The steps to fix up</param>
    /// <param name="applicationModel">The target application model</param>
    void FixupTextApplicationSteps(IEnumerable<BaseAutomationStep> steps, ApplicationModel applicationModel);

    /// <summary>
    /// Fixes up Unified application steps
    /// </summary>
    /// <param name="steps">The steps to fix up</param>
    /// <param name="applicationModel">The target application model</param>
    void FixupUwaApplicationSteps(IEnumerable<BaseAutomationStep> steps, ApplicationModel applicationModel);

    /// <summary>
    /// Fixes up Connector steps
    /// </summary>
    /// <param name="steps">The steps to fix up</param>
    /// <param name="task">The task describing the automation operation</param>
    void FixupConnectorSteps(IEnumerable<BaseAutomationStep> steps, ComponentTask task);
}
