using Torrovio.Diagnostics.Common.Interfaces;

namespace Torrovio.Diagnostics.Common.Services.Utilities;

/// <summary>
/// Exposes implementations to support Torrovio utilities.
/// </summary>
public interface IDiagnosticsUtility : IView
{
    /// <summary>
    /// Initialize the utility
    /// </summary>
    void Initialize();

    /// <summary>
    /// Parse command line arguments.
    /// </summary>
    void ProcessCommandLine(string[] args);
}
