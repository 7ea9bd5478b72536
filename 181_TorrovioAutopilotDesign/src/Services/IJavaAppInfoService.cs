
namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Inspects Java commands and resolves Java executable paths.
/// </summary>
public interface IJavaAppInfoService
{
    /// <summary>
    /// Determines whether the provided path points to a Java batch file.
    /// </summary>
    /// <param name="appPath">Application path.</param>
    /// <param name="javaExe">Resolved Java executable name.</param>
    /// <returns><c>true</c> when a Java batch file was found; otherwise <c>false</c>.</returns>
    bool IsJavaBatchFile(string appPath, out string javaExe);

    /// <summary>
    /// Attempts to resolve the full path for the specified Java executable.
    /// </summary>
    /// <param name="javaExe">Java executable name to resolve.</param>
    /// <param name="javaExePath">Resolved Java executable path when available.</param>
    /// <returns><c>true</c> when a path was resolved; otherwise <c>false</c>.</returns>
    bool TryResolveJavaPath(string javaExe, ref string? javaExePath);
}
