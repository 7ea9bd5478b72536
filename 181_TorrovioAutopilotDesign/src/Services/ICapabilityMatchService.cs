namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Wraps the ECDS prompt/response processor and additional capability matching logic.
/// </summary>
public interface ICapabilityMatchService
{
    /// <summary>
    /// Determines if a prompt matches a capability.
    /// </summary>
    /// <param name="prompt">Current user prompt.</param>
    /// <param name="capabilityName">The name of the capability to match.</param>
    /// <param name="argumentName">Output argument name (like application name).</param>
    /// <param name="argumentValue">Output argument value (like Browser, Drag And Drop, etc.)</param>
    bool IsMatch(string prompt, string capabilityName, out string? argumentName, out string? argumentValue);
}
