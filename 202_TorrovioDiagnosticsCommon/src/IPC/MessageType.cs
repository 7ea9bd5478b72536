namespace Torrovio.Diagnostics.Common.IPC;

/// <summary>
/// Kinds of messages exchanged with the native debugger over the IPC pipe.
/// </summary>
public enum MessageType
{
    /// <summary>
    /// From the debugger: whether and where a dump was written.
    /// </summary>
    DumpInformation,

    /// <summary>
    /// To the debugger: dump now, or leave the process.
    /// </summary>
    GenerateDump
}
