using System.IO;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Detects application HLLAPI information.
/// </summary>
public interface IHllApiFinderService
{
    /// <summary>
    /// Finds the HLLAPI DLL used by an application/emulator.
    /// </summary>
    /// <param name="searchDirectory">Possible search directory.</param>
    /// <param name="hllApiFunctionName">Found function name.</param>
    /// <returns>Path to HLLAPI DLL, or null.</returns>
    string? GetHllApiDll(string? searchDirectory, out string? hllApiFunctionName);
}
