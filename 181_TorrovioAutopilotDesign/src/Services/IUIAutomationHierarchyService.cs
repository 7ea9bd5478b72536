using Torrovio.RaltaRix.Models.Application;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Service for retrieving UI automation hierarchy information
/// </summary>
public interface IUIAutomationHierarchyService
{
    /// <summary>
    /// Gets the UI automation hierarchy as JSON string for the specified process
    /// </summary>
    /// <param name="processId">The process ID to get the hierarchy for</param>
    /// <param name="applicationName">The name of the application</param>
    /// <param name="applicationType">The type of the application</param>
    /// <param name="applicationModel">The resulting application model</param>
    /// <returns>JSON string containing the process UI hierarchy</returns>
    string GetUIAutomationHierarchyJson(int processId, string applicationName, string applicationType, out ApplicationModel applicationModel);

    /// <summary>
    /// Waits for a process is ready for automation by monitoring its UI elements
    /// </summary>
    /// <param name="processId">The process ID to wait for</param>
    /// <returns>True if the process stabilized within the timeout, false if timed out</returns>
    bool WaitForApplicationToBeReady(int processId);

    /// <summary>
    /// Recursively searches for an element by its unique saved ID
    /// </summary>
    /// <param name="model">The control model to search in</param>
    /// <param name="elementId">The unique element ID to search for</param>
    /// <returns>The found control model or null</returns>
    ControlModel? GetElementById(IApplicationControlModel model, int elementId);
}
