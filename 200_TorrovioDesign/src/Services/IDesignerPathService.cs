/*
 * Declares designer path state. One of two Initialize overloads sets it, from a path or from a
 * KnownFileType, and the Path and FileType properties read it back.
 */
using Torrovio.Core;

namespace Torrovio.Design.Services;

/// <summary>
/// Interrogates the designer's path
/// </summary>
public interface IDesignerPathService
{
    void Initialize(string path);

    void Initialize(KnownFileType fileType);

    /// <summary>
    /// Gets the designer file path.
    /// </summary>
    string Path { get; }

    /// <summary>
    /// Gets the file type of the designer.
    /// </summary>
    KnownFileType FileType { get; }
}
