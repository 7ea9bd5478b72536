using System.Text.Json;

using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Encapsulates loading of context and resource information for prompts.
/// </summary>
public interface ICapabilityLibraryLoader
{
    /// <summary>
    /// Loads the capability library (if not already done).
    /// </summary>
    /// <returns>Loaded/Cached library.</returns>
    CapabilityLibrary GetCapabilityLibrary();
}
