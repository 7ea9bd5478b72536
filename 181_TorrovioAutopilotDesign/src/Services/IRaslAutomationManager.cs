using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Interface for RaslAutomationManager to enable dependency injection and testing
/// </summary>
public interface IRaslAutomationManager
{
    /// <summary>
    /// Adds a new automation to the current project
    /// </summary>
    /// <param name="automationName">Name of the automation to create</param>
    /// <param name="rasl">RASL content for the automation</param>
    /// <param name="summary">Summary/description of the automation</param>
    /// <param name="suppressErrorMessage">Whether to suppress error dialogs</param>
    /// <returns>FileInformation for the created automation or null if failed</returns>
    FileInformation? AddAutomation(string automationName, string rasl, string summary, bool suppressErrorMessage = false);

    /// <summary>
    /// Adds a new automation to a specific project directory (e.g. expanded .pax)
    /// </summary>
    /// <param name="automationName">Name of the automation to create</param>
    /// <param name="rasl">RASL content for the automation</param>
    /// <param name="summary">Summary/description of the automation</param>
    /// <param name="targetDirectory">Target project folder</param>
    /// <param name="suppressErrorMessage">Whether to suppress error dialogs</param>
    FileInformation? AddAutomation(string automationName, string rasl, string summary, string targetDirectory, bool suppressErrorMessage = false);
}
