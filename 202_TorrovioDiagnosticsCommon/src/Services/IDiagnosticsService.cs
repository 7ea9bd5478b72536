using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Services.Utilities;
using IStartupInitialization = Torrovio.RaltaRix.IStartupInitialization;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Service contract for diagnostics services that support command-line operation.
/// </summary>
public interface IDiagnosticsService : IView, IStartupInitialization
{
    /// <summary>
    /// Processes command-line arguments when running in headless (non-interactive) mode.
    /// </summary>
    /// <param name="args">Command-line arguments to process.</param>
    void ProcessHeadlessMode(string[] args);

    /// <summary>
    /// Processes command-line arguments when running in utility mode.
    /// </summary>
    /// <param name="args">Command-line arguments to process.</param>
    void ProcessUtilityMode(string[] args);

    /// <summary>
    /// Activates a specific utility with the provided utility information.
    /// </summary>
    /// <param name="utilityInfo">Information about the utility to activate.</param>
    void ActivateUtility(IUtilityInfo utilityInfo);

    /// <summary>
    /// Gets an instance of a specific utility type.
    /// </summary>
    /// <param name="utilityType">Type of utility to get.</param>
    /// <returns>Utility instance or null if not supported.</returns>
    IDiagnosticsUtility GetUtility(Type utilityType);
}
