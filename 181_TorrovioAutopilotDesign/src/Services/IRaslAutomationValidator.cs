using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Interface for RASL validation service to enable dependency injection and testing
/// </summary>
public interface IRaslAutomationValidator
{
    /// <summary>
    /// Attempts to validate and add RASL from LLM response to the current project.
    /// </summary>
    /// <param name="rasl">The RASL string to validate and potentially add</param>
    /// <param name="containerId">Component identity for the created container if successful</param>
    /// <returns>True if validation passed and RASL was added, false otherwise</returns>
    bool TryValidateRasl(string rasl, out ComponentIdentity? containerId);
}
