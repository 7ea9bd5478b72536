using System.Text.Json;
using System.Threading;
using System.Windows.Controls;

using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Manages and returns capabilities.
/// </summary>
public interface ICapabilityManager
{
    /// <summary>
    /// Gets the right capability for the user based on input prompt and active capabilities.
    /// </summary>
    /// <param name="prompt">Current user prompt.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/> to support early cancellation.</param>
    /// <returns>The appropriate capability.</returns>
    public ICapability GetCapability(string prompt, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the default capability for use when no matching prompt/capability can be found.
    /// </summary>
    /// <param name="prompt">Prompt to be processed.</param>
    /// <returns>The default capability.</returns>
    public ICapability GetDefaultCapability(string prompt);
}
