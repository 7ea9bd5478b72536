namespace Torrovio.Diagnostics.Common;

/// <summary>
/// A module (executable or library) loaded in a process.
/// </summary>
public class Module
{
    /// <summary>
    /// File name of the module.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Full path of the module's file.
    /// </summary>
    public string Path { get; set; }
}
