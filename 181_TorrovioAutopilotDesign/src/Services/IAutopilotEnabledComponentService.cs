using System.Collections.Generic;

using RaltaRix.Design;

using Torrovio.Autopilot.Design.ResponseModels;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Encapsulates access to components that can operate with a Computer Use session.
/// </summary>
public interface IAutopilotEnabledComponentService
{
    /// <summary>
    /// Gets the project components that support Computer Use IDesigners.
    /// </summary>
    public IReadOnlyList<ProjectComponent> GetAutopilotEnabledComponents();
}
