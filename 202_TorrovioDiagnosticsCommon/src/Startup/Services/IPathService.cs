using System.Reflection;

namespace Torrovio.Diagnostics.Common.Startup.Services;

/// <summary>
/// Provides methods for manipulating file and directory paths in Windows environments.
/// Simplifies complex path operations and prevents common directory traversal errors.
/// </summary>
public interface IPathService
{
    /// <summary>
    /// Expands environment variables in a directory path to their actual values.
    /// Handles both %VARIABLE% and $VARIABLE patterns.
    /// </summary>
    /// <param name="unexpandedPath">The path containing environment variables to expand.</param>
    /// <returns>The path with all environment variables replaced with actual values.</returns>
    /// <exception cref="IOException">Thrown when the resulting directory cannot be created.</exception>
    string ExpandDirectoryPath(string? unexpandedPath);

    /// <summary>
    /// Combines multiple path components into a single path string.
    /// </summary>
    /// <param name="paths">The path components to combine.</param>
    /// <returns>The combined path string.</returns>
    string? CombinePath(params string[] paths);

    /// <summary>
    /// Extracts the file name without its extension from a file path.
    /// </summary>
    /// <param name="filePath">The path to the file.</param>
    /// <returns>The file name without its extension or an empty string if the path is invalid.</returns>
    string? GetFileName(string filePath);

    /// <summary>
    /// Normalizes a path by collapsing duplicated directory separators.
    /// </summary>
    /// <param name="path">The path to normalize.</param>
    /// <returns>The normalized path or the original value if input is null, empty, or whitespace.</returns>
    string? NormalizePath(string? path);

    /// <summary>
    /// Safely retrieves the directory name of the specified file path.
    /// </summary>
    /// <param name="filePath">The path to the file to get the directory name for.</param>
    /// <returns>The directory name or an empty string if the path is invalid or inaccessible.</returns>
    string SafeDirectoryName(string? filePath);

    /// <summary>
    /// Returns the parent folder of the executing assembly.
    /// </summary>
    /// <returns>The absolute path of the parent folder.</returns>
    string GetInstallFolder();

    /// <summary>
    /// Returns the file location of the specified assembly.
    /// </summary>
    /// <param name="assembly">The assembly whose location will be returned.</param>
    /// <returns>The location of the specified assembly.</returns>
    string? GetAssemblyLocation(Assembly? assembly);
}
