namespace Torrovio.Diagnostics.Common.Interfaces;

/// <summary>
/// A process into which Torrovio is injected.
/// </summary>
public interface IInjectedProcess
{
    /// <summary>
    /// The process.
    /// </summary>
    System.Diagnostics.Process Process { get; }

    /// <summary>
    /// Its id.
    /// </summary>
    int ProcessId { get; }

    /// <summary>
    /// Its name.
    /// </summary>
    string ProcessName { get; }

    /// <summary>
    /// Path of its main module (empty where it cannot be read).
    /// </summary>
    string MainModuleFileName { get; }
}
